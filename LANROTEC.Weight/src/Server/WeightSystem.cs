/*
 * Holds the weight-dosing model served to clients: a list of WeighterC items and an accessory
 * whose properties are mapped to Modbus registers of the PLCs listed in WS.xml. The constructor
 * works in a fixed order. It loads saved settings, lets the config file create the items and
 * register maps, wires item error properties to the WarningSystem, and sends PLC read plans each
 * time the proxy reports a connection. Item property changes feed two per-item record buffers, one
 * for bucket dumps and one for roll changes. A one-second poll appends a flow sample to FlowList
 * every FlowInterval seconds. FlowInterval and FlowListSize are saved to weightsystem.xml whenever
 * they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

using FObjBase;

using LANROTEC.Weight.IService;
using LANROTEC.Weight.Common;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.IService;
using LANROTEC.Modbus;
using LANROTEC.OBJComponents.Common;
using Misc;

namespace LANROTEC.Weight.Server
{
    using Proxy = OBJComponents.IService.IPLCProxySystemService;
    using ERRNOs = LANROTEC.Weight.Common.ERRNOs;
    public class WeightSystem : IWeightSystemService, INotifyPropertyChanged, ISaveToXml, IPropertyOpt
    {
        const int MARKNO_SAVE = 1;
        /// <summary>
        /// Mark number passed with the delayed registration of the PLC-disconnect alarm in
        /// InitError.
        /// </summary>
        const int MARKNO_DELAY_ISCONNECTED = 4;

        PLCProxySystem plcos = new PLCProxySystem();
        public Proxy PLCos { get { return plcos; } }

        /// <summary>
        /// Per-object error wiring: maps an object's boolean property names to error numbers, plus
        /// an optional callback and its state that can rewrite the code and text before they reach
        /// the warning system.
        /// </summary>
        class ErrorAction
        {
            public delegate void ErrorHandler(ref byte errcode, ref string msg, object state);
            public Dictionary<string, ERRNO> error_property;
            public ErrorHandler action;
            public object state;
        }

        int flowInterval = 10;
        /// <summary>
        /// Seconds between flow samples recorded by OnPoll; OnPoll raises any value below 1 to 1
        /// before using it.
        /// </summary>
        public int FlowInterval
        {
            get { return flowInterval; }
            set { if (flowInterval == value) return; flowInterval = value; OnPropertyChanged(new PropertyChangedEventArgs(FObjPropertyAttribute.GetPropertyName<WeightSystem>(w => w.FlowInterval))); }
        }
        int flowListSize = 10 * 1000;
        /// <summary>
        /// Capacity of FlowList; the constructor binds it to FlowList.Capacity, and a change is
        /// also saved.
        /// </summary>
        public int FlowListSize
        {
            get { return flowListSize; }
            set
            {
                if (flowListSize == value) return;
                flowListSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(FObjPropertyAttribute.GetPropertyName<WeightSystem>(w => w.FlowListSize)));
            }
        }

        public BufferStorage<LanrotecData_Flow> FlowList;
        int itemsCnt = 3;
        /// <summary>
        /// Set from the length of BinCnts in AddConfigFile, which replaces the initial value before
        /// anything else reads it.
        /// </summary>
        public int ItemsCnt
        {
            get { return itemsCnt; }
            private set
            {
                if (itemsCnt == value) return;
                itemsCnt = value;
                OnPropertyChanged(new PropertyChangedEventArgs(FObjPropertyAttribute.GetPropertyName<WeightSystem>(w => w.ItemsCnt)));
            }
        }
        int[] binCnts = new int[] { 4, 4, 4 };
        /// <summary>
        /// 料仓数量
        /// </summary>
        public int[] BinCnts
        {
            get { return binCnts; }
            private set
            {
                // Object.Equals on arrays compares references, so assigning a new array always
                // raises PropertyChanged, even when it holds the same counts.
                if (Object.Equals(binCnts, value)) return;
                binCnts = value;
                OnPropertyChanged(new PropertyChangedEventArgs(FObjPropertyAttribute.GetPropertyName<WeightSystem>(w => w.BinCnts)));
            }
        }

        /// <summary>
        /// Last seen CumulativeProduction per item, compared against in Weighter_PropertyChanged to
        /// detect a drop.
        /// </summary>
        Dictionary<WeighterC, float> LastCumulativeProductions = new Dictionary<WeighterC, float>();

        // 配料
        public ObservableCollection<WeighterC> Items { get; private set; } = new ObservableCollection<WeighterC>();
        // 附件
        public WeighterAccessory Accessory { get; private set; } = new WeighterAccessory();

        // 混料混料信息
        public Dictionary<WeighterC, BufferStorage<LanrotecData_Mix>> MixBuffer = // 仓进倒记录；
                new Dictionary<WeighterC, BufferStorage<LanrotecData_Mix>>();
        public Dictionary<WeighterC, BufferStorage<LanrotecData_Mix>> RollMixBuffer = // 卷芯记录
                new Dictionary<WeighterC, BufferStorage<LanrotecData_Mix>>();

        // 报警系统
        public WarningSystem mWarning;

        // 主计时线程计时器
        Stopwatch stopwatch = new Stopwatch();

        // 物体属性与报警列表
        Dictionary<INotifyPropertyChanged, ErrorAction> obj_error = new Dictionary<INotifyPropertyChanged, ErrorAction>();

        public WeightSystem()
        {
            // Load runs first so that saved FlowListSize and FlowInterval are in place before
            // FlowList is created. The save handler is attached only at the end, so values set
            // during construction do not trigger a save.
            Load();

            mWarning = new WarningSystem { };

            // Must come before anything that touches Items, because it creates them from WS.xml.
            // At least one item is required: Items[0] is indexed below and throws on an empty
            // collection.
            AddConfigFile("WS.xml");

            InitError();

            // OnPoll is called about once a second and decides by itself when to record a sample.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.WAIT, OnPoll, TimeSpan.FromSeconds(1));

            // Each time the PLC connection comes up, read plans are sent again for every item and
            // for the accessory's TotalFlow.
            BindingOperations.SetBinding(PLCos, FObjPropertyAttribute.GetPropertyName<Proxy>(w => w.IsConnectedWithPLC), () =>
            {
                if (PLCos.IsConnectedWithPLC)
                {
                    // 下发计划送料数
                    for (int i = 0; i < Items.Count(); ++i)
                    {
                        List<string> planings = new List<string>();
                        planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.BucketValveIsOpen));
                        // One pair per bin, numbered from 1: for BinCnt 4 this adds
                        // MixDisp_1/MixPDisp_1 through MixDisp_4/MixPDisp_4, giving 13 names in
                        // the item's plan.
                        for (int j = 0; j < Items[i].BinCnt; ++j)
                        {
                            int jj = j + 1;
                            planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.MixDisp) + "_" + jj);
                            planings.Add("MixPDisp_" + jj);
                        }
                        planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.CumulativeProduction));
                        planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.CurrentFlow));
                        planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.ScrewPDisp));
                        planings.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.ScrewMotorFreq));
                        PLCos.SetPlan("Items[" + i + "]", planings, 0);
                    }
                    PLCos.SetPlan(FObjPropertyAttribute.GetPropertyName<WeightSystem>(w => w.Accessory), new string[] {           
                        FObjPropertyAttribute.GetPropertyName<WeighterAccessory>(w=>w.TotalFlow)                        
                    }, 0);
                }
            });

            // These two bindings keep the first item's AlarmIsOn and mWarning.Enable opposite; a
            // change to Enable is written to every item.
            BindingOperations.SetBinding(Items[0], FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.AlarmIsOn), () =>
            {
                mWarning.Enable = !Items[0].AlarmIsOn;
            });

            BindingOperations.SetBinding(mWarning, FObjPropertyAttribute.GetPropertyName<WarningSystem>(w => w.Enable), () =>
            {
                for (int i = 0; i < ItemsCnt; ++i)
                {
                    Items[i].AlarmIsOn = !mWarning.Enable;
                }
            });
            // A warning reset clears IsAlarmReseted on each item.
            mWarning.ResetEvent = () =>
            {
                for (int i = 0; i < ItemsCnt; ++i)
                {
                    Items[i].IsAlarmReseted = false;
                }
            };

            FlowList = new BufferStorage<LanrotecData_Flow>("flowlist.csv", 5, FlowListSize);
            // Keeps FlowList.Capacity following FlowListSize after construction.
            BindingOperations.SetBinding(this, FObjPropertyAttribute.GetPropertyName<WeightSystem>(m => m.FlowListSize),
                FlowList, FObjPropertyAttribute.GetPropertyName<BufferStorage<LanrotecData_Flow>>(m => m.Capacity));

            foreach (WeighterC w in Items)
            {
                // Seeded with the current value so the first change is compared with the starting
                // total, and the dictionary lookup later always finds the key.
                LastCumulativeProductions.Add(w, w.CumulativeProduction);

                w.PropertyChanged += Weighter_PropertyChanged;
                // Buffer files are named after the item's Number, so each item keeps its own
                // bucket-dump and roll records.
                MixBuffer.Add(w, new BufferStorage<LanrotecData_Mix>(w.Number + "_mixbuffer.csv", 5, 2000));
                RollMixBuffer.Add(w, new BufferStorage<LanrotecData_Mix>(w.Number + "_rollmixbuffer.csv", 1, 400));
            }

            // Called after AddConfigFile has filled the PLC list, the object names and the
            // register map.
            plcos.Init();

            PropertyChanged += (sender, e) =>
            {
                if (GetSavePropertyNames().Contains(e.PropertyName))
                    Save();
            };
        }

        /// <summary>
        /// Receives every property change of every item; only BucketValveIsOpen and
        /// CumulativeProduction are acted on.
        /// </summary>
        void Weighter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var w = sender as WeighterC;
            if (e.PropertyName == FObjPropertyAttribute.GetPropertyName<WeighterC>(ww => ww.BucketValveIsOpen))
            {
                // 以下是存储倒仓完成时的记录                    
                if (w.BucketValveIsOpen)
                {
                    // A record is written only when the valve opens. It captures Total from
                    // MixDisp and each ingredient's MixDisp and MixPDisp at that moment.
                    LanrotecData_Mix fdm = new LanrotecData_Mix();
                    fdm.Time = DateTime.Now;
                    fdm.Total = w.MixDisp;
                    for (int lp = 0; lp < w.Ingredients.Count; ++lp)
                    {
                        LanrotecData_MixItem fdmi = new LanrotecData_MixItem
                        {
                            Disp = w.Ingredients[lp].MixDisp,
                            PDisp = w.Ingredients[lp].MixPDisp,
                        };
                        fdm.Items.Add(fdmi);
                    }

                    MixBuffer[w].Add(fdm);
                }
            }
            else if (e.PropertyName == FObjPropertyAttribute.GetPropertyName<WeighterC>(ww => ww.CumulativeProduction))
            {
                // 以下是存储卷芯记录
                if (w.CumulativeProduction < LastCumulativeProductions[w])
                {
                    // A drop in CumulativeProduction counts as a roll change: going from 120 to 0
                    // stores a record with Total 120 (the value before the drop) together with the
                    // current ingredient mix.
                    LanrotecData_Mix fdm = new LanrotecData_Mix();
                    fdm.Time = DateTime.Now;
                    fdm.Total = LastCumulativeProductions[w];
                    for (int lp = 0; lp < w.Ingredients.Count; ++lp)
                    {
                        LanrotecData_MixItem fdmi = new LanrotecData_MixItem
                        {
                            Disp = w.Ingredients[lp].MixDisp,
                            PDisp = w.Ingredients[lp].MixPDisp,
                        };
                        fdm.Items.Add(fdmi);
                    }

                    RollMixBuffer[w].Add(fdm);
                }

                // Updated on every change, up or down, so the next drop is measured from the
                // latest value.
                LastCumulativeProductions[w] = w.CumulativeProduction;
            }
        }

        private void Test()
        {
            Items[0].CurrentFlow = 150;
            Items[0].BinWeight = 15;
            Items[0].MixBucketWeight = 4;
            Items[0].MixPSet_1 = 90;
            Items[0].MixPSet_2 = 5;
            Items[0].MixPSet_3 = 5;
            Items[0].MixPSet_4 = 0;
            Items[1].CurrentFlow = 100;
            Items[1].BinWeight = 10;
            Items[1].MixBucketWeight = 4;
            Items[1].MixPSet_1 = 20;
            Items[1].MixPSet_2 = 70;
            Items[1].MixPSet_3 = 5;
            Items[1].MixPSet_4 = 5;
            Items[2].CurrentFlow = 50;
            Items[2].BinWeight = 5;
            Items[2].MixBucketWeight = 4;
            Items[2].MixPSet_1 = 0;
            Items[2].MixPSet_2 = 70;
            Items[2].MixPSet_3 = 30;
            Items[2].MixPSet_4 = 0;

            Items[2].IsErrorOfAdd_1 = true;

            Items[0].IsErrorOfBlender = true;

            Accessory.TotalFlow = Items.Sum(w => w.CurrentFlow);

            foreach (WeighterC item in Items)
            {
                item.FlowSetting = item.CurrentFlow;
                item.ScrewPDisp = item.CurrentFlow * 100 / Accessory.TotalFlow;
                item.ScrewPSet = item.ScrewPDisp;
                item.ScrewMotorFreq = 100f * item.CurrentFlow / 300;
                item.CumulativeProduction = item.CurrentFlow * 20;
                item.MixPDisp_1 = item.MixPSet_1;
                item.MixPDisp_2 = item.MixPSet_2;
                item.MixPDisp_3 = item.MixPSet_3;
                item.MixPDisp_4 = item.MixPSet_4;
                item.MixCum_1 = (float)(item.CumulativeProduction * item.MixPSet_1 / 100.0);
                item.MixCum_2 = (float)(item.CumulativeProduction * item.MixPSet_2 / 100.0);
                item.MixCum_3 = (float)(item.CumulativeProduction * item.MixPSet_3 / 100.0);
                item.MixCum_4 = (float)(item.CumulativeProduction * item.MixPSet_4 / 100.0);
                item.MixCumPercent_1 = item.MixPSet_1;
                item.MixCumPercent_2 = item.MixPSet_2;
                item.MixCumPercent_3 = item.MixPSet_3;
                item.MixCumPercent_4 = item.MixPSet_4;
            }
            Accessory.TotalProduction = (UInt16)Items.Sum(w => w.CumulativeProduction);
            Accessory.TotalFlowSetting = Accessory.TotalFlow;


            Random rand = new Random();
            LanrotecData_Flow flowitem = null;
            for (int i = 0; i < flowListSize; ++i)
            {
                LanrotecData_Flow fi = new LanrotecData_Flow();
                fi.Time = DateTime.Now - TimeSpan.FromMinutes((flowListSize - i) * flowInterval);
                fi.Items = new LanrotecData_FlowItem[ItemsCnt];
                for (int j = 0; j < Items.Count; ++j)
                {
                    fi.Items[j] = new LanrotecData_FlowItem();
                    fi.Items[j].Flow = (float)(Items[j].CurrentFlow + rand.NextDouble() * 5.0 - 2.5);
                    fi.Items[j].ScrewPDisp = Items[j].ScrewPDisp;
                    fi.Items[j].ScrewMotorFreq = Items[j].ScrewMotorFreq;
                }
                fi.Total = fi.Items.Sum(it => it.Flow);
                flowitem = fi;
                FlowList.Add(fi);
            }
        }

        /// <summary>
        /// The first call only starts the stopwatch; later calls record at most one sample per
        /// FlowInterval seconds. With FlowInterval 10 and a one-second poll, about every tenth call
        /// passes the time check.
        /// </summary>
        private void OnPoll()
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
            }
            else
            {
                if (FlowInterval < 1) FlowInterval = 1;
                if (stopwatch.Elapsed < TimeSpan.FromSeconds(FlowInterval))
                    return;

                // Restarted before the connection and flow checks, so a skipped sample still waits
                // a full interval before the next try.
                stopwatch.Restart();

                if (!PLCos.IsConnectedWithPLC) return;

                // A total flow under 5 is treated as idle and not recorded.
                if (Accessory.TotalFlow < 5) return;

                LanrotecData_Flow fi = new LanrotecData_Flow();
                fi.Time = DateTime.Now;
                fi.Total = Accessory.TotalFlow;
                // One entry per item in Items order; Total is taken from the accessory, not summed
                // from the entries.
                fi.Items = new LanrotecData_FlowItem[Items.Count];
                for (int j = 0; j < Items.Count; ++j)
                {
                    fi.Items[j] = new LanrotecData_FlowItem();
                    fi.Items[j].Flow = Items[j].CurrentFlow;
                    fi.Items[j].ScrewPDisp = Items[j].ScrewPDisp;
                    fi.Items[j].ScrewMotorFreq = Items[j].ScrewMotorFreq;
                }
                FlowList.Add(fi);
            }
        }

        private void InitError()
        {
            // One map from boolean property name to error number is shared by all items; the
            // per-item callback below keeps their codes and texts apart.
            Dictionary<string, ERRNO> e = new Dictionary<string, ERRNO>();
            // 料仓断料
            e = new Dictionary<string, ERRNO>();
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_1), ERRNOs.WEIGHT_ERRNO_LACK1);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_2), ERRNOs.WEIGHT_ERRNO_LACK2);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_3), ERRNOs.WEIGHT_ERRNO_LACK3);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_4), ERRNOs.WEIGHT_ERRNO_LACK4);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_5), ERRNOs.WEIGHT_ERRNO_LACK5);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfLack_6), ERRNOs.WEIGHT_ERRNO_LACK6);
            // 加料超差
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_1), ERRNOs.WEIGHT_ERRNO_ADD1);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_2), ERRNOs.WEIGHT_ERRNO_ADD2);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_3), ERRNOs.WEIGHT_ERRNO_ADD3);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_4), ERRNOs.WEIGHT_ERRNO_ADD4);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_5), ERRNOs.WEIGHT_ERRNO_ADD5);
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfAdd_6), ERRNOs.WEIGHT_ERRNO_ADD6);
            // 螺旋断料
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfScrewLack), ERRNOs.WEIGHT_ERRNO_SCREWLACK);
            // 螺旋超差
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfScrewFlow), ERRNOs.WEIGHT_ERRNO_SCREWFLOW);
            // 搅拌溢出
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfBlender), ERRNOs.WEIGHT_ERRNO_BLENDER);
            // 螺旋跳停
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfScram), ERRNOs.WEIGHT_ERRNO_SCRAM);
            // 搅拌卡死警报
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfBlender2), ERRNOs.WEIGHT_ERRNO_BLENDER2);
            // 混料电机
            e.Add(FObjPropertyAttribute.GetPropertyName<WeighterC>(w => w.IsErrorOfMixerMotor), ERRNOs.WEIGHT_ERRNO_MIXERMOTOR);

            for (int i = 0; i < Items.Count(); ++i)
            {
                obj_error.Add(Items[i],
                    new ErrorAction
                    {
                        error_property = e,
                        state = i,
                        action = (ref byte code, ref string description, object state) =>
                        {
                            // Prefixes the item's Number and "层 " to the text and shifts the code
                            // by 25 per index: code 3 on the item at index 2 becomes 53.
                            int index = (int)state;
                            description = Items[index].Number + "层 " + description;
                            code += (byte)(index * 25);
                        },
                    }
                );
            }

            // Every item in obj_error routes its property changes to Obj_PropertyChanged_ForError.
            foreach (var kv in obj_error)
            {
                kv.Key.PropertyChanged += Obj_PropertyChanged_ForError;
            }

            // On each connect, every object in obj_error gets a read plan for its error
            // properties. The plan name is found in ObjNames, where AddConfigFile registered each
            // item as "Items[i]".
            Misc.BindingOperations.SetBinding(PLCos, FObjPropertyAttribute.GetPropertyName<Proxy>(w => w.IsConnectedWithPLC), () =>
                {
                    if (PLCos.IsConnectedWithPLC)
                    {
                        // 下发报警属性的读取计划
                        foreach (var kv in obj_error)
                        {
                            string objname = PLCos.ObjNames.First(_kv => _kv.Value == kv.Key).Key;
                            PLCos.SetPlan(objname, kv.Value.error_property.Keys.ToArray(), 0);
                        }
                    }
                });


            // The disconnect alarm binding is set up through a PollModule entry with a 3-second
            // span rather than directly. Once bound, each connection change adds the alarm as
            // HAPPENING when disconnected and OFF when connected.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.WAIT, () =>
            {
                Misc.BindingOperations.SetBinding(plcos, FObjPropertyAttribute.GetPropertyName<Proxy>(w => w.IsConnectedWithPLC), () =>
                {
                    ERR_STATE state = PLCos.IsConnectedWithPLC ? ERR_STATE.OFF : ERR_STATE.HAPPENING;
                    ERRNO errno = ERRNOs.ERRNO_PLC_DISCONNECTED;
                    mWarning.Add(errno.Code, errno.Descrption, state);
                });
            }, TimeSpan.FromSeconds(3), true, false, this, MARKNO_DELAY_ISCONNECTED, true);
        }

        /// <summary>
        /// Turns a change of a mapped error property into a WarningSystem entry; other property
        /// names are ignored.
        /// </summary>
        private void Obj_PropertyChanged_ForError(object sender, PropertyChangedEventArgs e)
        {
            var eh = obj_error[sender as INotifyPropertyChanged];
            if (eh.error_property.ContainsKey(e.PropertyName))
            {
                // Error properties are read as bool. OffIsError reverses their meaning, so false
                // raises the alarm.
                bool isErr = (bool)Misc.PropertiesManager.GetValue(sender, e.PropertyName);
                ERRNO errno = eh.error_property[e.PropertyName];
                ERR_STATE state;
                if (errno.OffIsError)
                    state = isErr ? ERR_STATE.OFF : ERR_STATE.HAPPENING;
                else
                    state = isErr ? ERR_STATE.HAPPENING : ERR_STATE.OFF;
                byte code = errno.Code;
                string msg = errno.Descrption;
                // The callback may change both code and text through ref before they are sent.
                eh.action?.Invoke(ref code, ref msg, eh.state);
                mWarning.Add(code, msg, state);
            }
        }

        // 从PLC配置文件里添加变量
        private void AddConfigFile(string configfile)
        {
            // One Modbus TCP client is created per device in file order, so a variable's
            // DeviceIndex is its position in plcos.PLCs.
            PLCGroup plcgroup = new PLCGroup();
            plcgroup.Load(configfile);
            foreach (PLCGroup.PLCDevice dev in plcgroup.Devices)
            {
                ModbusMapper_Client m = new ModbusMapper_Client(new ClientTCP(dev.EP));
                plcos.PLCs.Add(m);
            }

            List<int> binCnts = new List<int>();
            // Only single-digit indices and bin numbers are recognised: Items[0] to Items[9] and
            // MixPSet_1 to MixPSet_9. An owner such as Items[12] does not match.
            Regex reg_1 = new Regex(@"Items\[([0-9])\]");
            Regex reg_2 = new Regex(@"MixPSet_([1-9])");
            foreach (PLCGroup.PLCVariable var in plcgroup.Variables)
            {
                Match costruct_Matches = reg_1.Match(var.OwnerName);
                if (costruct_Matches.Success)
                {
                    int index = int.Parse(costruct_Matches.Groups[1].Value);
                    // The list grows with zeros up to the highest index seen, and each slot keeps
                    // the highest MixPSet number for that item. Variables Items[0].MixPSet_3 and
                    // Items[2].MixPSet_4 give [3, 0, 4].
                    if (binCnts.Count <= index)
                    {
                        while (binCnts.Count <= index) binCnts.Add(0);
                    }

                    Match matches = reg_2.Match(var.PropertyName);
                    if (matches.Success)
                    {
                        int cnt = int.Parse(matches.Groups[1].Value);                        
                        if (binCnts[index] < cnt)
                            binCnts[index] = cnt;
                    }
                }
            }
            BinCnts = binCnts.ToArray();
            // The item count is the array length, so gaps in the indices still create items, with
            // zero bins.
            ItemsCnt = BinCnts.Count();

            for (int i = 0; i < BinCnts.Count(); ++i)
            {
                // Items are named by letter from their index: 0 gives A, 1 gives B.
                WeighterC wc = new WeighterC(((char)('A' + i)).ToString(), BinCnts[i]);
                Items.Add(wc);
            }
            // Names registered here are the OwnerName values used by the second pass and the read
            // plans.
            plcos.ObjNames.Add("Accessory", Accessory);
            for (int i = 0; i < ItemsCnt; ++i)
            {
                plcos.ObjNames.Add("Items[" + i + "]", Items[i]);
            }            
            
            // Second pass, run after all owners exist. Variables whose DeviceIndex lies outside
            // the PLC list are skipped, and only non-null mappings are added to the shared DRMap.
            foreach (PLCGroup.PLCVariable var in plcgroup.Variables)
            {
                if ((var.DeviceIndex < 0) || (var.DeviceIndex >= plcos.PLCs.Count))
                {
                    continue;
                }

                List<ModbusMapper.DataToRegs> dr = plcos.DRMap;
                ModbusMapper_Client m = plcos.PLCs[var.DeviceIndex];

                ModbusMapper.DataToRegs d = m.MapDataToRegs(
                    ModbusMapper.TranslateToPLCAddressArea(var.Mode),
                    var.Addr,
                    ModbusMapper.TranslateToREG_TYPE(var.Type),
                    var.Scale,
                    plcos.ObjNames[var.OwnerName],
                    var.PropertyName);
                if (d != null)
                    dr.Add(d);
            }
        }

        #region ISaveToXml 成员

        /// <summary>
        /// 保存参数
        /// </summary>        
        public void Save()
        {
            // Relative path, so it resolves in the working directory set for this gage.
            SaveToXmlHepler.Save("weightsystem.xml", this);
        }

        /// <summary>
        /// 读取参数
        /// </summary>
        public void Load()
        {
            SaveToXmlHepler.Load("weightsystem.xml", this);
        }

        public string[] GetSavePropertyNames()
        {
            return new string[] {
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.FlowListSize),
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.FlowInterval),
            };
        }

        #endregion

        #region IPropertyOpt 成员

        /// <summary>
        /// ItemsCnt and BinCnts are listed with the two settings, so the layout read from WS.xml is
        /// synchronised as well.
        /// </summary>
        public string[] GetSyncPropNames()
        {
            return new string[] {
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.FlowInterval),
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.FlowListSize),
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.ItemsCnt),
                FObjPropertyAttribute.GetPropertyName<WeightSystem>(w=>w.BinCnts),
            };
        }

        public string[] GetNoSyncPropNames()
        {
            return null;
        }
        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate before the null check, so a handler removed between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var eh = this.PropertyChanged;
            if (eh != null)
                eh(this, eventArgs);
        }

        #endregion

    }

}
