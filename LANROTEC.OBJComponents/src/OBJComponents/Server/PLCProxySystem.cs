/*
 * Links properties of local objects to PLC registers over Modbus. DRMap pairs each owner and
 * property name with a mapper; local PropertyChanged events are written to the PLC, and values
 * read from a PLC are written back onto the owner. Remote clients request sets of properties
 * through SetPlan and keep them alive with FeedPlan. A one-second poll drops plans not fed for ten
 * seconds, a lost connection to the first PLC drops all of them, and after each change the
 * affected mappers rebuild through PlanMake. DRMap, PLCs and ObjNames must be filled before Init.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LANROTEC.Modbus;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using FObjBase;
using Misc;

namespace LANROTEC.OBJComponents.Server
{
    public class PLCProxySystem : IPLCProxySystemService, IPropertyOpt
    {
        /// <summary>
        /// Each entry ties an owner object and a property name to a mapper, and lookups match the
        /// owner by reference.
        /// </summary>
        public List<ModbusMapper.DataToRegs> DRMap = new List<ModbusMapper.DataToRegs>();

        public List<ModbusMapper_Client> PLCs = new List<ModbusMapper_Client>();
        /// <summary>
        /// Set while a PLC value is written onto an owner, so the PropertyChanged that this raises
        /// is not sent back to the PLC.
        /// </summary>
        private bool isShield = false;

        public PLCProxySystem()
        {
        }

        /// <summary>
        /// Maps an object name to its object. SetPlan looks objects up here by name, and Init
        /// subscribes to each value.
        /// </summary>
        public Dictionary<string, INotifyPropertyChanged> ObjNames { get; } = new Dictionary<string, INotifyPropertyChanged>();

        /// <summary>
        /// Init
        /// </summary>
        public void Init()
        {
            foreach (ModbusMapper_Client plc in PLCs)
            {
                plc.NameDataChanged += plc_NameDataChanged;
            }
            // PLCs must hold at least one client, because the connection state comes from PLCs[0].
            // On disconnect, every plan is cleared.
            BindingOperations.SetBinding(PLCs[0].mclient, "IsConnected", () =>
                {
                    this.IsConnectedWithPLC = PLCs[0].mclient.IsConnected;
                    if (!this.IsConnectedWithPLC) ClearPlan();
                });
            foreach (INotifyPropertyChanged obj in this.ObjNames.Values)
            {
                obj.PropertyChanged += Obj_PropertyChanged;
            }
            // Registers OnPoll_plans to run every second to expire plans.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, OnPoll_plans, TimeSpan.FromSeconds(1));
        }

        void Obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isShield) return;
            // Only properties with a DRMap entry for this owner are forwarded; others are ignored.
            ModbusMapper.DataToRegs dr = DRMap.Find(_dr => _dr.propertyName == e.PropertyName && _dr.owner == sender);
            if (dr == null) return;
            dr.mapper.SetNameData(dr, PropertiesManager.GetValue(sender, e.PropertyName));
        }

        void plc_NameDataChanged(object sender, NameDataChangedEventArgs e)
        {
            ModbusMapper_Client mm = sender as ModbusMapper_Client;
            isShield = true;
            // Reads the new value from the mapper that raised the event and sets it on the owner
            // by property name.
            PropertiesManager.SetValue(e.Owener, e.PropertyName, mm.GetNameData(e.Owener, e.PropertyName));
            isShield = false;
        }

        /// <summary>
        /// One client's transfer request. FeedTime is the last SetPlan or FeedPlan for its ID, and
        /// mappers lists, without duplicates, each mapper that took registers for it.
        /// </summary>
        class Plan
        {
            public long ID;
            public DateTime FeedTime;
            public List<ModbusMapper> mappers = new List<ModbusMapper>();
        }

        List<Plan> planIDs = new List<Plan>();

        /// <summary>
        /// 设定一个传输计划
        /// </summary>
        /// <param name="propertynames"></param>
        /// <returns></returns>
        public void SetPlan(string objname, IEnumerable<string> propertynames, long planID)
        {
            // Calling again with a known ID refreshes its FeedTime and adds the new properties to
            // the same plan.
            Plan plan = planIDs.Find(p => p.ID == planID);
            if (plan == null)
            {
                plan = new Plan() { ID = planID, FeedTime = DateTime.Now };
                planIDs.Add(plan);
            }
            else
            {
                plan.FeedTime = DateTime.Now;
            }

            foreach (string propertyname in propertynames)
            {
                // ObjNames[objname] is evaluated inside the search, so an objname missing from
                // ObjNames throws KeyNotFoundException as soon as a DRMap entry is tested.
                // Property names without an entry are skipped.
                ModbusMapper.DataToRegs dr = DRMap.Find(_dr => _dr.propertyName == propertyname && _dr.owner == this.ObjNames[objname]);
                if (dr == null) continue;
                dr.mapper.PlanAdd(planID, dr);
                if (!plan.mappers.Contains(dr.mapper))
                    plan.mappers.Add(dr.mapper);
            }

            // Every mapper of the plan is rebuilt, including mappers added by earlier calls.
            foreach (ModbusMapper mm in plan.mappers)
            {
                mm.PlanMake();
            }
        }

        public void FeedPlan(long planID)
        {
            // Unknown IDs are ignored, so feeding an expired plan does not bring it back.
            Plan plan = planIDs.Find(p => p.ID == planID);
            if (plan != null)
            {
                plan.FeedTime = DateTime.Now;
            }
        }

        void ClearPlan()
        {
            // Clears plan registrations on every PLC client, not only on the mappers listed in the
            // plans, and then forgets all plans.
            if (planIDs.Count() > 0)
            {
                foreach (ModbusMapper_Client plc in PLCs)
                {
                    plc.PlanClear();
                    plc.PlanMake();
                }
                planIDs.Clear();
            }
        }

        void OnPoll_plans()
        {
            //检测plan是否长期没有响应，没有就移除
            if (planIDs.Count() > 0)
            {
                // Plan ID 0 never expires. A plan last fed 11 seconds ago is removed, while one
                // fed exactly 10 seconds ago is kept.
                IEnumerable<Plan> timeout_plans = planIDs.Where(plan => plan.ID != 0 && (DateTime.Now - plan.FeedTime) > TimeSpan.FromSeconds(10));
                if (timeout_plans.Count() > 0)
                {
                    // The lazy query enumerates planIDs, so it is copied to a list before any plan
                    // is removed from planIDs.
                    List<Plan> list = new List<Plan>(timeout_plans);
                    // Gathers each affected mapper once, so each runs PlanMake a single time after
                    // all removals.
                    List<ModbusMapper> setups = new List<ModbusMapper>();
                    foreach (var plan in list)
                    {
                        this.planIDs.Remove(plan);
                        foreach (var mm in plan.mappers)
                        {
                            mm.PlanRemove(plan.ID);
                            if (!setups.Contains(mm))
                                setups.Add(mm);
                        }
                    }

                    foreach (ModbusMapper mm in setups)
                    {
                        mm.PlanMake();
                    }
                }
            }
        }

        #region IPLCProxySystemService 成员

        public string[] GetSyncPropNames()
        {
            // IsConnectedWithPLC is the only property offered for sync.
            return new string[] { "IsConnectedWithPLC" };
        }

        public string[] GetNoSyncPropNames()
        {
            return null;
        }

        public bool IsConnectedWithPLC
        {
            get { return _IsConnected; }
            private set
            {
                if (_IsConnected == value) return;
                _IsConnected = value;
                OnPropertyChanged(Property.IsConnectedWithPLC);
            }
        }
        bool _IsConnected = false;

        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var ev = PropertyChanged;
            if (ev != null) ev(this, eventArgs);
        }

        #endregion
    }
}
