/*
 * Tests of the OBJComponents pieces: a PLC update plan driven against a counting link, property
 * sync between a server proxy and a client over loopback, and the warning system seen from a
 * client and used directly. All work runs on the shared poll loop through Loop.Invoke. The
 * networked tests take a free endpoint, build the server proxy under an id, start the object
 * server, then build the client with that id and connect it, and poll with Loop.WaitFor because
 * values cross the link asynchronously.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.OBJProxy;
using Xunit;

public class OBJComponentsTests
{
    /// <summary>A PLC-mapped or synced object, as the winder/IBC/weigher items are.</summary>
    public class Item : INotifyPropertyChanged
    {
        public float Speed { get; set; }
        public string Name { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>A PLC link that counts the plans set on it.</summary>
    class Link : LANROTEC.OBJComponents.IService.IPLCProxySystemService
    {
        /// <summary>
        /// The only object the link exposes, under the name "obj"; ObjNames builds a fresh
        /// dictionary around it on each read.
        /// </summary>
        public Item Obj = new Item();
        /// <summary>
        /// Counts SetPlan calls, which the plan test expects to stop at 1.
        /// </summary>
        public int SetPlans;
        bool connected;
        public bool IsConnectedWithPLC { get { return connected; } }
        public Dictionary<string, INotifyPropertyChanged> ObjNames { get { return new Dictionary<string, INotifyPropertyChanged>() { { "obj", Obj } }; } }
        public void SetPlan(string objname, IEnumerable<string> propertynames, long planID) { SetPlans++; }
        public void FeedPlan(long planID) { }
        public event PropertyChangedEventHandler PropertyChanged;

        public void Connect(bool connected)
        {
            this.connected = connected;
            // Raises the change notice the plan reacts to; Connect is only called once a plan has
            // been built on this link.
            PropertyChanged(this, new PropertyChangedEventArgs("IsConnectedWithPLC"));
        }
    }

    [Fact]
    public void ADisposedPlanIsNotSetAgainWhenThePlcComesBack()
    {
        var link = new Link();
        // The plan exists before the link connects, so its one SetPlan comes from the first
        // connect notice; after Dispose, the off/on cycle must not add a second.
        Loop.Invoke(() =>
        {
            var plan = new SetPLCUpdatePlan(link, link.Obj, "Speed");
            link.Connect(true);
            plan.Dispose();
            link.Connect(false);
            link.Connect(true);
        });
        Assert.Equal(1, link.SetPlans);
    }

    [Fact]
    public void PropertiesSyncBothWaysAndAnObjectAddedLaterGetsItsValues()
    {
        var ep = Loop.NewEP();
        var a = new Item() { Speed = 1, Name = "a" };
        var b = new Item() { Speed = 2, Name = "b" };
        var ca = new Item();
        var cb = new Item();
        var client = Loop.Invoke(() =>
        {
            new SyncProp_OBJProxy(0, 0x600100, new Dictionary<string, INotifyPropertyChanged>() { { "A", a }, { "B", b } });
            FObjSys.Current.Start_Conn_Server(ep, 0x600100);
            var c = new SyncPropServiceClient(0x600100, new Dictionary<string, INotifyPropertyChanged>() { { "A", ca } });
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Assert.True(Loop.WaitFor(() => ca.Name == "a" && ca.Speed == 1));

        Loop.Invoke(() => a.Speed = 5);
        Assert.True(Loop.WaitFor(() => ca.Speed == 5));
        // A change made on the client side must reach the server's object.
        Loop.Invoke(() => ca.Name = "from client");
        Assert.True(Loop.WaitFor(() => a.Name == "from client"));

        Loop.Invoke(() => client.Add("B", cb));
        Assert.True(Loop.WaitFor(() => cb.Name == "b" && cb.Speed == 2));
    }

    [Fact]
    public void WarningIsRaisedEnabledFromTheClientAndReset()
    {
        var ep = Loop.NewEP();
        var ws = Loop.Invoke(() => new WarningSystem());
        var client = Loop.Invoke(() =>
        {
            new WarningSystem_OBJProxy(0, 0x600400, ws);
            FObjSys.Current.Start_Conn_Server(ep, 0x600400);
            var c = new WarningServiceClient(0x600400);
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.GetIDs());
            return c;
        });
        // Waiting for client.Enable confirms the client has received the server's state before the
        // alarm is added.
        Assert.True(Loop.WaitFor(() => client.Enable));

        // The log may hold records of an earlier run (warning_newest.csv).
        int logged = Loop.Invoke(() => ws.NewestList.Count);
        Loop.Invoke(() => ws.Add(3, "fan", ERR_STATE.ALARM));
        // One ALARM gives one active reason and one more history record than the log held before.
        Assert.True(Loop.WaitFor(() => client.ReasonList.Count == 1 && client.NewestList.Count == logged + 1));

        Loop.Invoke(() => client.Enable = false);
        Assert.True(Loop.WaitFor(() => !ws.Enable));

        Loop.Invoke(() => client.Reset());
        Assert.True(Loop.WaitFor(() => client.ReasonList.Count == 0));
        // Reset empties the active reasons but leaves the history record in place.
        Assert.Equal(logged + 1, Loop.Invoke(() => client.NewestList.Count));
    }

    [Fact]
    public void AlarmSpellingsRaiseAndClearAndAnOwnersResetEventLeavesTheLists()
    {
        Loop.Invoke(() =>
        {
            var ws = new WarningSystem();
            int logged = ws.NewestList.Count;
            // HAPPEN and HAPPENING raise, while RECOVER and NORMAL clear; each of the four Adds is
            // logged, so the history grows by 4 and the reason list ends empty.
            ws.Add(1, "a", ERR_STATE.ERR_STATE_HAPPEN);
            ws.Add(2, "b", ERR_STATE.HAPPENING);
            ws.Add(1, "a", ERR_STATE.ERR_STATE_RECOVER);
            ws.Add(2, "b", ERR_STATE.NORMAL);
            Assert.Equal(0, ws.ReasonList.Count);
            Assert.Equal(logged + 4, ws.NewestList.Count);

            int resets = 0;
            ws.ResetEvent = () => resets++;
            ws.Add(1, "a", ERR_STATE.ALARM);
            // With a ResetEvent set, Reset calls it once and leaves the active alarm; only the
            // CLEAR below removes it.
            ws.Reset();
            Assert.Equal(1, resets);
            Assert.Equal(1, ws.ReasonList.Count);
            ws.Add(1, "a", ERR_STATE.CLEAR);
            Assert.Equal(0, ws.ReasonList.Count);
        });
    }
}
