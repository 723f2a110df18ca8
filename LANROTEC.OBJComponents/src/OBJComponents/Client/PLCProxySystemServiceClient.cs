/*
 * Client for a PLC proxy service. It keeps the map of object names to local objects, tracks the
 * connection and sends plan requests. Its own properties are carried by a SyncPropServiceClient
 * that knows it under the name "." at server ID serverID + 1. SetPLCUpdatePlan builds on it:
 * whenever the PLC link comes up, it sends one SetPlan for an object's properties and then
 * FeedPlan every two seconds, until the link drops or the plan is disposed.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using static LANROTEC.OBJComponents.OBJ_INTERFACE.PLCOS_OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace LANROTEC.OBJComponents.Client
{
    public class PLCProxySystemServiceClient : FObj, IPLCProxySystemService, IPropertyOpt
    {
        Dictionary<string, INotifyPropertyChanged> _ObjNames;
        public Dictionary<string, INotifyPropertyChanged> ObjNames
        {
            get { return _ObjNames; }
            private set
            {
                // object.Equals on two dictionaries compares references, so only a different
                // instance raises a change.
                if (object.Equals(_ObjNames, value))
                    return;

                _ObjNames = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ObjNames"));
            }
        }

        /// <summary>
        /// Subscribes to this object's PropertyChanged, so every property change here, including
        /// IsConnected, is sent through it.
        /// </summary>
        SyncPropServiceClient syncPropServiceClient;

        IFConn mConn;
        uint mServerID;

        bool _IsConnected = false;
        public bool IsConnected
        {
            get { return _IsConnected; }
            private set
            {
                if (_IsConnected == value)
                    return;

                _IsConnected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsConnected"));
            }
        }

        bool _IsConnectedWithPLC = false;
        public bool IsConnectedWithPLC
        {
            get { return _IsConnectedWithPLC; }
            set
            {
                if (_IsConnectedWithPLC == value)
                    return;

                _IsConnectedWithPLC = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsConnectedWithPLC"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PLCProxySystemServiceClient(uint serverID, Dictionary<string, INotifyPropertyChanged> objnames)
        {
            this.mServerID = serverID;
            this.ObjNames = objnames;

            // Created after ObjNames is assigned, so that assignment is not sent; it uses the next
            // server ID and maps "." to this object.
            syncPropServiceClient = new SyncPropServiceClient(serverID + 1, new Dictionary<string, INotifyPropertyChanged>()
            {
                {".",this }
            });
        }

        public uint[] GetIDs()
        {
            // Returns this object's ID, then the sync client's ID.
            return new uint[] { this.ID, syncPropServiceClient.ID };
        }

        public override void ConnectNotify(IFConn from)
        {
            this.mConn = from;
            // Follows the connection state on every notice, so a dropped connection sets it back
            // to false.
            IsConnected = from.IsConnected;
            if (from.IsConnected)
            {
                // Only subscribes to pushes here; no GetValueEx is issued, and property values
                // come through the sync client.
                base.CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.None);
            }
        }


        public void FeedPlan(long planID)
        {
            Pack_FeedPlanRequest request = new Pack_FeedPlanRequest()
            {
                planid = planID,
            };

            string str = JsonConvert.SerializeObject(request);

            // Sent with no callback; this class has no PushCallFunction override to handle a
            // reply.
            FObjBase.FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)FUNC_ID.FeedPlan, Misc.Converter.StringToBytes(str));

        }

        public void SetPlan(string objname, IEnumerable<string> propertynames, long planID)
        {
            Pack_SetPlanRequest request = new Pack_SetPlanRequest()
            {
                objname = objname,
                propertyNames = propertynames,
                planid = planID,
            };

            string str = JsonConvert.SerializeObject(request);

            // Names the object by its key in ObjNames, together with the property names and the
            // plan ID.
            FObjBase.FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)FUNC_ID.SetPlan, Misc.Converter.StringToBytes(str));
        }

        public string[] GetSyncPropNames()
        {
            return new string[] { "IsConnectedWithPLC" };
        }

        public string[] GetNoSyncPropNames()
        {
            // Callers get null, not an empty array.
            return null;
        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }

    /// <summary>
    /// Keeps one update plan alive: the callback given to Misc.BindingOperations.SetBinding reacts
    /// to IsConnectedWithPLC, and the timer repeats FeedPlan while the link holds.
    /// </summary>
    public class SetPLCUpdatePlan : IDisposable
    {
        /// <summary>
        /// Static, so one counter serves every plan in the process.
        /// </summary>
        static long lastPlanID = DateTime.Now.Ticks;
        IPLCProxySystemService PLCos;
        long planid;
        bool disposed;
        DispatcherTimer timer;
        string objname;
        IEnumerable<string> propertynames;
        public SetPLCUpdatePlan(IPLCProxySystemService plcos, INotifyPropertyChanged obj, params string[] propertynames)
        {
            this.PLCos = plcos;
            this.propertynames = propertynames;
            // Finds the key whose value is the same reference as obj; if obj is not in ObjNames,
            // First throws InvalidOperationException.
            this.objname = PLCos.ObjNames.Where(kv => kv.Value == obj).First().Key;
            // IDs count up from the tick count at the first plan, so each plan has its own.
            planid = System.Threading.Interlocked.Increment(ref lastPlanID);

            // A DispatcherTimer belongs to the dispatcher of the thread that creates it, and ticks
            // only while that dispatcher runs.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (s, e) =>
            {
                if (PLCos.IsConnectedWithPLC)
                {
                    PLCos.FeedPlan(planid);
                }
                else
                {
                    // On a lost link the timer turns itself off; the binding callback turns it
                    // back on after sending SetPlan again.
                    timer.IsEnabled = false;
                }
            };

            Misc.BindingOperations.SetBinding(PLCos, "IsConnectedWithPLC", () =>
            {
                // A disposed plan is not set again.
                if (disposed) return;
                if (PLCos.IsConnectedWithPLC)
                {
                    // SetPlan is sent again on each change to a connected state, so after a
                    // reconnect the plan is set first and FeedPlan then follows every 2 seconds.
                    PLCos.SetPlan(this.objname, this.propertynames, planid);
                    timer.IsEnabled = true;
                }
                else
                    timer.IsEnabled = false;
            });
        }

        public void Dispose()
        {
            // The flag keeps the binding callback from turning the timer back on later; Stop ends
            // the feeding now.
            disposed = true;
            timer.Stop();
        }
    }
}
