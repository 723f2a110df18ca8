/*
 * Builds the winder's server-side model and turns its PLC-fed error flags into warnings. The
 * constructor creates two winder items and an accessory, reads WS.xml to create one Modbus client
 * per PLC and map register variables onto those objects, wires error handling, and only then
 * initialises the PLC proxy. Each watched flag change goes through Obj_PropertyChanged_ForError,
 * which finds its ERRNO, applies a per-object rewrite and adds a happen or recover entry to
 * mWarning. On connect, the error names go to SetPlan, and a delayed binding logs the link state
 * and replays every flag.
 */
namespace LANROTEC.Winder.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;

    using LANROTEC.Modbus;
    using OBJComponents.Server;

    using IService;
    using OBJComponents;
    using OBJComponents.Common;
    using OBJComponents.IService;
    using Common;

    using Misc;
    using FObjBase;

    public class WinderSystem : IWinderSystemService
    {
        #region all services
        public WinderAccessory Accessory { get; private set; }

        /// <summary>
        /// The constructor fills this with exactly two entries, and the rest of the code indexes
        /// Items[0] and Items[1] directly.
        /// </summary>
        public List<WinderInsideOutside> Items { get; private set; }

        public LANROTEC.OBJComponents.Server.WarningSystem mWarning;

        public IPLCProxySystemService PLCos
        {
            get { return this.plcos; }
        }
        #endregion

        private PLCProxySystem plcos = new PLCProxySystem();

        #region const markno
        private const int MARKNO_SAVE = 1;

        private const int MARKNO_DELAY_ISCONNECTED = 4;
        #endregion

        public WinderSystem()
        {
            Items = new List<WinderInsideOutside>();
            for (int i = 0; i < 2; i++)
            Items.Add(new WinderInsideOutside());

            Accessory = new WinderAccessory();
            mWarning = new WarningSystem();

            // Items and Accessory must exist before this call, because AddConfigFile registers
            // them by name in ObjNames. InitError's connect handler later looks those names up
            // again.
            AddConfigFile("WS.xml");
            InitError();

            // Runs only after AddConfigFile has filled PLCs, ObjNames and DRMap.
            plcos.Init();
        }
        
        /// <summary>
        /// Describes one watched object: which property names are error flags with their ERRNO, and
        /// an optional hook, given state, that may rewrite the code and description before logging.
        /// </summary>
        class ErrorAction
        {
            public Dictionary<string, ERRNO> error_property;
            public object state;
            public ErrorHandler action;

            public delegate void ErrorHandler(ref byte errcode, ref string msg, object state);
        }

        private Dictionary<INotifyPropertyChanged, ErrorAction> obj_error = new Dictionary<INotifyPropertyChanged, ErrorAction>();
        private void InitError()
        {
            Dictionary<string, ERRNO> error_in_out = new Dictionary<string, ERRNO>();
            {
                error_in_out.Add("IsError_VFD", ERRNOs.ERRNO_WINDER_VFD);
                error_in_out.Add("IsError_Fan", ERRNOs.ERRNO_WINDER_FAN);
                error_in_out.Add("IsError_Turnover", ERRNOs.ERRNO_WINDER_TURNOVER);
                error_in_out.Add("IsError_Scram", ERRNOs.ERRNO_WINDER_SCRAM);
                error_in_out.Add("IsError_AirRollerNoReady", ERRNOs.ERRNO_WINDER_AIRROLLERNOREADY);
                error_in_out.Add("IsError_MeasurePreWarning", ERRNOs.ERRNO_WINDER_MEASUREPREWARNING);
                error_in_out.Add("IsError_ChangeRoll", ERRNOs.ERRNO_WINDER_CHANGEROLL);
                error_in_out.Add("IsError_UnloadArm", ERRNOs.ERRNO_WINDER_UNLOADARM);
            }
            Dictionary<string, ERRNO> error_acc = new Dictionary<string, ERRNO>();
            {
                error_acc.Add("IsError_Traction1Fan", ERRNOs.ERRNO_TRACTION1FAN);
                error_acc.Add("IsError_Traction1VFD", ERRNOs.ERRNO_TRACTION1VFD);
                error_acc.Add("IsError_Traction2VFD", ERRNOs.ERRNO_TRACTION2VFD);
                error_acc.Add("IsError_Traction2Fan", ERRNOs.ERRNO_TRACTION2FAN);
                error_acc.Add("IsError_RotaryVFD", ERRNOs.ERRNO_ROTARYVFD);
                error_acc.Add("IsError_RotaryFan", ERRNOs.ERRNO_ROTARYFAN);
                error_acc.Add("IsError_Traction2Scram", ERRNOs.ERRNO_TRACTION2SCRAM);
                error_acc.Add("IsError_Scram", ERRNOs.ERRNO_SCRAM);
                error_acc.Add("IsError_Traction1Scram", ERRNOs.ERRNO_TRACTION1SCRAM);
                error_acc.Add("IsError_CustomerScram", ERRNOs.ERRNO_CUSTOMERSCRAM);
                error_acc.Add("IsError_RotaryForwLimit", ERRNOs.ERRNO_ROTARYFORWLIMIT);
                error_acc.Add("IsError_RotaryBackwLimit", ERRNOs.ERRNO_ROTARYBACKWLIMIT);
                error_acc.Add("IsError_RotaryForwLock", ERRNOs.ERRNO_ROTARYFORWLOCK);
                error_acc.Add("IsError_RotaryBackwLock", ERRNOs.ERRNO_ROTARYBACKWLOCK);
            }

            obj_error.Add(Accessory, new ErrorAction() { error_property = error_acc, });
            // Both items share error_in_out, so they watch the same names and ERRNOs, and only the
            // hook tells them apart.
            obj_error.Add(Items[0], new ErrorAction() { error_property = error_in_out, action = (ref byte code, ref string description, object state) =>
                {
                    description = "内" + description;
                }});
            obj_error.Add(Items[1], new ErrorAction() { error_property = error_in_out, action = (ref byte code, ref string description, object state) =>
                {
                    description = "外" + description;
                    // Shifts the second item's codes by ten. For example, IsError_Fan 0x01 becomes
                    // 11 (0x0B). The largest, 0x07, becomes 0x11, which stays below the
                    // accessory's 0x14 and cannot overflow a byte.
                    code = (byte)(code + 10);
                }});

            // Every key gets the same handler, which reacts only to names in that object's
            // error_property.
            foreach (INotifyPropertyChanged item in obj_error.Keys)
            {
                item.PropertyChanged += Obj_PropertyChanged_ForError;
            }

            //# setbinding
            BindingOperations.SetBinding(PLCos, "IsConnectedWithPLC", () =>
                {
                    if (PLCos.IsConnectedWithPLC)
                    {
                        foreach (var kv in obj_error)
                        {
                            // Looks up the object's registered name in reverse. First throws if
                            // nothing matches, but AddConfigFile registers all three objects
                            // before this runs.
                            string objname = PLCos.ObjNames.First(_kv => _kv.Value == kv.Key).Key;
                            PLCos.SetPlan(objname, kv.Value.error_property.Keys.ToArray(), 0);
                        }
                    }
                });

            //# poll
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.POLL_CONFIG_MULTITASK, () =>
            {
                BindingOperations.SetBinding(plcos, "IsConnectedWithPLC", () =>
                    {
                        // Code 0xFF is logged as happened while the link is down and as recovered
                        // when it is up.
                        mWarning.Add(ERRNOs.ERRNO_PLC_DISCONNECTED.Code, ERRNOs.ERRNO_PLC_DISCONNECTED.Descrption, !plcos.IsConnectedWithPLC ? ERR_STATE.ERR_STATE_HAPPEN : ERR_STATE.ERR_STATE_RECOVER);
                        if (plcos.IsConnectedWithPLC)
                        {
                            foreach (var kv in obj_error)
                            {
                                INotifyPropertyChanged obj = kv.Key;
                                foreach (var proper in kv.Value.error_property.Keys)
                                {
                                    // Calls the handler with constructed event args for each error
                                    // name. This makes warnings match the current values even when
                                    // a flag kept its value through the outage and raised no
                                    // change.
                                    Obj_PropertyChanged_ForError(obj, new PropertyChangedEventArgs(proper));
                                }
                            }
                        }
                    });
            }, TimeSpan.FromSeconds(3), true, false, this, MARKNO_DELAY_ISCONNECTED, true);
        }

        private void Obj_PropertyChanged_ForError(object sender, PropertyChangedEventArgs e)
        {
            // The indexer throws for an unknown sender. Only the objects subscribed in InitError
            // and the replay above reach this method.
            ErrorAction erraction = this.obj_error[sender as INotifyPropertyChanged];
            if (erraction.error_property.ContainsKey(e.PropertyName))
            {
                // The cast requires the watched property to be a bool.
                bool isError = (bool)PropertiesManager.GetValue(sender, e.PropertyName);
                ERRNO errno = erraction.error_property[e.PropertyName];
                // Example: ERRNO_WINDER_VFD has OffIsError true, so a false flag gives HAPPEN and
                // a true flag gives RECOVER. ERRNO_WINDER_CHANGEROLL has it false, so true gives
                // HAPPEN.
                ERR_STATE state = errno.OffIsError ? (!isError ? ERR_STATE.ERR_STATE_HAPPEN : ERR_STATE.ERR_STATE_RECOVER) : (isError ? ERR_STATE.ERR_STATE_HAPPEN : ERR_STATE.ERR_STATE_RECOVER);
                byte errcode = errno.Code;
                string description = errno.Descrption;
                // The code and text are local copies, so the hook leaves the shared ERRNO objects
                // unchanged. The accessory has no hook, so its values pass through unchanged.
                erraction.action?.Invoke(ref errcode, ref description, erraction.state);
                mWarning.Add(errcode, description, state);
            }
        }

        /// <summary>
        /// Device order in the file becomes the index into plcos.PLCs that each variable's
        /// DeviceIndex refers to.
        /// </summary>
        private void AddConfigFile(string configfile)
        {
            PLCGroup plcgroup = new PLCGroup();
            plcgroup.Load(configfile);
            foreach (PLCGroup.PLCDevice device in plcgroup.Devices)
            {
                ModbusMapper_Client plc = new ModbusMapper_Client(new ClientTCP(device.EP));
                plcos.PLCs.Add(plc);
            }

            // These names must match the OwnerName values in the file, and they are the same keys
            // WinderSystem_OBJProxy uses.
            PLCos.ObjNames.Add("Accessory", Accessory);
            for (int i = 0; i < Items.Count(); i++)
                PLCos.ObjNames.Add("Items[" + i + "]", Items[i]);
            foreach (PLCGroup.PLCVariable variable in plcgroup.Variables)
            {
                // A variable naming a device outside 0..PLCs.Count-1 is skipped silently, whereas
                // an unknown OwnerName makes the ObjNames indexer throw.
                if (variable.DeviceIndex < 0 || variable.DeviceIndex >= plcos.PLCs.Count)
                    continue;

                List<ModbusMapper.DataToRegs> dataToRegs = plcos.DRMap;
                ModbusMapper_Client plc = plcos.PLCs[variable.DeviceIndex];
                ModbusMapper.DataToRegs dataToReg = plc.MapDataToRegs(ModbusMapper.TranslateToPLCAddressArea(variable.Mode), variable.Addr,
                    ModbusMapper.TranslateToREG_TYPE(variable.Type), variable.Scale, PLCos.ObjNames[variable.OwnerName], variable.PropertyName);
                // A null mapping is dropped rather than stored.
                if (dataToReg != null)
                    dataToRegs.Add(dataToReg);
            }
        }



    } // end class WinderSystem
}
