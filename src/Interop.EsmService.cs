/*
 * Two COM interop types for a service reached by late-bound calls and events. EsmSrvClass is
 * declared with ComImport and a fixed GUID, so constructing it activates that COM class. Every
 * method and event is an extern InternalCall whose body the runtime supplies by forwarding to the
 * COM object. The int that Connect or GetCookie hands back through dwCookie is what most other
 * methods, and every event callback, take as their connection argument. IEsmSrvEvents_SinkHelper
 * implements the event interface with one delegate field per callback, and it forwards each
 * incoming call to its delegate when one is set.
 */
namespace EsmService
{
    /// <summary>
    /// Implements IEsmSrvEvents by forwarding each callback to the matching public delegate field.
    /// ClassInterfaceType.None exposes it to COM only through that interface, with no extra class
    /// interface. A callback whose field is null does nothing, apart from OnFilenameAck's out
    /// value. Fields are read at call time, so swapping a delegate takes effect on the next
    /// callback, with no locking.
    /// </summary>
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class IEsmSrvEvents_SinkHelper : EsmService.IEsmSrvEvents
    {
        /// <summary>
        /// One field per callback in IEsmSrvEvents; each field is read only by the method of the
        /// same name, and a multicast delegate stored here runs every target in order.
        /// </summary>
        public EsmService.IEsmSrvEvents_OnSendStartEventHandler m_OnSendStartDelegate;
        
        public EsmService.IEsmSrvEvents_OnSyncSetupEventHandler m_OnSyncSetupDelegate;
        
        public EsmService.IEsmSrvEvents_OnCompleteEventHandler m_OnCompleteDelegate;
        
        public EsmService.IEsmSrvEvents_OnFilenameAckEventHandler m_OnFilenameAckDelegate;
        
        public EsmService.IEsmSrvEvents_OnProgressEventHandler m_OnProgressDelegate;
        
        public EsmService.IEsmSrvEvents_OnSendStopEventHandler m_OnSendStopDelegate;
        
        public EsmService.IEsmSrvEvents_OnSendProgressEventHandler m_OnSendProgressDelegate;
        
        public EsmService.IEsmSrvEvents_OnStatusChangeEventHandler m_OnStatusChangeDelegate;
        
        /// <summary>
        /// Public and set to 0 by the constructor; nothing in this class reads it, so its value
        /// matters only to whoever assigns it.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Each forwarding method follows this shape: invoke the delegate if present, otherwise
        /// return silently; the early return has no effect beyond ending the call.
        /// </summary>
        public void OnSendStart(int dwCookie)
        {
            if ((this.m_OnSendStartDelegate != null))
            {
                this.m_OnSendStartDelegate(dwCookie);
                return;
            }
        }
        
        /// <summary>
        /// The three ints are passed through unchanged; the order is nSyncMode, then dwCookie, then
        /// bSync, unlike the other callbacks, which put dwCookie first.
        /// </summary>
        public void OnSyncSetup(int nSyncMode, int dwCookie, int bSync)
        {
            if ((this.m_OnSyncSetupDelegate != null))
            {
                this.m_OnSyncSetupDelegate(nSyncMode, dwCookie, bSync);
                return;
            }
        }
        
        /// <summary>
        /// bNormal and needleNo are plain ints handed to the delegate; this method attaches no
        /// meaning to their values.
        /// </summary>
        public void OnComplete(int dwCookie, int bNormal, int needleNo)
        {
            if ((this.m_OnCompleteDelegate != null))
            {
                this.m_OnCompleteDelegate(dwCookie, bNormal, needleNo);
                return;
            }
        }
        
        /// <summary>
        /// The only callback with an out parameter, so it must assign nTotal on every path. With a
        /// delegate present, nTotal is whatever the delegate assigns.
        /// </summary>
        public void OnFilenameAck(int dwCookie, string name, int nRemain, out int nTotal)
        {
            if ((this.m_OnFilenameAckDelegate != null))
            {
                this.m_OnFilenameAckDelegate(dwCookie, name, nRemain, out nTotal);
                return;
            }
            // Reached only when no delegate is set; for example, with m_OnFilenameAckDelegate null
            // the COM caller receives nTotal = 0 regardless of name or nRemain.
            nTotal = 0;
        }
        
        /// <summary>
        /// Forwards all seven values in the same order; state and nNeedleNo are bytes and nRot is
        /// an unsigned 16-bit value, matching the delegate type's signature.
        /// </summary>
        public void OnProgress(int dwCookie, byte state, int nPos, int nMax, int nError, ushort nRot, byte nNeedleNo)
        {
            if ((this.m_OnProgressDelegate != null))
            {
                this.m_OnProgressDelegate(dwCookie, state, nPos, nMax, nError, nRot, nNeedleNo);
                return;
            }
        }
        
        /// <summary>
        /// Same forward-or-ignore pattern as OnSendStart, carrying an int state alongside the
        /// cookie.
        /// </summary>
        public void OnSendStop(int dwCookie, int state)
        {
            if ((this.m_OnSendStopDelegate != null))
            {
                this.m_OnSendStopDelegate(dwCookie, state);
                return;
            }
        }
        
        /// <summary>
        /// ratio is forwarded as is; no range check happens here.
        /// </summary>
        public void OnSendProgress(int dwCookie, int ratio)
        {
            if ((this.m_OnSendProgressDelegate != null))
            {
                this.m_OnSendProgressDelegate(dwCookie, ratio);
                return;
            }
        }
        
        /// <summary>
        /// state arrives as a byte, while OnSendStop receives its state as an int.
        /// </summary>
        public void OnStatusChange(int dwCookie, byte state)
        {
            if ((this.m_OnStatusChangeDelegate != null))
            {
                this.m_OnStatusChangeDelegate(dwCookie, state);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only code in this assembly can create a sink. Every delegate starts null,
        /// so each callback is a no-op until a field is assigned.
        /// </summary>
        internal IEsmSrvEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnSendStartDelegate = null;
            this.m_OnSyncSetupDelegate = null;
            this.m_OnCompleteDelegate = null;
            this.m_OnFilenameAckDelegate = null;
            this.m_OnProgressDelegate = null;
            this.m_OnSendStopDelegate = null;
            this.m_OnSendProgressDelegate = null;
            this.m_OnStatusChangeDelegate = null;
        }
    }

    /// <summary>
    /// The GUID identifies the COM class to activate. ComSourceInterfaces names IEsmSrvEvents as
    /// the outgoing interface that the events below are bound to. ComImport means no member here
    /// has a managed body.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("E5BC18E0-D97C-4C9B-92AB-6E365580E0CD")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfacesAttribute("EsmService.IEsmSrvEvents\0\0")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public class EsmSrvClass : IEsmSrv, EsmSrv, IEsmSrvEvents_Event
    {
        /// <summary>
        /// Each DispId is the dispatch number the COM object uses for the member, so changing one
        /// would route late-bound calls to a different method. The numbers are not in source order;
        /// for example, Disconnect is 11 and sits after SendStart's 14.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetMachineState([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string addr, out byte state, out int nErr);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetImage([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string file, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object strm, out uint size);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(4)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetImageFile([global::System.Runtime.InteropServices.In()] int index, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string name);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(6)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetTraceImage([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] byte bSewing, [global::System.Runtime.InteropServices.In()] byte bSmall, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object strm, out uint size);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(7)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetDirectory([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string dir);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(8)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Exit();
        
        [global::System.Runtime.InteropServices.DispIdAttribute(9)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void LoadSysColors();
        
        [global::System.Runtime.InteropServices.DispIdAttribute(10)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Connect([global::System.Runtime.InteropServices.In()] int devNo, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string hostName, [global::System.Runtime.InteropServices.In()] EsmService.TConnInfo param, out int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(12)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern EsmService.TSewingState GetState([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(13)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int IsSending([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(14)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SendStart([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(11)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Disconnect([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(17)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetCookie([global::System.Runtime.InteropServices.In()] int devNo, out int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(15)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetProgress([global::System.Runtime.InteropServices.In()] int dwCookie, out byte state, out int nPos, out int nMax, out int nError, out ushort nRot, out byte nNeedleNo, out int nRemain);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(22)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int get_StitchColor([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] int index);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(18)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void LoadStitch([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string name);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(19)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int get_MachineColorCount([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(21)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int get_MachineColor([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] int index);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(20)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ChangeColor([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] int fromIndex, [global::System.Runtime.InteropServices.In()] int toIndex);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(23)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SendStartStream([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object strm);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(24)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string get_ErrMessage([global::System.Runtime.InteropServices.In()] int code);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(25)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DisconnectAll();
        
        [global::System.Runtime.InteropServices.DispIdAttribute(26)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SyncChangeSpeed([global::System.Runtime.InteropServices.In()] int nSpeed);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(27)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void OnTimer([global::System.Runtime.InteropServices.In()] int dwCookie, [global::System.Runtime.InteropServices.In()] int nTimerTick, out byte curStatus, out uint curStitchNum, out int nErrorCode);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(28)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ClearError([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        [global::System.Runtime.InteropServices.DispIdAttribute(29)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string get_SewingFilename([global::System.Runtime.InteropServices.In()] int dwCookie);
        
        /// <summary>
        /// Event accessors are InternalCall as well, so adding or removing a handler is done by the
        /// runtime against IEsmSrvEvents, not by managed code in this class.
        /// </summary>
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnStatusChangeEventHandler OnStatusChange;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnSendProgressEventHandler OnSendProgress;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnSendStopEventHandler OnSendStop;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnProgressEventHandler OnProgress;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnFilenameAckEventHandler OnFilenameAck;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnCompleteEventHandler OnComplete;
        
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnSyncSetupEventHandler OnSyncSetup;
        
        /// <summary>
        /// Last of the eight events, one for each method of IEsmSrvEvents, each using the same
        /// delegate type as the sink helper's matching field.
        /// </summary>
        [method: global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event EsmService.IEsmSrvEvents_OnSendStartEventHandler OnSendStart;
    }
}
