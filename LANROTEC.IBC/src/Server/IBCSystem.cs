/*
 * Server-side core of the IBC controller. It loads its settings, builds Modbus TCP clients from
 * WS.xml that map PLC registers onto Item, and pushes PLC state into the warning system. A
 * once-per-second poll samples Item into the CtrlList history buffer when the PLC is connected and
 * an air frequency is running. Changes to the four error flags and to the connection state become
 * alarm or clear entries. Changing CtrlListData saves it to XML, and changing a setpoint raises a
 * short-lived changed flag on Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using System.ComponentModel;
using LANROTEC.Modbus;
using System.Diagnostics;
using LANROTEC.IBC.Common;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;

namespace LANROTEC.IBC.Server
{
    public class IBCSystem : LANROTEC.IBC.IService.IIBCSystemService, Misc.ISaveToXml
    {
        #region Static
        /// <summary>
        /// The settings type must be registered with the XML helper before any instance runs Load
        /// or Save.
        /// </summary>
        static IBCSystem()
        {
            Misc.SaveToXmlHepler.Regist(typeof(IBCCtrlListData));
        }
        #endregion
        #region Property
        public IBCData Item { get; } = new IBCData();
        #region CtrlListData
        public IBCCtrlListData CtrlListData { get; } = new IBCCtrlListData();
        #endregion
        #region PLCos
        private PLCProxySystem plcos = new PLCProxySystem();
        public OBJComponents.IService.IPLCProxySystemService PLCos { get { return plcos; } }
        #endregion
        #region CtrlList
        /// <summary>
        /// Starts at 1000 entries, then the binding set in the constructor makes the capacity
        /// follow CtrlListData.Size, which defaults to 10000.
        /// </summary>
        public Buffer<LanrotecData_IBCCtrl> CtrlList = new Buffer<LanrotecData_IBCCtrl>(1000);
        #endregion
        Stopwatch stopwatch = new Stopwatch();
        #endregion

        #region const
        const int MARKNO_SAVE = 1;
        const int MARKNO_NOTIFY1 = 2;
        const int MARKNO_NOTIFY2 = 3;
        const int MARKNO_DELAY_ISCONNECTED = 4;
        #endregion

        #region Ctor
        public IBCSystem()
        {
            // Loads first, so that saved CtrlListData values are already in place before the
            // Size-to-Capacity binding and the change handler attach. Loading therefore neither
            // triggers a save nor resizes the buffer twice.
            Load();
            // The warning system must exist before the error and connection callbacks below run,
            // because they all call mWarning.Add.
            mWarning = new WarningSystem();
            AddConfigFile("WS.xml");

            CtrlListData.PropertyChanged += CtrlListData_PropertyChanged;
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.DEFAULT, OnPoll, TimeSpan.FromSeconds(1));
            InitError();
            // The disconnect warning binding is not set immediately but through the poll module,
            // with a 3-second interval under MARKNO_DELAY_ISCONNECTED. A connected PLC clears code
            // 0xFF and a disconnected one raises it.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.DEFAULT, () =>
            {
                Misc.BindingOperations.SetBinding(plcos, "IsConnectedWithPLC", () =>
                {//与PLC断开连接
                    if (PLCos.IsConnectedWithPLC)
                        mWarning.Add(ERRNOs.ERRNO_PLC_DISCONNECTED.Code, ERRNOs.ERRNO_PLC_DISCONNECTED.Descrption, ERR_STATE.CLEAR);
                    else
                        mWarning.Add(ERRNOs.ERRNO_PLC_DISCONNECTED.Code, ERRNOs.ERRNO_PLC_DISCONNECTED.Descrption, ERR_STATE.ALARM);
                });
            }, TimeSpan.FromSeconds(3), periodic: true, once_per_loop: false, id: this, markno: MARKNO_DELAY_ISCONNECTED);

            Misc.BindingOperations.SetBinding(CtrlListData, "Size", CtrlList, "Capacity");
            // On every reconnect the read plan for Item is set again. It includes the four error
            // flags that Item_PropertyChanged_ForError turns into warnings.
            Misc.BindingOperations.SetBinding(PLCos, "IsConnectedWithPLC", () =>
            {//连接上PLC
                if (PLCos.IsConnectedWithPLC)
                {
                    PLCos.SetPlan("Item", new[]{
                            "FilmWidth",
                            "InletAirFreq",
                            "OutletAirFreq",
                            "IsInletAirMotorError",
                            "IsOutletAirMotorError",
                            "IsInletAirCommError",
                            "IsOutletAirCommError",
                        }, 0);
                }
            });

            // Changing a setpoint sets its changed flag, and a 1-second poll job resets it. The
            // two setpoints use separate mark numbers, so their jobs are scheduled independently.
            Item.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "OutletAirFreqSet")
                {
                    Item.IsOutletAirFreqChanged = true;
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.DEFAULT, () =>
                    {
                        Item.IsOutletAirFreqChanged = false;
                    }, TimeSpan.FromSeconds(1), periodic: true, once_per_loop: false, id: this, markno: MARKNO_NOTIFY1);
                }
                else if (e.PropertyName == "FilmWidthSet")
                {
                    Item.IsFilmWidthChanged = true;
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.DEFAULT, () =>
                    {
                        Item.IsFilmWidthChanged = false;
                    }, TimeSpan.FromSeconds(1), periodic: true, once_per_loop: false, id: this, markno: MARKNO_NOTIFY2);
                }
            };
            // Runs last, after AddConfigFile has filled PLCs, ObjNames and DRMap.
            plcos.Init();
        }
        #endregion

        #region WarningSystem
        public WarningSystem mWarning;
        #endregion

        #region Collect
        /// <summary>
        /// Saving is handed to the poll module under MARKNO_SAVE rather than done inside the
        /// property-change callback.
        /// </summary>
        private void CtrlListData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                Save();
            }, this, MARKNO_SAVE);
        }
        /// <summary>
        /// The first call only starts the stopwatch. The timer restarts before the connection and
        /// frequency checks, so a skipped sample still waits a full Interval before the next try.
        /// Samples are taken unless both frequencies are below 2. For example, 1.5 inlet with 0
        /// outlet is skipped, but 1.5 inlet with 30 outlet is recorded.
        /// </summary>
        private void OnPoll()
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
            }
            else
            {
                if (stopwatch.Elapsed < TimeSpan.FromSeconds(CtrlListData.Interval))
                    return;
                stopwatch.Restart();

                if (!PLCos.IsConnectedWithPLC)
                    return;
                if (Item.InletAirFreq < 2 && Item.OutletAirFreq < 2)
                    return;

                var e = new LanrotecData_IBCCtrl();
                e.Time = DateTime.Now;
                e.FilmWidth = Item.FilmWidth;
                e.InletAirFreq = Item.InletAirFreq;
                e.OutletAirFreq = Item.OutletAirFreq;
                CtrlList.Add(e);
            }
        }

        #endregion


        #region InitError
        /// <summary>
        /// Maps each boolean error property of Item to the error number reported when it changes.
        /// </summary>
        Dictionary<string, LANROTEC.OBJComponents.Common.ERRNO> error_property;
        private void InitError()
        {
            error_property = new Dictionary<string, LANROTEC.OBJComponents.Common.ERRNO>();
            error_property.Add("IsInletAirMotorError", ERRNOs.ERRNO_INLETAIR_MOTOR);
            error_property.Add("IsOutletAirMotorError", ERRNOs.ERRNO_OUTLETAIR_MOTOR);
            error_property.Add("IsInletAirCommError", ERRNOs.ERRNO_INLETAIR_COMM);
            error_property.Add("IsOutletAirCommError", ERRNOs.ERRNO_OUTLETAIR_COMM);

            Item.PropertyChanged += Item_PropertyChanged_ForError;
        }

        private void Item_PropertyChanged_ForError(object sender, PropertyChangedEventArgs e)
        {
            if (error_property.ContainsKey(e.PropertyName))
            {
                // The property is read as a bool: false clears the warning and true raises it.
                ERR_STATE stat = (bool)Misc.PropertiesManager.GetValue(sender, e.PropertyName) == false ? ERR_STATE.CLEAR : ERR_STATE.ALARM;
                ERRNO errno = error_property[e.PropertyName];
                mWarning.Add(errno.Code, errno.Descrption, stat);
            }
        }
        #endregion


        /// <summary>
        /// One Modbus TCP client is created per device, in file order, so a variable's DeviceIndex
        /// is a position in plcos.PLCs. Variables whose index is out of range are skipped, and so
        /// are mappings that return null. Item is registered under "Item", the same name the
        /// constructor passes to SetPlan.
        /// </summary>
        private void AddConfigFile(string configfile)
        {
            var pg = new Modbus.PLCGroup();
            pg.Load(configfile);

            foreach (var d in pg.Devices)
            {
                var c = new ModbusMapper_Client(new ClientTCP(d.EP));
                plcos.PLCs.Add(c);
            }

            plcos.ObjNames.Add("Item", Item);


            foreach (var v in pg.Variables)
            {
                if (v.DeviceIndex < 0 || v.DeviceIndex >= plcos.PLCs.Count)
                    continue;
                var dr = plcos.PLCs[v.DeviceIndex].MapDataToRegs(ModbusMapper.TranslateToPLCAddressArea(v.Mode), v.Addr, ModbusMapper.TranslateToREG_TYPE(v.Type), v.Scale, Item, v.PropertyName);
                if (dr != null)
                    plcos.DRMap.Add(dr);

            }
        }

        /// <summary>
        /// The relative file name resolves against the current directory, which TDGage sets to its
        /// parameter folder.
        /// </summary>
        public void Save()
        {
            Misc.SaveToXmlHepler.Save("ibcsystem.xml", this);
        }

        public void Load()
        {
            Misc.SaveToXmlHepler.Load("ibcsystem.xml", this);
        }
        /// <summary>
        /// Only CtrlListData is written to and read from ibcsystem.xml.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] {
                "CtrlListData",
            };
        }
    }
}
