/*
 * Checks which events reach handlers added through the provider built from IEsmSrvEvents_Event's
 * attribute. xUnit builds a new instance for each test, so each test gets a fresh EsmSrv and
 * provider, and calls Dispose afterwards, which disposes the provider with whatever handlers the
 * test left on it. The tests cover the full order of callbacks for a connect, send and sew, and
 * how adding, removing, adding twice, removing unknown delegates and disposing change which
 * handlers are called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using EsmService;
using Xunit;

public class EventTests : IDisposable
{
    readonly EsmSrv srv = new EsmSrv();
    readonly IEsmSrvEvents_Event ev;

    /// <summary>Creates the event provider as the .NET Framework does, from IEsmSrvEvents_Event's attribute.</summary>
    public EventTests()
    {
        var attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(IEsmSrvEvents_Event), typeof(ComEventInterfaceAttribute));
        ev = (IEsmSrvEvents_Event)Activator.CreateInstance(attr.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { srv }, null);
    }

    /// <summary>Under Mono a provider left to the finalizer thread aborts the runtime when it unadvises.</summary>
    public void Dispose() => ((IDisposable)ev).Dispose();

    [Fact]
    public void ReceivesEveryEvent()
    {
        var seen = new List<string>();
        ev.OnStatusChange += (c, s) => seen.Add($"status {c} {s}");
        ev.OnSendStart += c => seen.Add($"start {c}");
        ev.OnFilenameAck += (int c, string n, int r, out int total) => { seen.Add($"ack {c} {n} {r}"); total = 20; };
        ev.OnSendProgress += (c, r) => seen.Add($"send {c} {r} {srv.IsSending(c)}");
        ev.OnSendStop += (c, s) => seen.Add($"stop {c} {s}");
        ev.OnSyncSetup += (m, c, b) => seen.Add($"sync {m} {c} {b}");
        ev.OnProgress += (c, s, p, m, e, r, n) => seen.Add($"progress {c} {s} {p} {m} {e} {r} {n}");
        ev.OnComplete += (c, b, n) => seen.Add($"complete {c} {b} {n}");
        int cookie = ServiceTests.Connect(srv, 1);
        srv.SetDirectory(ServiceTests.Folder());
        srv.LoadSysColors();
        srv.LoadStitch(cookie, "design.dst");
        srv.ChangeColor(cookie, 0, 2);
        srv.SendStart(cookie);
        srv.SyncChangeSpeed(300);
        byte status;
        uint stitch;
        int err;
        srv.OnTimer(cookie, 20, out status, out stitch, out err);
        // Connect reports IDLE (2); SendStart raises start, the ack with 10 remaining, send
        // progress 0 to 100 in steps of 25 with IsSending 1, stop and SEW_SEW_STARTING (3); speed
        // 300 raises sync; the 20-tick timer reaches the 20 stitches the ack handler returned, so
        // progress shows 20 of 20 at speed 300 on needle 2, then complete and SEW_COMPLETED (6).
        Assert.Equal(new[] {
            "status 1 2", "start 1", "ack 1 design.dst 10", "send 1 0 1", "send 1 25 1", "send 1 50 1", "send 1 75 1",
            "send 1 100 1", "stop 1 0", "status 1 3", "sync 1 1 1", "progress 1 4 20 20 0 300 2", "complete 1 1 2", "status 1 6",
        }, seen);
    }

    [Fact]
    public void StopsReceivingAndConnectsAgainOnANewAdd()
    {
        int calls = 0;
        IEsmSrvEvents_OnStatusChangeEventHandler h = (c, s) => calls++;
        ev.OnStatusChange += h;
        // Removing the only handler stops delivery, and a later add must connect again for device
        // 2's status change to arrive.
        ev.OnStatusChange -= h;
        ServiceTests.Connect(srv, 1);
        Assert.Equal(0, calls);
        ev.OnStatusChange += h;
        ServiceTests.Connect(srv, 2);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void DisposeDisconnectsEveryHandler()
    {
        int calls = 0;
        ev.OnStatusChange += (c, s) => calls++;
        ev.OnSyncSetup += (m, c, b) => calls++;
        ((IDisposable)ev).Dispose();
        ServiceTests.Connect(srv, 1);
        srv.SyncChangeSpeed(300);
        Assert.Equal(0, calls);
    }

    [Fact]
    public void HandlerAddedTwiceIsCalledTwiceAndOneRemoveLeavesOne()
    {
        int calls = 0;
        IEsmSrvEvents_OnStatusChangeEventHandler h = (c, s) => calls++;
        // The same delegate added twice is called twice per event; one remove takes away one of
        // the two, so the next Connect adds one call, 2 to 3.
        ev.OnStatusChange += h;
        ev.OnStatusChange += h;
        ServiceTests.Connect(srv, 1);
        Assert.Equal(2, calls);
        ev.OnStatusChange -= h;
        ServiceTests.Connect(srv, 2);
        Assert.Equal(3, calls);
    }

    [Fact]
    public void RemovingAHandlerNeverAddedChangesNothing()
    {
        int calls = 0;
        IEsmSrvEvents_OnStatusChangeEventHandler h = (c, s) => calls++;
        // A fresh lambda never equals h, so removing one, whether the event has no handlers or has
        // h, leaves h in place; the second remove of h after its removal does nothing.
        ev.OnComplete -= (c, b, n) => calls += 10;
        ev.OnStatusChange += h;
        ev.OnStatusChange -= (c, s) => calls += 10;
        ev.OnComplete -= (c, b, n) => calls += 10;
        ServiceTests.Connect(srv, 1);
        ev.OnStatusChange -= h;
        ev.OnStatusChange -= h;
        Assert.Equal(1, calls);
    }
}
