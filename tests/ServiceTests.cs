/*
 * Calls EsmSrv's methods directly and checks their results. Folder makes a new temporary folder
 * holding a ten-byte design, a three-byte image and a three-line colour file, Connect opens a
 * device with a default TConnInfo and returns its cookie, and Read copies a returned stream into a
 * byte array; EventTests reuses Folder and Connect. Each test makes its own EsmSrv and covers one
 * area: connections, state and errors, colours, sending and sewing, files and images, or refusals.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using EsmService;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Ten bytes make the design ten stitches long, and GetTraceImage returns these same values, so
    /// the expected arrays below are cut from this one.
    /// </summary>
    static readonly byte[] Design = { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 };

    /// <summary>A folder holding design.dst, pic.png and colors.txt (red, green, blue).</summary>
    internal static string Folder()
    {
        // A new folder per call, named by a GUID, keeps tests from sharing files.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "design.dst"), Design);
        File.WriteAllBytes(Path.Combine(dir, "pic.png"), new byte[] { 1, 2, 3 });
        File.WriteAllText(Path.Combine(dir, "colors.txt"), "FF0000\n00FF00\n0000FF\n");
        return dir;
    }

    internal static int Connect(EsmSrv srv, int devNo)
    {
        int cookie;
        srv.Connect(devNo, "COM" + devNo, new TConnInfo(), out cookie);
        return cookie;
    }

    static byte[] Read(object strm, uint size)
    {
        // The buffer is sized by the size the service returned, and IStream.Read is given a null
        // pointer, so the count of bytes read is not reported.
        byte[] buf = new byte[size];
        ((System.Runtime.InteropServices.ComTypes.IStream)strm).Read(buf, (int)size, IntPtr.Zero);
        return buf;
    }

    [Fact]
    public void OpensTheService()
    {
        EsmSrv srv = new EsmSrv();
        Assert.IsType<EsmSrvClass>(srv);
        Assert.Equal("no error", srv.get_ErrMessage(0));
    }

    [Fact]
    public void ConnectsAndManagesConnections()
    {
        EsmSrv srv = new EsmSrv();
        // Cookies are issued in sequence, 1 and 2; reconnecting device 1 issues 3 and leaves
        // cookie 1 in SEW_NO_PORT, and GetCookie returns 0 for a device after Disconnect,
        // DisconnectAll or Exit.
        int first = Connect(srv, 1), second = Connect(srv, 2);
        Assert.Equal(new[] { 1, 2 }, new[] { first, second });
        int cookie;
        srv.GetCookie(2, out cookie);
        Assert.Equal(second, cookie);
        int replaced = Connect(srv, 1);
        srv.GetCookie(1, out cookie);
        Assert.Equal(3, cookie);
        Assert.Equal(TSewingState.SEW_NO_PORT, srv.GetState(first));
        srv.Disconnect(second);
        srv.GetCookie(2, out cookie);
        Assert.Equal(0, cookie);
        srv.DisconnectAll();
        Assert.Equal(TSewingState.SEW_NO_PORT, srv.GetState(replaced));
        Connect(srv, 4);
        srv.Exit();
        srv.GetCookie(4, out cookie);
        Assert.Equal(0, cookie);
    }

    [Fact]
    public void ReadsStateAndClearsErrors()
    {
        EsmSrv srv = new EsmSrv();
        int cookie;
        srv.Connect(1, "ignored", new TConnInfo { tcpip = 1, b1 = 127, b2 = 0, b3 = 0, b4 = 1, port = 8000 }, out cookie);
        string addr;
        byte state;
        int err;
        srv.GetMachineState(cookie, out addr, out state, out err);
        Assert.Equal("127.0.0.1:8000", addr);
        Assert.Equal((byte)TSewingState.SEW_IDLE, state);
        Assert.Equal(0, srv.IsSending(cookie));

        // With no design loaded SendStart does not throw; it puts the connection in SEW_ERROR with
        // a code whose message is "no design loaded", while an unknown code such as 9 formats as
        // "error 9".
        srv.SendStart(cookie);
        srv.GetMachineState(cookie, out addr, out state, out err);
        Assert.Equal((byte)TSewingState.SEW_ERROR, state);
        Assert.Equal("no design loaded", srv.get_ErrMessage(err));
        Assert.Equal("error 9", srv.get_ErrMessage(9));
        // ClearError returns the state to SEW_IDLE and the error to 0, read here through
        // GetProgress.
        srv.ClearError(cookie);
        int pos, max, remain;
        ushort rot;
        byte needle;
        srv.GetProgress(cookie, out state, out pos, out max, out err, out rot, out needle, out remain);
        Assert.Equal(new[] { (int)TSewingState.SEW_IDLE, 0 }, new[] { (int)state, err });
    }

    [Fact]
    public void LoadsADesignAndMapsItsColours()
    {
        EsmSrv srv = new EsmSrv();
        int cookie = Connect(srv, 1);
        srv.SetDirectory(Folder());
        Assert.Equal("", srv.get_SewingFilename(cookie));
        srv.LoadSysColors();
        srv.LoadStitch(cookie, "design.dst");
        Assert.Equal("design.dst", srv.get_SewingFilename(cookie));
        // The count and colours come from colors.txt through LoadSysColors; before any ChangeColor
        // design colour 0 shows needle 0's red, and after mapping it to needle 2 it shows blue.
        Assert.Equal(3, srv.get_MachineColorCount(cookie));
        Assert.Equal(0x00FF00, srv.get_MachineColor(cookie, 1));
        Assert.Equal(0xFF0000, srv.get_StitchColor(cookie, 0));
        srv.ChangeColor(cookie, 0, 2);
        Assert.Equal(0x0000FF, srv.get_StitchColor(cookie, 0));
        // Index 3 is past the three needles, so both the mapping target and the machine-colour
        // lookup throw ArgumentException.
        Assert.Throws<ArgumentException>(() => srv.ChangeColor(cookie, 0, 3));
        Assert.Throws<ArgumentException>(() => srv.get_MachineColor(cookie, 3));
    }

    [Fact]
    public void SendsADesignAndFollowsTheSewing()
    {
        EsmSrv srv = new EsmSrv();
        int cookie = Connect(srv, 1);
        srv.SetDirectory(Folder());
        srv.LoadStitch(cookie, "design.dst");
        srv.SendStart(cookie);
        Assert.Equal(TSewingState.SEW_SEW_STARTING, srv.GetState(cookie));
        byte status;
        uint stitch;
        int err;
        // A tick of 4 advances the stitch count by 4 and moves the state to SEW_SEWING; after the
        // speed change GetProgress shows speed 600 and remain 6, that is 10 minus 4.
        srv.OnTimer(cookie, 4, out status, out stitch, out err);
        Assert.Equal(new[] { (uint)TSewingState.SEW_SEWING, 4u }, new[] { (uint)status, stitch });
        srv.SyncChangeSpeed(600);
        int pos, max, remain;
        ushort rot;
        byte needle;
        srv.GetProgress(cookie, out status, out pos, out max, out err, out rot, out needle, out remain);
        Assert.Equal(new[] { 600, 10, 6 }, new[] { (int)rot, max, remain });
        // Tick 100 overshoots, so the stitch count stops at the design's 10 and the state becomes
        // SEW_COMPLETED.
        srv.OnTimer(cookie, 100, out status, out stitch, out err);
        Assert.Equal(new[] { (uint)TSewingState.SEW_COMPLETED, 10u }, new[] { (uint)status, stitch });

        object strm;
        uint size;
        srv.GetImage("pic.png", out strm, out size);
        // A stream replaces the file: its three bytes give max 3, pos restarts at 0 and the sewing
        // file name is cleared.
        srv.SendStartStream(cookie, strm);
        srv.GetProgress(cookie, out status, out pos, out max, out err, out rot, out needle, out remain);
        Assert.Equal(new[] { (int)TSewingState.SEW_SEW_STARTING, 0, 3 }, new[] { (int)status, pos, max });
        Assert.Equal("", srv.get_SewingFilename(cookie));
    }

    [Fact]
    public void FetchesFilesAndImages()
    {
        EsmSrv srv = new EsmSrv();
        int cookie = Connect(srv, 1);
        string dir = Folder();
        // With a subfolder present, index 2 still names pic.png, and index 3, past the files,
        // returns an empty name.
        Directory.CreateDirectory(Path.Combine(dir, "a-folder"));
        srv.SetDirectory(dir);
        string name;
        srv.GetImageFile(2, out name);
        Assert.Equal("pic.png", name);
        object strm;
        uint size;
        // GetImage takes a full path here and a bare name resolved against the directory in the
        // sewing test.
        srv.GetImage(Path.Combine(dir, name), out strm, out size);
        Assert.Equal(new byte[] { 1, 2, 3 }, Read(strm, size));
        srv.GetImageFile(3, out name);
        Assert.Equal("", name);

        srv.LoadStitch(cookie, "design.dst");
        srv.SendStart(cookie);
        byte status;
        uint stitch;
        int err;
        srv.OnTimer(cookie, 5, out status, out stitch, out err);
        // After 5 stitches, bSewing 1 with bSmall 1 returns 10, 12 and 14, every other byte of the
        // five sewn, while 0 and 0 return the whole design.
        srv.GetTraceImage(cookie, 1, 1, out strm, out size);
        Assert.Equal(new byte[] { 10, 12, 14 }, Read(strm, size));
        srv.GetTraceImage(cookie, 0, 0, out strm, out size);
        Assert.Equal(Design, Read(strm, size));
    }

    [Fact]
    public void RefusesAnUnknownCookie()
    {
        EsmSrv srv = new EsmSrv();
        // An unknown cookie reads as SEW_NO_PORT from GetState, but Disconnect with one throws
        // ArgumentException.
        Assert.Equal(TSewingState.SEW_NO_PORT, srv.GetState(5));
        Assert.Throws<ArgumentException>(() => srv.Disconnect(5));
    }

    [Fact]
    public void RefusesAMissingFile()
    {
        EsmSrv srv = new EsmSrv();
        int cookie = Connect(srv, 1);
        srv.SetDirectory(Folder());
        object strm;
        uint size;
        // A missing file raises a COMException with the same error code from LoadStitch and
        // GetImage, and the failed load leaves no file name set.
        Assert.Equal(unchecked((int)0x80030002), Assert.Throws<COMException>(() => srv.LoadStitch(cookie, "none.dst")).ErrorCode);
        Assert.Equal(unchecked((int)0x80030002), Assert.Throws<COMException>(() => srv.GetImage("none.png", out strm, out size)).ErrorCode);
        Assert.Equal("", srv.get_SewingFilename(cookie));
    }
}
