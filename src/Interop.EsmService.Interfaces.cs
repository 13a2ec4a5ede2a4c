/*
 * Declares the managed view of the EsmService COM type library: IEsmSrv holds the callable
 * methods, IEsmSrvEvents is the dispatch interface the service calls back through, and EsmSrv
 * joins IEsmSrv with IEsmSrvEvents_Event so that new EsmSrv() creates EsmSrvClass.
 * IEsmSrvEvents_Event exposes each callback as a .NET event of the matching delegate, and its
 * ComEventInterfaceAttribute names IEsmSrvEvents_EventProvider as the object that carries those
 * handlers. TConnInfo is passed by value to Connect with two-byte packing, so its field order and
 * sizes fix its layout, and its two byte arrays are marshalled at exactly 32 and 18 elements.
 */
namespace EsmService
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// IEsmSrvEvents_OnCompleteEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnCompleteEventHandler([InAttribute()] int dwCookie, [InAttribute()] int bNormal, [InAttribute()] int needleNo);
    
    /// <summary>
    /// IEsmSrvEvents_OnFilenameAckEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnFilenameAckEventHandler([InAttribute()] int dwCookie, [InAttribute()] [MarshalAsAttribute(UnmanagedType.BStr)] string name, [InAttribute()] int nRemain, out int nTotal);
    
    /// <summary>
    /// IEsmSrvEvents_OnProgressEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnProgressEventHandler([InAttribute()] int dwCookie, [InAttribute()] byte state, [InAttribute()] int nPos, [InAttribute()] int nMax, [InAttribute()] int nError, [InAttribute()] ushort nRot, [InAttribute()] byte nNeedleNo);
    
    /// <summary>
    /// IEsmSrvEvents_OnSendProgressEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnSendProgressEventHandler([InAttribute()] int dwCookie, [InAttribute()] int ratio);
    
    /// <summary>
    /// IEsmSrvEvents_OnSendStartEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnSendStartEventHandler([InAttribute()] int dwCookie);
    
    /// <summary>
    /// IEsmSrvEvents_OnSendStopEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnSendStopEventHandler([InAttribute()] int dwCookie, [InAttribute()] int state);
    
    /// <summary>
    /// IEsmSrvEvents_OnStatusChangeEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnStatusChangeEventHandler([InAttribute()] int dwCookie, [InAttribute()] byte state);
    
    /// <summary>
    /// IEsmSrvEvents_OnSyncSetupEventHandler
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void IEsmSrvEvents_OnSyncSetupEventHandler([InAttribute()] int nSyncMode, [InAttribute()] int dwCookie, [InAttribute()] int bSync);
    
    /// <summary>
    /// TConnInfo
    /// </summary>
    [GuidAttribute("F140145A-2744-4EE1-92F0-69886049460B")]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=2)]
    public struct TConnInfo
    {
        /// <summary>
        /// tcpip
        /// </summary>
        public System.UInt16 tcpip;
        
        /// <summary>
        /// b1
        /// </summary>
        public byte b1;
        
        /// <summary>
        /// b2
        /// </summary>
        public byte b2;
        
        /// <summary>
        /// b3
        /// </summary>
        public byte b3;
        
        /// <summary>
        /// b4
        /// </summary>
        public byte b4;
        
        /// <summary>
        /// port
        /// </summary>
        public System.UInt16 port;
        
        /// <summary>
        /// baudRate
        /// </summary>
        public System.UInt16 baudRate;

        /// <summary>
        /// name
        /// name is UInt8[32]
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst=32, ArraySubType=(UnmanagedType)80)]
        public byte[] name;

        /// <summary>
        /// mac
        /// mac is UInt8[18]
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst=18, ArraySubType=(UnmanagedType)80)]
        public byte[] mac;
    }
    
    /// <summary>
    /// TResState
    /// </summary>
    [GuidAttribute("CDD91678-B9C8-4472-867E-7EFB957B7DCA")]
    public enum TResState
    {
        RES_STATE_NORMAL = 0,
        RES_STATE_ERROR = 1,
        RES_STATE_BUSY = 2,
    }
    
    /// <summary>
    /// TSewingState
    /// </summary>
    [GuidAttribute("8E4BC7FE-4B89-4A35-99DC-20E0C17E4A33")]
    public enum TSewingState
    {
        /// <summary>
        /// GetState returns this for a cookie never issued, such as 5, and for one replaced by a
        /// new Connect on the same device or cleared by DisconnectAll.
        /// </summary>
        SEW_NO_PORT = 0,
        SEW_OFFLINE = 1,
        /// <summary>
        /// The state right after Connect, announced by OnStatusChange, and the one ClearError
        /// returns to after an error.
        /// </summary>
        SEW_IDLE = 2,
        /// <summary>
        /// Set by SendStart once a design is loaded, or by SendStartStream; OnStatusChange reports
        /// it right after OnSendStop.
        /// </summary>
        SEW_SEW_STARTING = 3,
        /// <summary>
        /// Set by OnTimer while stitches remain; OnProgress also carries it on the final tick, and
        /// the example's polling loop continues only in this state.
        /// </summary>
        SEW_SEWING = 4,
        SEW_PAUSED = 5,
        /// <summary>
        /// Reached when OnTimer's stitch count reaches the total, where it stops, e.g. a tick of
        /// 100 on a 10-stitch design gives stitch 10; OnStatusChange announces it after OnComplete.
        /// </summary>
        SEW_COMPLETED = 6,
        /// <summary>
        /// Set when SendStart finds no design loaded; the error code from GetMachineState then
        /// reads "no design loaded" through get_ErrMessage.
        /// </summary>
        SEW_ERROR = 7,
        SEW_REJECTED = 8,
    }
    
    /// <summary>
    /// IEsmSrvEvents
    /// </summary>
    [ComImport()]
    [GuidAttribute("1C90BEAE-2BC3-4DA7-88C3-45127CAC07AA")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable)]
    public interface IEsmSrvEvents
    {
        /// <summary>
        /// OnStatusChange
        /// </summary>
        [DispId(1)]
        void OnStatusChange([In()] int dwCookie, [In()] byte state);

        /// <summary>
        /// OnSendProgress
        /// </summary>
        [DispId(2)]
        void OnSendProgress([In()] int dwCookie, [In()] int ratio);

        /// <summary>
        /// OnSendStop
        /// </summary>
        [DispId(3)]
        void OnSendStop([In()] int dwCookie, [In()] int state);

        /// <summary>
        /// OnProgress
        /// </summary>
        [DispId(4)]
        void OnProgress([In()] int dwCookie, [In()] byte state, [In()] int nPos, [In()] int nMax, [In()] int nError, [In()] ushort nRot, [In()] byte nNeedleNo);

        /// <summary>
        /// OnFilenameAck
        /// </summary>
        [DispId(5)]
        void OnFilenameAck([In()] int dwCookie, [In()] [MarshalAs(UnmanagedType.BStr)] string name, [In()] int nRemain, out int nTotal);

        /// <summary>
        /// OnComplete
        /// </summary>
        [DispId(6)]
        void OnComplete([In()] int dwCookie, [In()] int bNormal, [In()] int needleNo);

        /// <summary>
        /// OnSyncSetup
        /// </summary>
        [DispId(7)]
        void OnSyncSetup([In()] int nSyncMode, [In()] int dwCookie, [In()] int bSync);

        /// <summary>
        /// OnSendStart
        /// </summary>
        [DispId(8)]
        void OnSendStart([In()] int dwCookie);
    }
    
    /// <summary>
    /// IEsmSrvEvents_Event
    /// </summary>
    [ComEventInterfaceAttribute(typeof(IEsmSrvEvents), typeof(IEsmSrvEvents_EventProvider))]
    [ComVisibleAttribute(false)]
    public interface IEsmSrvEvents_Event
    {
        /// <summary>
        /// OnStatusChange
        /// </summary>
        event IEsmSrvEvents_OnStatusChangeEventHandler OnStatusChange;

        /// <summary>
        /// OnSendProgress
        /// </summary>
        event IEsmSrvEvents_OnSendProgressEventHandler OnSendProgress;

        /// <summary>
        /// OnSendStop
        /// </summary>
        event IEsmSrvEvents_OnSendStopEventHandler OnSendStop;

        /// <summary>
        /// OnProgress
        /// </summary>
        event IEsmSrvEvents_OnProgressEventHandler OnProgress;

        /// <summary>
        /// OnFilenameAck
        /// </summary>
        event IEsmSrvEvents_OnFilenameAckEventHandler OnFilenameAck;

        /// <summary>
        /// OnComplete
        /// </summary>
        event IEsmSrvEvents_OnCompleteEventHandler OnComplete;

        /// <summary>
        /// OnSyncSetup
        /// </summary>
        event IEsmSrvEvents_OnSyncSetupEventHandler OnSyncSetup;

        /// <summary>
        /// OnSendStart
        /// </summary>
        event IEsmSrvEvents_OnSendStartEventHandler OnSendStart;
    }

    /// <summary>
    /// EsmSrv
    /// </summary>
    [ComImport()]
    [GuidAttribute("E759E57D-DE14-4B9F-BDD2-FDA0089BB219")]
    [CoClassAttribute(typeof(EsmSrvClass))]
    public interface EsmSrv : IEsmSrv, IEsmSrvEvents_Event
    {
    }

    /// <summary>
    /// IEsmSrv
    /// </summary>
    [ComImport()]
    [GuidAttribute("E759E57D-DE14-4B9F-BDD2-FDA0089BB219")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IEsmSrv
    {
        /// <summary>
        /// GetMachineState
        /// </summary>
        [DispId(2)]
        void GetMachineState([In()] int dwCookie, [MarshalAs(UnmanagedType.BStr)] out string addr, out byte state, out int nErr);

        /// <summary>
        /// GetImage
        /// </summary>
        [DispId(3)]
        void GetImage([In()] [MarshalAs(UnmanagedType.BStr)] string file, [MarshalAs(UnmanagedType.IUnknown)] out object strm, out uint size);

        /// <summary>
        /// GetImageFile
        /// </summary>
        [DispId(4)]
        void GetImageFile([In()] int index, [MarshalAs(UnmanagedType.BStr)] out string name);

        /// <summary>
        /// GetTraceImage
        /// </summary>
        [DispId(6)]
        void GetTraceImage([In()] int dwCookie, [In()] byte bSewing, [In()] byte bSmall, [MarshalAs(UnmanagedType.IUnknown)] out object strm, out uint size);

        /// <summary>
        /// SetDirectory
        /// </summary>
        [DispId(7)]
        void SetDirectory([In()] [MarshalAs(UnmanagedType.BStr)] string dir);

        /// <summary>
        /// Exit
        /// </summary>
        [DispId(8)]
        void Exit();

        /// <summary>
        /// LoadSysColors
        /// </summary>
        [DispId(9)]
        void LoadSysColors();

        /// <summary>
        /// Connect
        /// </summary>
        [DispId(10)]
        void Connect([In()] int devNo, [In()] [MarshalAs(UnmanagedType.BStr)] string hostName, [In()] TConnInfo param, out int dwCookie);

        /// <summary>
        /// GetState
        /// </summary>
        [DispId(12)]
        TSewingState GetState([In()] int dwCookie);

        /// <summary>
        /// IsSending
        /// </summary>
        [DispId(13)]
        int IsSending([In()] int dwCookie);

        /// <summary>
        /// SendStart
        /// </summary>
        [DispId(14)]
        void SendStart([In()] int dwCookie);

        /// <summary>
        /// Disconnect
        /// </summary>
        [DispId(11)]
        void Disconnect([In()] int dwCookie);

        /// <summary>
        /// GetCookie
        /// </summary>
        [DispId(17)]
        void GetCookie([In()] int devNo, out int dwCookie);

        /// <summary>
        /// GetProgress
        /// </summary>
        [DispId(15)]
        void GetProgress([In()] int dwCookie, out byte state, out int nPos, out int nMax, out int nError, out ushort nRot, out byte nNeedleNo, out int nRemain);

        /// <summary>
        /// get_StitchColor
        /// </summary>
        [DispId(22)]
        int get_StitchColor([In()] int dwCookie, [In()] int index);

        /// <summary>
        /// LoadStitch
        /// </summary>
        [DispId(18)]
        void LoadStitch([In()] int dwCookie, [In()] [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// get_MachineColorCount
        /// </summary>
        [DispId(19)]
        int get_MachineColorCount([In()] int dwCookie);

        /// <summary>
        /// get_MachineColor
        /// </summary>
        [DispId(21)]
        int get_MachineColor([In()] int dwCookie, [In()] int index);

        /// <summary>
        /// ChangeColor
        /// </summary>
        [DispId(20)]
        void ChangeColor([In()] int dwCookie, [In()] int fromIndex, [In()] int toIndex);

        /// <summary>
        /// SendStartStream
        /// </summary>
        [DispId(23)]
        void SendStartStream([In()] int dwCookie, [In()] [MarshalAs(UnmanagedType.IUnknown)] object strm);

        /// <summary>
        /// get_ErrMessage
        /// </summary>
        [DispId(24)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ErrMessage([In()] int code);

        /// <summary>
        /// DisconnectAll
        /// </summary>
        [DispId(25)]
        void DisconnectAll();

        /// <summary>
        /// SyncChangeSpeed
        /// </summary>
        [DispId(26)]
        void SyncChangeSpeed([In()] int nSpeed);

        /// <summary>
        /// OnTimer
        /// </summary>
        [DispId(27)]
        void OnTimer([In()] int dwCookie, [In()] int nTimerTick, out byte curStatus, out uint curStitchNum, out int nErrorCode);

        /// <summary>
        /// ClearError
        /// </summary>
        [DispId(28)]
        void ClearError([In()] int dwCookie);

        /// <summary>
        /// get_SewingFilename
        /// </summary>
        [DispId(29)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_SewingFilename([In()] int dwCookie);
    }
}
