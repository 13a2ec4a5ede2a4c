// Drives the EsmService through Interop.EsmService: connects to the machine at <ip> <port>, loads
// the needle colours (colors.txt beside the design, when there is one) and the design, maps design
// colour 0 to the last needle, sends the design and calls OnTimer until it is sewn, printing what
// the service answers and each event it fires.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using EsmService;

class Program
{
    static int Main(string[] args)
    {
        // Exactly three arguments are required; any other count prints the usage and returns 2
        // without opening the service.
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: mono Example.exe <design file> <ip> <port>");
            return 2;
        }
        // The full path is split later: SetDirectory gets its folder and LoadStitch only its file
        // name, so a relative argument still resolves.
        string design = Path.GetFullPath(args[0]);
        // IPAddress.Parse throws on text that is not an address; for IPv4 GetAddressBytes yields
        // four bytes, and those go into b1 to b4 below.
        byte[] ip = IPAddress.Parse(args[1]).GetAddressBytes();

        EsmSrv srv = new EsmSrv();
        Console.WriteLine("service opened");
        // The .NET Framework creates the event provider on the first srv.OnStatusChange += h; Mono does not.
        var attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(IEsmSrvEvents_Event), typeof(ComEventInterfaceAttribute));
        // The provider is built with srv through its non-public constructor, and every handler is
        // added to this object rather than to srv.
        var events = (IEsmSrvEvents_Event)Activator.CreateInstance(attr.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { srv }, null);
        IEsmSrvEvents_OnStatusChangeEventHandler onStatusChange = (c, s) => Console.WriteLine($"  event OnStatusChange: cookie {c}, {(TSewingState)s}");
        IEsmSrvEvents_OnSendStartEventHandler onSendStart = c => Console.WriteLine($"  event OnSendStart: cookie {c}");
        // nTotal is an out parameter, so the handler must assign it; the service reads it back,
        // and in the tests a total of 20 made a 10-stitch design run to stitch 20.
        IEsmSrvEvents_OnFilenameAckEventHandler onFilenameAck = (int c, string n, int remain, out int total) =>
        {
            Console.WriteLine($"  event OnFilenameAck: cookie {c}, \"{n}\", {remain} remaining");
            total = 0;
        };
        // The handler calls back into srv during the event; the tests show IsSending returning 1
        // at each step.
        IEsmSrvEvents_OnSendProgressEventHandler onSendProgress = (c, r) => Console.WriteLine($"  event OnSendProgress: cookie {c}, {r}%, sending {srv.IsSending(c)}");
        IEsmSrvEvents_OnSendStopEventHandler onSendStop = (c, s) => Console.WriteLine($"  event OnSendStop: cookie {c}, state {s}");
        IEsmSrvEvents_OnSyncSetupEventHandler onSyncSetup = (m, c, b) => Console.WriteLine($"  event OnSyncSetup: mode {m}, cookie {c}, sync {b}");
        IEsmSrvEvents_OnProgressEventHandler onProgress = (c, s, pos, max, e, rot, needle) =>
            Console.WriteLine($"  event OnProgress: cookie {c}, {(TSewingState)s}, stitch {pos} of {max}, error {e}, speed {rot}, needle {needle}");
        IEsmSrvEvents_OnCompleteEventHandler onComplete = (c, normal, needle) => Console.WriteLine($"  event OnComplete: cookie {c}, normal {normal}, needle {needle}");
        // Handlers go on before Connect because Connect itself raises OnStatusChange, which the
        // tests see with state 2, SEW_IDLE.
        events.OnStatusChange += onStatusChange;
        events.OnSendStart += onSendStart;
        events.OnFilenameAck += onFilenameAck;
        events.OnSendProgress += onSendProgress;
        events.OnSendStop += onSendStop;
        events.OnSyncSetup += onSyncSetup;
        events.OnProgress += onProgress;
        events.OnComplete += onComplete;

        int cookie;
        // The address GetMachineState reports comes from b1 to b4 and port, as the tests show with
        // the host name "ignored"; ushort.Parse throws for a port outside 0 to 65535.
        srv.Connect(1, args[1], new TConnInfo { tcpip = 1, b1 = ip[0], b2 = ip[1], b3 = ip[2], b4 = ip[3], port = ushort.Parse(args[2]) }, out cookie);
        string addr;
        byte state;
        int err;
        srv.GetMachineState(cookie, out addr, out state, out err);
        Console.WriteLine($"connected: cookie {cookie}, {addr}, {(TSewingState)state}");

        // The directory is set first, since LoadSysColors reads colors.txt from it and LoadStitch
        // resolves the bare file name against it.
        srv.SetDirectory(Path.GetDirectoryName(design));
        srv.LoadSysColors();
        int colors = srv.get_MachineColorCount(cookie);
        for (int i = 0; i < colors; i++)
            Console.WriteLine($"needle {i}: {srv.get_MachineColor(cookie, i):X6}");
        srv.LoadStitch(cookie, Path.GetFileName(design));
        Console.WriteLine($"design loaded: {srv.get_SewingFilename(cookie)}");
        // ChangeColor throws ArgumentException when toIndex is not below the needle count, so with
        // no needles the mapping is skipped; with 3 needles colour 0 goes to needle 2.
        if (colors > 0)
        {
            srv.ChangeColor(cookie, 0, colors - 1);
            Console.WriteLine($"design colour 0 on needle {colors - 1}: {srv.get_StitchColor(cookie, 0):X6}");
        }
        srv.SyncChangeSpeed(600);

        srv.SendStart(cookie);
        Console.WriteLine($"sent: {srv.GetState(cookie)}");
        uint stitch;
        // OnTimer runs at least once: after SendStart the state is SEW_SEW_STARTING and a tick
        // moves it on; the loop ends on any state but SEW_SEWING, such as SEW_COMPLETED or
        // SEW_ERROR.
        do
        {
            srv.OnTimer(cookie, 100, out state, out stitch, out err);
            Console.WriteLine($"timer: {(TSewingState)state}, stitch {stitch}, {srv.get_ErrMessage(err)}");
        }
        while (state == (byte)TSewingState.SEW_SEWING);

        // Handlers are removed and the provider disposed explicitly, because under Mono a provider
        // left to the finalizer aborts the runtime when it unadvises.
        srv.Disconnect(cookie);
        events.OnStatusChange -= onStatusChange;
        events.OnSendStart -= onSendStart;
        events.OnFilenameAck -= onFilenameAck;
        events.OnSendProgress -= onSendProgress;
        events.OnSendStop -= onSendStop;
        events.OnSyncSetup -= onSyncSetup;
        events.OnProgress -= onProgress;
        events.OnComplete -= onComplete;
        ((IDisposable)events).Dispose();
        return 0;
    }
}
