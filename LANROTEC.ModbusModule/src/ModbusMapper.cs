/*
 * Maps object properties onto Modbus holding registers, input registers, output coils and input
 * coils, and keeps a local copy of those areas. The owner first calls MapDataToRegs once per
 * property, then FinishMap, which builds an address-sorted buffer list and a chunked read plan for
 * each of the four areas. Polled device data goes through GetNextPlan and then SetModbusData,
 * which decodes each mapped value into its DataToRegs record and raises NameDataChanged. Going the
 * other way, SetNameData encodes a value into the holding-register or output-coil buffer and
 * raises ModbusDataChanged, and GetModbusData then assembles a contiguous block from those
 * buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;

namespace LANROTEC.ModbusModule
{
    /// <summary>
    /// 实现数据映射, 做为 设备基类 的成员，
    /// 由所有者函数执行：
    ///       mapper.MapDataToRegs(...)
    ///       mapper.FinishMap()
    /// 来建立数据映射图
    /// </summary>
    public class ModbusMapper : IModbusRegister
    {
        /// <summary>
        /// 读寄存器时，一次读入的最大寄存器数据
        /// </summary>
        const int MaxRegsOfOneRead = 50; 
        /// <summary>
        /// 读线圈时，一次读入的最大线圈数
        /// </summary>
        const int MaxCoilsOfOneRead = 800; 

        /// <summary>
        /// One buffer-and-plan set per Modbus area. The constructor creates all four, and FinishMap
        /// fills them from DRmap.
        /// </summary>
        public RegsData holdingRegs; // 保持寄存器
        public RegsData inputRegs; // 输入寄存器
        public CoilsData out_coils; // 输出线圈
        public CoilsData in_coils; // 输入线圈

        //-----------------------------------
        // event NameDataChangedEventHandler

        /// <summary>
        /// 名称-数据，变化事件
        /// </summary>
        public event NameDataChangedEventHandler NameDataChanged;

        /// <summary>
        /// 名称-数据，变化时被调用，执行事件回调。
        /// 子类派生的名称-数据，变化都应该通知这里
        /// 继续通知给上层。
        /// </summary>
        /// <param name="dataclass"></param>
        /// <param name="dataname"></param>
        protected void NotifyNameDataChanged(
            object dataclass,
            string dataname)
        {
            // The sender is always this mapper. The owner and property name travel in the event
            // args, so a subscriber can tell which mapped value changed. With no subscribers
            // nothing happens.
            if (NameDataChanged != null)
            {
                NameDataChanged(this,
                    new NameDataChangedEventArgs(
                        dataclass,
                        dataname
                    ));
            }
        }

        //-----------------------------------
        // event ModbusDataChangedEventHandler

        /// <summary>
        /// Modbus registers/colis 发生变化事件处理
        /// </summary>
        public event ModbusDataChangedEventHandler ModbusDataChanged;

        /// <summary>
        /// Modbus registers/colis 发生变化
        /// </summary>
        /// <param name="dataarea"></param>
        /// <param name="addr"></param>
        /// <param name="num"></param>
        protected void NotifyModbusDataChanged(
            Modbus_DataArea dataarea,
            int addr,
            int num
            )
        {
            if (ModbusDataChanged != null)
                ModbusDataChanged(
                    this,
                    new ModbusDataChangedEventArgs(
                        dataarea,
                        addr,
                        num
                    ));
        }

        /// <summary>
        /// DataToRegs 描述了 从属性名称 ，转换到寄存器地址的规则
        /// </summary>
        public class DataToRegs
        {
            public ModbusMapper mapper;
            public Modbus_DataArea dataArea;
            public int addr;
            public REG_TYPE type;
            public double scale;
            public object owner;
            public string propertyName;
            /// <summary>
            /// Last known value of the property: the boxed object given to SetNameData, or the
            /// float that SetModbusData decodes from the registers (a bool for coils). It stays
            /// null until one of those runs, and GetNameData returns it without conversion.
            /// </summary>
            public object value;

            /// <summary>
            /// One mapping row: the Modbus area and start address, the register encoding and scale,
            /// and the owner object and property name that identify it.
            /// </summary>
            public DataToRegs(
                ModbusMapper mapper,
                Modbus_DataArea dataArea,
                int addr,
                REG_TYPE type,
                double scale,
                object owner,
                string propertyname
                )
            {
                this.mapper = mapper;
                this.dataArea = dataArea;
                this.addr = addr;
                this.type = type;
                this.scale = scale;
                this.owner = owner;
                // string.Copy makes a new string instance. FindDataMap compares names with ==,
                // which is value equality for strings, so lookups still match the caller's string.
                this.propertyName = string.Copy(propertyname);
            }
            /// <summary>
            /// 将对象数据转换到 bool[] 数据，类型不能匹配会出现异常
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool[] ToBools(object value)
            {
                // Unboxing cast, so value must be a boxed bool. Any other type throws
                // InvalidCastException.
                bool v = (bool)value;
                return new bool[1] { v };
            }
            /// <summary>
            /// 将对象数据转换到 ushort[] 数据，类型不能匹配会出现异常
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public ushort[] ToRegs(object value)
            {
                // Encodes with this row's type and scale. The result must be RegSize(type)
                // registers long, because SetNameData throws on a length mismatch.
                return RegTypeConverter.ToRegs(value, type, scale);
            }

            public override string ToString()
            {
                // For example "Speed [n](100)", where n is the integer value of the dataArea enum.
                // Regs.ToString reuses this.
                return this.propertyName + " "
                     + "[" + ((int) this.dataArea).ToString() + "]"
                     + "(" + this.addr + ")";
            }
        }

        /// <summary>
        /// 数据映射表字典，由 owner_propertyName 索引
        /// </summary>
        public List<DataToRegs> DRmap = new List<DataToRegs>();

        /// <summary>
        /// Creates the four empty area buffers. They have no entries or plans until FinishMap runs.
        /// </summary>
        public ModbusMapper()
        {
            holdingRegs = new RegsData(Modbus_DataArea.Holding_Register);
            inputRegs = new RegsData(Modbus_DataArea.Input_Register);
            out_coils = new CoilsData(Modbus_DataArea.Out_Coils);
            in_coils = new CoilsData(Modbus_DataArea.Input_Coils);
        }

        /// <summary>
        /// 完成建立 映射图
        /// 内部调用
        /// </summary>
        public void FinishMap()
        {
            // Must run after every MapDataToRegs call. Each BuildArray clears and rebuilds its
            // list from DRmap, so rows added later are only buffered after FinishMap is called
            // again. A BOOL row in a register area makes RegSize throw here, through the Regs
            // constructor.
            holdingRegs.BuildArray(DRmap);
            holdingRegs.MakePlan(MaxRegsOfOneRead);
            inputRegs.BuildArray(DRmap);
            inputRegs.MakePlan(MaxRegsOfOneRead);
            out_coils.BuildArray(DRmap);
            out_coils.MakePlan(MaxCoilsOfOneRead);
            in_coils.BuildArray(DRmap);
            in_coils.MakePlan(MaxCoilsOfOneRead);
        }

        /// <summary>
        /// 查找对应的 DataToRegs 记录，没找到返回 null
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public DataToRegs FindDataMap(object owner,
            string propertyName)
        {
            // Linear search of DRmap. The owner is matched by reference (object ==) and the name
            // by string value, so two different owner instances with the same property name are
            // separate rows.
            return DRmap.Find(dr =>
                dr.propertyName == propertyName
                && dr.owner == owner);
        }
        /// <summary>
        /// 映射一行，将名称对象的数据成员 映射到 寄存器区域
        /// 若已经存在与 名称相对应的 DataToRegs 结构，则不重新建立映射，直接返回结果
        /// </summary>
        /// <param name="dataArea"></param>
        /// <param name="addr"></param>
        /// <param name="type"></param>
        /// <param name="scale"></param>
        /// <param name="objclass"></param>
        /// <param name="propertyname"></param>
        /// <returns>成功返回 映射好的 DataToRegs 指针 ，失败返回 null </returns>
        public DataToRegs MapDataToRegs(
            Modbus_DataArea dataArea,
            int addr,
            REG_TYPE type,
            double scale,
            object objclass,
            string propertyname)
        {
            // If owner and name are already mapped, the existing row is left untouched and null is
            // returned, so null means duplicate here. Rows at the same area and address are not
            // checked against each other; both are kept.
            DataToRegs dr = FindDataMap(objclass, propertyname);
            if (dr == null)
            {
                dr = new DataToRegs(this,
                        dataArea,
                        addr,
                        type,
                        scale,
                        objclass,
                        propertyname
                    );
                DRmap.Add(dr);
                // Keeps DRmap sorted by area, then by ascending address, after every add, so
                // BuildArray later receives each area's rows already in address order.
                DRmap.Sort(delegate(DataToRegs X, DataToRegs Y)
                {
                    int ret;
                    ret = X.dataArea.CompareTo(Y.dataArea);
                    if (ret != 0) return ret;
                    return X.addr.CompareTo(Y.addr); //升类
                });
                return dr;
            }
            else return null;
        }

        /// <summary>
        /// 设定 名称数据
        /// 对应与 保持寄存器 ，输出线圈
        /// 内部和子类调用
        /// </summary>
        /// <param name="dataclass"></param>
        /// <param name="dataname"></param>
        /// <param name="val"></param>
        public virtual bool SetNameData(object dataclass, string dataname, object val)
        {
            // Returns false when the owner and name have no mapping. Otherwise the row-based
            // overload decides the result.
            DataToRegs dr = FindDataMap(dataclass, dataname);
            if (dr == null) return false;
            return SetNameData(dr, val);
        }
        /// <summary>
        /// 设定 名称数据
        /// 对应与 保持寄存器 ，输出线圈
        /// 内部和子类调用
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="val"></param>
        public virtual bool SetNameData(DataToRegs dr, object val)
        {
            // dr.value is updated before the area check, for every area, including input areas and
            // an unknown area that returns false.
            dr.value = val;
            switch (dr.dataArea)
            {
                case Modbus_DataArea.Out_Coils:
                    // Relies on FinishMap having built a Coil for this row. val must be a boxed
                    // bool, or the cast throws InvalidCastException.
                    Coil coil = out_coils.coils.Find(_c => _c.dr == dr);
                    coil.value = (bool)val;
                    NotifyModbusDataChanged(
                        Modbus_DataArea.Out_Coils,
                        dr.addr,
                        1);
                    break;
                case Modbus_DataArea.Input_Coils:
                    // For input coils and input registers only the cached value changes. No buffer
                    // is written and no event is raised, because the device owns these areas.
                    return true;
                case Modbus_DataArea.Holding_Register:
                    // Example: a FLOAT row at address 200 encodes to 2 ushorts, which are copied
                    // into the Regs buffer covering 200..201. ModbusDataChanged then reports
                    // (Holding_Register, 200, 2).
                    ushort[] regs = dr.ToRegs(val);
                    Regs r = holdingRegs.regs.Find(_r => _r.dr == dr);
                    if (regs.Count() != r.value.Count())
                        throw new Exception("DataToRegs转换的类型长度 与 Regs 的长度不一致");
                    Array.Copy(
                                regs,
                                r.value,
                                regs.Count()
                                );
                    NotifyModbusDataChanged(
                        Modbus_DataArea.Holding_Register,
                        dr.addr,
                        regs.Count());
                    break;
                case Modbus_DataArea.Input_Register:
                    return true;
                // Reached only for an area outside the four handled ones, for example Unknown.
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 获取 名称-数据
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public virtual object GetNameData(object owner, string propertyName)
        {
            // Returns null both for an unmapped name and for a mapped one that has not yet been
            // read or set.
            DataToRegs dr = FindDataMap(owner, propertyName);
            if (dr == null) return null;
            return dr.value;
        }
        /// <summary>
        /// 【内部调用】从modbus数据源设定 数据：
        /// 将一段连续 寄存器/线圈 数据，设定到映射对应的数据，私有成员
        /// </summary>
        /// <param name="dataarea"></param>
        /// <param name="addr"></param>
        /// <param name="value"></param>
        public virtual bool SetModbusData(Modbus_DataArea dataarea, int addr, object value)
        {
            // value must be a ushort[] for the register areas or a bool[] for the coil areas, or
            // the cast throws. An unhandled area changes nothing and still returns true.
            switch (dataarea)
            {
                case Modbus_DataArea.Input_Register:
                case Modbus_DataArea.Holding_Register:
                    {
                        //根据地址，将modbus数据分别映射到对象数据成员中
                        ushort[] setdata = (ushort[])value;
                        // The incoming block covers addr..endaddr inclusive. For example, addr 100
                        // with 4 registers covers 100..103.
                        int endaddr = addr + setdata.Count() - 1;
                        RegsData rd;
                        if (dataarea == Modbus_DataArea.Holding_Register)
                            rd = holdingRegs;
                        else
                            rd = inputRegs;
                        // rd.regs is sorted by address. Blocks that start past endaddr end the
                        // loop, and blocks that end before addr are skipped.
                        for (int i = 0; i < rd.regs.Count(); i++)
                        {
                            if (endaddr < rd.regs[i].addr)
                                break; //已经越界,退出循环
                            if (addr > rd.regs[i].EndAddr)
                                continue;
                            //包含
                            int sa = Math.Max(addr, rd.regs[i].addr);
                            // sa..se is the overlap of the incoming block and this buffer. For
                            // incoming 100..103 and a FLOAT buffer at 102..103, the overlap is
                            // sa=102 and se=103, so len=2.
                            int se = Math.Min(endaddr, rd.regs[i].EndAddr);
                            int len = se - sa + 1;
                            for (int l = 0; l < len; l++)
                            {
                                // j indexes into the buffer and k into the incoming array. In the
                                // example above, j runs 0..1 and k runs 2..3.
                                int j = sa - rd.regs[i].addr + l;
                                int k = sa - addr + l;
                                if (rd.regs[i].value[j] != setdata[k])
                                {
                                    rd.regs[i].value[j] = setdata[k];
                                    rd.regs[i].changed = true;
                                }
                            }
                            // The value is decoded only when this read reaches the buffer's last
                            // register. If a buffer's registers arrive in two reads, the changed
                            // flag set by the first read survives until the read holding the last
                            // register completes it.
                            if (se == rd.regs[i].EndAddr)
                            {
                                //当前寄存器转换 是重组成完整数据
                                if (rd.regs[i].changed || rd.regs[i].dr.value == null)
                                {
                                    // Also decodes when dr.value is still null, so the first read
                                    // raises NameDataChanged even if the registers equal the
                                    // initial zeros.
                                    rd.regs[i].changed = false;
                                    DataToRegs dr = rd.regs[i].dr;
                                    dr.value = RegTypeConverter.ToObject(rd.regs[i].value,
                                                        dr.type,
                                                        dr.scale
                                                        );
                                    NotifyNameDataChanged(dr.owner,
                                                        dr.propertyName);
                                }
                            }
                        }
                    }
                    break;

                case Modbus_DataArea.Out_Coils:
                case Modbus_DataArea.Input_Coils:
                    {
                        //根据地址，将modbus数据分别映射到对象数据成员中
                        bool[] setdata = (bool[])value;
                        // For example, addr 10 with 8 coils covers 10..17.
                        int endaddr = addr + setdata.Count() - 1;
                        CoilsData cd;
                        if (dataarea == Modbus_DataArea.Out_Coils)
                            cd = out_coils;
                        else
                            cd = in_coils;
                        for (int i = 0; i < cd.coils.Count(); i++)
                        {
                            if (endaddr < cd.coils[i].addr)
                                break; //已经越界,退出循环
                            // Coils below the start address are skipped, so only coils inside
                            // addr..endaddr are updated.
                            if (addr > cd.coils[i].addr)
                                continue;
                            //包含
                            int sa = cd.coils[i].addr;
                            // Offset of this coil in the incoming array. For a read at 10, coil 13
                            // maps to setdata[3].
                            int setindex = sa - addr;
                            // The event fires when the bit changes, or on the first read when
                            // dr.value is still null.
                            if (cd.coils[i].value != setdata[setindex] || cd.coils[i].dr.value == null)
                            {
                                cd.coils[i].value = setdata[setindex];
                                cd.coils[i].changed = false;
                                DataToRegs dr = cd.coils[i].dr;
                                dr.value = cd.coils[i].value;
                                NotifyNameDataChanged(dr.owner,
                                                    dr.propertyName);
                            }
                        }
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// 【内部调用】将对象数据 转换成 modbus数据 ，内部调用
        /// </summary>
        /// <param name="dataarea"></param>
        /// <param name="addr"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public virtual object GetModbusData(Modbus_DataArea dataarea, int addr, int num)
        {
            switch (dataarea)
            {
                case Modbus_DataArea.Input_Register:
                case Modbus_DataArea.Holding_Register:
                    {
                        int endaddr = addr + num - 1;
                        // Addresses with no mapped buffer stay 0, or false in the coil branch, so
                        // the result is always num long. Example: addr 100, num 3, and one UINT16
                        // at 101 gives {0, value, 0}.
                        ushort[] rslt = new ushort[num];
                        RegsData rd;
                        if (dataarea == Modbus_DataArea.Holding_Register)
                            rd = holdingRegs;
                        else
                            rd = inputRegs;
                        for (int i = 0; i < rd.regs.Count(); i++)
                        {
                            if (endaddr < rd.regs[i].addr)
                                break; //已经越界,退出循环
                            if (addr > rd.regs[i].EndAddr)
                                continue;
                            //包含
                            int sa = Math.Max(addr, rd.regs[i].addr);
                            int se = Math.Min(endaddr, rd.regs[i].EndAddr);
                            int len = se - sa + 1;
                            for (int l = 0; l < len; l++)
                            {
                                // Same overlap arithmetic as SetModbusData, copying in the other
                                // direction, from the buffer into rslt.
                                int j = sa - rd.regs[i].addr + l;
                                int k = sa - addr + l;
                                rslt[k] = rd.regs[i].value[j];
                            }
                        }
                        return rslt;
                    }
                case Modbus_DataArea.Out_Coils:
                case Modbus_DataArea.Input_Coils:
                    {
                        int endaddr = addr + num - 1;
                        bool[] rslt = new bool[num];
                        CoilsData cd;
                        if (dataarea == Modbus_DataArea.Out_Coils)
                            cd = out_coils;
                        else
                            cd = in_coils;
                        for (int i = 0; i < cd.coils.Count(); i++)
                        {
                            if (endaddr < cd.coils[i].addr)
                                break; //已经越界,退出循环
                            if (addr > cd.coils[i].addr)
                                continue;
                            //包含
                            int sa = cd.coils[i].addr;
                            // Index of this coil in the result. A request at 10 places coil 13 at
                            // rslt[3].
                            int setindex = sa - addr;
                            rslt[setindex] = cd.coils[i].value;
                        }
                        return rslt;
                    }
                default:
                    // Only the four concrete areas are valid here. Anything else, such as Unknown,
                    // throws.
                    throw new Exception("GetModbusData, datamode="
                        + dataarea + " 不存在的类型");
            }
        }

        /// <summary>
        /// 获取 REG_TYPE 类型的数据，占多少个Regs
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int RegSize(REG_TYPE type)
        {
            // Number of 16-bit registers a type occupies. BOOL and Unknown throw
            // NotImplementedException, so a register-area mapping must use one of the five listed
            // types.
            switch (type)
            {
                case REG_TYPE.FLOAT: return 2;
                case REG_TYPE.UINT16: return 1;
                case REG_TYPE.INT32: return 2;
                case REG_TYPE.INT16: return 1;
                case REG_TYPE.UINT32: return 2;
                default:
                    throw new NotImplementedException("不支持类型 " + type);
            }
        }

        /// <summary>
        /// 将字符串转换到 REG_TYPE
        /// </summary>
        /// <param name="typename"></param>
        /// <returns></returns>
        public static REG_TYPE TranslateToREG_TYPE(string typename)
        {
            // Exact, case-sensitive match. Only Bool and Float also accept a lower-case spelling,
            // so "int32" gives Unknown.
            if (typename == "Int32") return REG_TYPE.INT32;
            if (typename == "UInt32") return REG_TYPE.UINT32;
            if (typename == "Bool" || typename == "bool") return REG_TYPE.BOOL;
            if (typename == "Int16") return REG_TYPE.INT16;
            if (typename == "UInt16") return REG_TYPE.UINT16;
            if (typename == "Float" || typename == "float") return REG_TYPE.FLOAT;
            return REG_TYPE.Unknown;
        }
        /// <summary>
        /// 将字符串转换到 Modbus_DataArea
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public static Modbus_DataArea TranslateToModbus_DataArea(string dm)
        {
            // Uses the Modbus reference-digit convention: 0 for coils, 1 for discrete inputs, 3
            // for input registers, 4 for holding registers. Any other string, including "2", gives
            // Unknown. A null dm throws NullReferenceException.
            if(dm.CompareTo("0") == 0) return Modbus_DataArea.Out_Coils;
            if(dm.CompareTo("1") == 0) return Modbus_DataArea.Input_Coils;
            if(dm.CompareTo("3") == 0) return Modbus_DataArea.Input_Register;
            if(dm.CompareTo("4") == 0) return Modbus_DataArea.Holding_Register;
            return Modbus_DataArea.Unknown;
        }

        /// <summary>
        /// Regs 描述了 连续寄存器到数据 的映射。
        /// </summary>
        public class Regs
        {
            /// <summary>
            /// Buffer for one mapped value. Its length, RegSize(dr.type), fixes EndAddr. For
            /// example, a FLOAT at addr 200 has EndAddr 201.
            /// </summary>
            public int addr; //起始地址
            //数组
            public ushort[] value; //数据
            public bool changed; //数据是否有改变，需要更新
            public int EndAddr => addr + value.Count() - 1; //结尾地址
            public DataToRegs dr; //映射的数据

            public Regs(DataToRegs dr)
            {
                this.dr = dr;
                this.addr = dr.addr;
                // The buffer starts as zeros. SetModbusData fills it from the device and
                // SetNameData fills it from the property.
                value = new ushort[RegSize(dr.type)];//根据类型创建数组
            }

            public override string ToString()
            {
                return dr.ToString();
            }
        }

        /// <summary>
        /// 一个 无颗粒计划，描述需要读取多少寄存器
        /// </summary>
        public class Plan
        {
            /// <summary>
            /// One read request: num consecutive addresses starting at addr in dataarea. isDoing
            /// and isFinish are reset by ClearPlanState and tested by IsAllFinish and IsAllWait.
            /// </summary>
            public Modbus_DataArea dataarea;
            public int addr;
            public int num;
            public bool isDoing;
            public bool isFinish;

            public Plan(Modbus_DataArea dataarea, int addr, int num)
            {
                this.dataarea = dataarea;
                this.addr = addr;
                this.num = num;
            }
        }

        /// <summary>
        /// 管理连续寄存器的数组
        /// </summary>
        public class RegsData
        {
            /// <summary>
            /// Sorted register buffers for one area, plus its read plan and a round-robin cursor
            /// into that plan. SetModbusData and GetModbusData keep using regs after MakePlan.
            /// </summary>
            private Modbus_DataArea modbus_area;
            public List<Regs> regs = new List<Regs>();
            private List<Plan> plan = new List<Plan>();
            private int currIndex = 0;
            private int maxOfOneRead; //一次最大只能读指定数目个寄存器

            public RegsData(Modbus_DataArea modbus_area)
            {
                currIndex = 0;
                this.modbus_area = modbus_area;
            }
            /// <summary>
            /// 生成 连续寄存器数据映射表
            /// </summary>
            /// <param name="DRmap"></param>
            public void BuildArray(List<DataToRegs> DRmap)
            {
                // Keeps only this area's rows and rebuilds regs from scratch on every call.
                var holMap = DRmap.FindAll(c => c.dataArea == modbus_area);
                regs.Clear();
                foreach (var dr in holMap)
                {
                    Regs rg = new Regs(dr);
                    regs.Add(rg);
                }
                //从小到大排序 
                regs.Sort(delegate(Regs r1, Regs r2)
                {
                    // Orders by ascending address. List.Sort is not stable, so rows that share an
                    // address may come out in any order.
                    if (r1.addr < r2.addr) return -1;
                    if (r1.addr > r2.addr) return 1;
                    return 0;
                });
            }

            /// <summary>
            /// 遍历 regs, 根据 maxRegsOfOneRead 为 regs 生成读计划
            /// 读计划生成后， regs 应该已经完全没用的，不再使用
            /// </summary>
            /// <param name="maxRegsOfOneRead"></param>
            public void MakePlan(int maxRegsOfOneRead)
            {
                // Greedy merge: a range grows while its span from the first block's start to the
                // current block's end stays within the limit. Gaps between blocks are read as
                // well. Example with limit 50 and blocks 0..1, 10 and 60..61: plans (0, 11) and
                // (60, 2).
                maxOfOneRead = maxRegsOfOneRead;

                if (regs == null)
                {
                    throw new Exception("还没有执行 BuildArray()");
                }
                plan.Clear();
                int startAddr = -1;
                int len = 0;
                for (int i = 0; i < regs.Count(); i++)
                {
                    if (startAddr == -1)
                    {
                        startAddr = regs[i].addr;
                        len = regs[i].value.Count();
                        //当单次长度都大于最大长度，要分割
                        if (len > maxRegsOfOneRead)
                        {
                            // Only applies when a single block is longer than the limit. The block
                            // is cut into limit-sized plans plus a remainder, and the next block
                            // starts a new range.
                            while (len > maxRegsOfOneRead)
                            {
                                plan.Add(
                                    new Plan(modbus_area, startAddr, maxRegsOfOneRead)
                                );
                                startAddr += maxRegsOfOneRead;
                                len -= maxRegsOfOneRead;
                            }
                            if (len > 0)
                                plan.Add(new Plan(modbus_area, startAddr, len));
                            startAddr = -1;
                        }
                    }
                    else
                    {
                        // Span if this block is added. In the example, block 60..61 gives 62-0=62,
                        // which exceeds 50, so the open range (0, 11) is emitted.
                        int newlen = regs[i].EndAddr - startAddr + 1;
                        if (newlen > maxRegsOfOneRead) //超过总长度
                        {
                            plan.Add(new Plan(modbus_area, startAddr, len));
                            startAddr = -1;
                            // Steps back so the same block starts a fresh range on the next pass.
                            // This cannot loop, because a fresh range always accepts its first
                            // block.
                            i--; //剥回当前块，下一轮会处理
                            continue;
                        }
                        len = newlen;
                    }
                    // Emits the still-open range after the last block. A range already emitted, or
                    // split above, leaves startAddr at -1 and is skipped.
                    if (i == regs.Count() - 1)
                    {
                        if (startAddr != -1)
                        {
                            plan.Add(new Plan(modbus_area, startAddr, len));
                            startAddr = -1;
                        }
                    }
                }
            }
            /// <summary>
            /// 获取下一个计划颗粒
            /// </summary>
            /// <returns></returns>
            public Plan GetNextPlan()
            {
                // With no plans this always returns null.
                int count = plan.Count();
                if (count <= 0) return null;
                // Round robin: after the last plan one null is returned and the cursor wraps. With
                // three plans the calls yield A, B, C, null, A, and so on, so null marks the end
                // of a cycle.
                if (count <= currIndex)
                {
                    currIndex = 0; //轮询 ，保证所有数据都有机会更新
                    return null;
                }
                Plan pi = plan[currIndex];
                ++currIndex;
                return pi;
            }
            /// <summary>
            /// 清除计划里的 状态，使颗粒都属于 Wait状态，可以执行
            /// </summary>
            public void ClearPlanState()
            {
                // Marks every plan as neither in progress nor finished. The cursor position is
                // left unchanged.
                foreach (var p in plan)
                {
                    p.isDoing = false;
                    p.isFinish = false;
                }
            }
            /// <summary>
            /// 计划是否全部完成
            /// </summary>
            /// <returns></returns>
            public bool IsAllFinish()
            {
                // All() returns true on an empty plan list, so an area with no mappings always
                // counts as finished.
                return plan.All(p => p.isFinish);
            }
            /// <summary>
            /// 计划中是否全部处理了
            /// </summary>
            /// <returns></returns>
            public bool IsAllWait()
            {
                // Also true when the plan list is empty.
                return plan.All(p => p.isDoing == false);
            }

        }

        /// <summary>
        /// 一个线圈
        /// </summary>
        public class Coil
        {
            /// <summary>
            /// Local copy of one mapped coil bit, starting false.
            /// </summary>
            public int addr; //地址
            public bool value; //数据
            public bool changed; //数据是否改变，需要写入
            public DataToRegs dr; //映射的数据

            public Coil(DataToRegs dr)
            {
                this.dr = dr;
                addr = dr.addr;
            }
        }

        /// <summary>
        /// 管理一批线圈
        /// </summary>
        public class CoilsData
        {
            /// <summary>
            /// Coil counterpart of RegsData: sorted single-bit entries, a read plan and a
            /// round-robin cursor.
            /// </summary>
            private Modbus_DataArea modbus_area;
            public List<Coil> coils = new List<Coil>();
            private List<Plan> plan = new List<Plan>();
            private int currIndex = 0;
            private int maxOfOneRead;//一次最大只能读指定数目个线圈

            public CoilsData(Modbus_DataArea modbus_area)
            {
                currIndex = 0;
                this.modbus_area = modbus_area;
            }
            /// <summary>
            /// 生成 连续寄存器数据映射表
            /// </summary>
            /// <param name="DRmap"></param>
            public void BuildArray(List<DataToRegs> DRmap)
            {
                // Keeps only this area's rows and rebuilds coils from scratch on every call.
                var colMap = DRmap.FindAll(c => c.dataArea == modbus_area);
                coils.Clear();
                foreach (var dr in colMap)
                {
                    Coil co = new Coil(dr);
                    coils.Add(co);
                }
                //从小到大排序 
                coils.Sort(delegate(Coil r1, Coil r2)
                {
                    // Orders coils by ascending address.
                    if (r1.addr < r2.addr) return -1;
                    if (r1.addr > r2.addr) return 1;
                    return 0;
                });
            }
            /// <summary>
            /// 遍历 coils, 根据 maxOfOneRead 为 coils 生成读计划
            /// </summary>
            /// <param name="maxOfOneRead"></param>
            public void MakePlan(int maxOfOneRead)
            {
                // Same greedy merge as RegsData.MakePlan, with each coil one address wide. Example
                // with limit 800 and coils at 0, 5 and 900: plans (0, 6) and (900, 1).
                this.maxOfOneRead = maxOfOneRead;

                if (coils == null)
                {
                    throw new Exception("还没有执行 BuildArray()");
                }
                plan.Clear();
                int startAddr = -1;
                int len = 0;
                for (int i = 0; i < coils.Count(); i++)
                {
                    if (startAddr == -1)
                    {
                        startAddr = coils[i].addr;
                        // A fresh range holds just this coil. Since a coil is one address wide, no
                        // splitting is needed.
                        len = 1;
                    }
                    else
                    {
                        // Span from the range start through this coil, including any unmapped
                        // addresses in between.
                        int newlen = coils[i].addr - startAddr + 1;
                        if (newlen > maxOfOneRead) //超过总长度
                        {
                            plan.Add(new Plan(modbus_area, startAddr, len));
                            startAddr = -1;
                            // Steps back so this coil opens a fresh range on the next pass.
                            i--; //剥回当前块，下一轮会处理
                            continue;
                        }
                        len = newlen;
                    }
                    if (i == coils.Count() - 1)
                    {
                        if (startAddr != -1)
                        {
                            plan.Add(new Plan(modbus_area, startAddr, len));
                            startAddr = -1;
                        }
                    }
                }
            }
            /// <summary>
            /// 获取下一个计划颗粒
            /// </summary>
            /// <returns></returns>
            public Plan GetNextPlan()
            {
                int count = plan.Count();
                if (count <= 0) return null;
                if (count <= currIndex)
                {
                    currIndex = 0; //轮询 ，保证所有数据都有机会更新
                    return null;
                }
                // Returns the current plan and then advances. The wrap and null behaviour match
                // RegsData.GetNextPlan.
                return plan.ElementAt(currIndex++);
            }
            /// <summary>
            /// 清除计划里的 状态，使颗粒都属于 Wait状态，可以执行
            /// </summary>
            public void ClearPlanState()
            {
                foreach (var p in plan)
                {
                    p.isDoing = false;
                    p.isFinish = false;
                }
                // Unlike RegsData.ClearPlanState, this also restarts the cursor, so the next
                // GetNextPlan returns the first plan.
                currIndex = 0; //重新颗粒循环搜索
            }
            /// <summary>
            /// 计划是否全部完成
            /// </summary>
            /// <returns></returns>
            public bool IsAllFinish()
            {
                // True when every plan is finished, and also when there are no plans.
                return plan.All(p => p.isFinish);
            }
            /// <summary>
            /// 计划中是否全部处理了
            /// </summary>
            /// <returns></returns>
            public bool IsAllWait()
            {
                return plan.All(p => p.isDoing == false);
            }

        }


    }
}
