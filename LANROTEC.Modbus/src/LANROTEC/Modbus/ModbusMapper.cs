/*
 * Keeps a two-way map between named properties of owner objects and coil or register addresses,
 * along with a cached copy of each value. MapDataToRegs records bindings in DRmap, and PlanAdd
 * groups them under caller keys. PlanMake marks the grouped bindings as needed, rebuilds the
 * per-area coil and register arrays, and cuts the needed addresses into read plans that
 * GetNextPlan hands out. Raw blocks passed to SetModbusData update those arrays, decode changed
 * values and raise NameDataChanged. SetNameData goes the other way: it encodes a value into the
 * arrays and raises ModbusDataChanged, and GetModbusData reads the arrays back by address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Modbus
{
	public class ModbusMapper : IModbusRegister, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Raised from SetModbusData once per binding whose decoded value was refreshed, carrying
		/// its owner and property name.
		/// </summary>
		public event NameDataChangedEventHandler NameDataChanged;

		protected void NotifyNameDataChanged(object dataclass, string dataname)
		{
			if (NameDataChanged != null) NameDataChanged(this, new NameDataChangedEventArgs(dataclass, dataname));
		}

		/// <summary>
		/// Raised from SetNameData with the area, the binding's start address and the number of
		/// coils or words written.
		/// </summary>
		public event Modbus.ModbusDataChangedEventHandler ModbusDataChanged;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void NotifyModbusDataChanged(PLCAddressArea dataarea, int addr, int num)
		{
			if (ModbusDataChanged != null) ModbusDataChanged(this, new ModbusDataChangedEventArgs(dataarea, addr, num));
		}

		/// <summary>
		/// Number of bindings marked for reading at the last PlanMake; drCnt holds the total number
		/// of bindings at that time.
		/// </summary>
		private int drNeedUpdateCnt = 0;

		private int drCnt = 0;

		// ReSharper disable once InconsistentNaming
		// ReSharper disable once RedundantNameQualifier
		protected void FirePropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			var eh = PropertyChanged;
			eh?.Invoke(this, eventArgs);
		}

		// ReSharper disable once UnusedAutoPropertyAccessor.Local
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public int DRNeedUpdateCnt
		{
			get { return drNeedUpdateCnt; }
			private set
			{
				if (drNeedUpdateCnt != value)
				{
					drNeedUpdateCnt = value;
					FirePropertyChanged(PropertyChangedEventArgsCache.DRNeedUpdateCnt);
				}
			}
		}

		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public int DRCnt
		{
			get { return drCnt; }
			private set
			{
				if (drCnt != value)
				{
					drCnt = value;
					FirePropertyChanged(PropertyChangedEventArgsCache.DRCnt);
				}
			}
		}

		public DataToRegs FindDataMap(object owner, string propertyName)
		{
			// Matches owner by reference (object ==) and the name by string equality; returns null
			// when no binding matches.
			return DRmap.Find((dr) => { return (dr.propertyName == propertyName && dr.owner == owner); });
		}

		/// <summary>
		/// Returns the new binding, or null when this owner/property pair is already mapped; an
		/// existing binding keeps its old area, address and type.
		/// </summary>
		public DataToRegs MapDataToRegs(PLCAddressArea dataArea,int addr,REG_TYPE type,double scale,object obj,string propertyname)
		{
			DataToRegs d = FindDataMap(obj,propertyname);
			if (d == null)
			{
				d = new DataToRegs(this, dataArea, addr, type, scale,obj ,propertyname);
				DRmap.Add(d);
				// Re-sorts after every add so DRmap stays ordered by area, then by address.
				DRmap.Sort((X, Y) => {
				// ReSharper disable once ConvertIfStatementToReturnStatement
				int r = X.dataArea.CompareTo(Y.dataArea);
				if (r != 0) return r;
				return X.addr.CompareTo(Y.addr);
				});
				return d;
			}
			return null;
		}

		public List<DataToRegs> DRmap = new List<DataToRegs>();

		public List<AreaManagerBase> mAreaManager = new List<AreaManagerBase>();

		public RegisterData registers;

		public CoilData coils;

		public ModbusMapper()
		{
			// A read plan spans at most 50 register addresses or 800 coil addresses.
			registers = new RegisterData(PLCAddressArea.Register,MaxRegsOfOneRead);
			coils = new CoilData(PLCAddressArea.Coil,MaxCoilsOfOneRead);

			mAreaManager.Add(registers);
			mAreaManager.Add(coils);
		}

		// 根据采集计划重新安排读取规划
		public void PlanMake()
		{
			// Clearing every flag first means a binding left out of all plans stops being read.
			// The arrays are rebuilt from DRmap here only, so bindings added later are invisible
			// to SetNameData, SetModbusData and GetModbusData until PlanMake runs again.
			foreach (var c in DRmap) c.isNeedUpdate = false;
			foreach (var kp in plans) foreach (var dr in kp.Value) dr.isNeedUpdate = true;
			DRNeedUpdateCnt = DRmap.Count(dr => dr.isNeedUpdate);
			DRCnt = DRmap.Count;
			registers.BuildArray(DRmap);
			coils.BuildArray(DRmap);
			registers.MakePlan();
			coils.MakePlan();
		}

		#region 几种方式设置数据到ModbusMapper
		// 数据设置，支持的存储数据类型
		//    整型、浮点
		//    bool值
		//    无符号数组

		public virtual bool SetNameData(object obj, string propertyName, object val)
		{
			DataToRegs c = FindDataMap(obj, propertyName);
			if (c == null) return false;
			return SetNameData(c, val);
		}

		/// <summary>
		/// The coil case casts val to bool. The register case needs the encoded word count to equal
		/// the array entry's length and throws otherwise. Either case needs dr to have been in
		/// DRmap at the last PlanMake so that Find locates its entry.
		/// </summary>
		public virtual bool SetNameData(DataToRegs dr, object val)
		{
			dr.value = val;
			switch (dr.dataArea)
			{
				case PLCAddressArea.Coil:
					Coil c = coils.regs.Find(_c => (_c.dr == dr));
					c.value = (bool)val;
					NotifyModbusDataChanged(PLCAddressArea.Coil, dr.addr, 1);
					return true;
				case PLCAddressArea.Register:
					ushort[] regs = dr.ToRegs(val);
					Register r = registers.regs.Find(_r => (_r.dr == dr));
					if (!(regs.Count() == r.value.Count())) throw new Exception("DataToRegs转换的类型长度 与 Regs 的长度不一致");
					Array.Copy(regs, r.value, regs.Count());

					NotifyModbusDataChanged(PLCAddressArea.Register, dr.addr, regs.Count());
					return true;
				default:
					break;
			}
			return false;
		}
		#endregion

		#region 几种方式获取数据
		/// <summary>
		/// Returns the cached decoded value, which is null for an unknown binding and null before
		/// the first SetModbusData or SetNameData on that binding.
		/// </summary>
		public virtual object GetNameData(object obj, string propertyName)
		{
			DataToRegs c = FindDataMap(obj, propertyName);
			if (c == null) return null;
			return c.value;
		}
		#endregion


		/// <summary>
		/// Walks the address-sorted arrays, copying only the part of the incoming block that
		/// overlaps each mapped entry.
		/// </summary>
		public virtual void SetModbusData(PLCAddressArea dataarea, int addr, object value)
		{
			switch (dataarea)
			{
				case PLCAddressArea.Register:
					var d = (ushort[])value;
					var ened = addr + d.Count() - 1;
					var dmgr = registers;
					for (int i = 0; i < dmgr.regs.Count(); i++)
					{
						// The break is valid only because BuildArray sorted regs by address, so no
						// later entry can overlap.
						if (ened < dmgr.regs[i].dr.addr)
							break;
						if (addr > dmgr.regs[i].EndAddr)
							continue;
						// Example: a block at addr 10 with 4 words (10..13) and a FLOAT entry at
						// 12 (12..13) gives m=12 and m2=13, so 2 words copy from block index 2..3
						// into entry index 0..1.
						var m = Math.Max(addr, dmgr.regs[i].dr.addr);
						var m2 = Math.Min(ened, dmgr.regs[i].EndAddr);
						int c = m2 - m + 1;
						for (int k = 0; k < c; k++)
						{
							int l = m - dmgr.regs[i].dr.addr + k;
							int l2 = m - addr + k;
							if (dmgr.regs[i].value[l] != d[l2])
							{
								dmgr.regs[i].value[l] = d[l2];
								dmgr.regs[i].changed = true;
							}
						}
						// Decoding happens only when the block reached the entry's last word. A
						// write covering just the first word leaves changed set until a later
						// block supplies the rest. A null cached value forces the first decode
						// even if no word changed.
						if (m2 == dmgr.regs[i].EndAddr)
						{
							if (dmgr.regs[i].changed || dmgr.regs[i].dr.value == null)
							{
								dmgr.regs[i].changed = false;
								var dr = dmgr.regs[i].dr;
								dr.value = RegTypeConverter.ToObject(dmgr.regs[i].value, dr.type, dr.scale);
								NotifyNameDataChanged(dr.owner, dr.propertyName);
							}
						}
					}
					break;
				case PLCAddressArea.Coil:
					var dd = (bool[])value;
					var endd = addr + dd.Count() - 1;
					var dmgrd = coils;
					for (int i = 0; i < dmgrd.regs.Count(); i++)
					{
						if (endd < dmgrd.regs[i].dr.addr)
							break;
						// A coil is touched only if its address lies inside [addr, endd], so idx
						// stays within the block.
						if (addr > dmgrd.regs[i].dr.addr)
							continue;

						int key = dmgrd.regs[i].dr.addr;
						int idx = key - addr;

						if (dmgrd.regs[i].value != dd[idx] || dmgrd.regs[i].dr.value == null)
						{
							dmgrd.regs[i].value = dd[idx];
							var dr = dmgrd.regs[i].dr;
							dr.value = dmgrd.regs[i].value;
							NotifyNameDataChanged(dr.owner, dr.propertyName);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Mapped addresses are filled from the arrays, while unmapped addresses in the range stay
		/// 0 or false. Areas other than Register and Coil throw.
		/// </summary>
		public virtual object GetModbusData(PLCAddressArea dataarea, int addr, int num)
		{
			switch (dataarea)
			{
				case PLCAddressArea.Register:
					var ened = addr + num - 1;
					var rt = new ushort[num];
					var dmgr = registers;
					for (int i = 0; i < dmgr.regs.Count(); i++)
					{
						if (ened < dmgr.regs[i].dr.addr)
							break;
						if (addr > dmgr.regs[i].EndAddr)
							continue;
						var m = Math.Max(addr, dmgr.regs[i].dr.addr);
						var m2 = Math.Min(ened, dmgr.regs[i].EndAddr);
						int c = m2 - m + 1;
						for (int k = 0; k < c; k++)
						{
							int l = m - dmgr.regs[i].dr.addr + k;
							int l2 = m - addr + k;
							rt[l2] = dmgr.regs[i].value[l];
						}
					}
					return rt;
				case PLCAddressArea.Coil:
					var endd = addr + num - 1;
					var rb = new bool[num];
					var dmgrd = coils;
					for (int i = 0; i < dmgrd.regs.Count(); i++)
					{
						if (endd < dmgrd.regs[i].dr.addr)
							break;
						if (addr > dmgrd.regs[i].dr.addr)
							continue;

						int key = dmgrd.regs[i].dr.addr;
						int idx = key - addr;
						rb[idx] = dmgrd.regs[i].value;
					}
					return rb;
			}
			throw new Exception("GetModbusData, datamode=" + dataarea + " 不存在的类型");
		}

		private const int MaxRegsOfOneRead = 50;
		private const int MaxCoilsOfOneRead = 800;

		#region SizeOfRegType 静态工具方法，也许编译期代码的扩展方法更好

		/// <summary>
		/// Words per value type. BOOL and Unknown reach the throw, so a BOOL binding in the
		/// Register area fails in Register.Init.
		/// </summary>
		public static int RegSize(REG_TYPE type)
		{
			switch (type)
			{
				case REG_TYPE.FLOAT:
					return 2;
				case REG_TYPE.UINT16:
					return 1;
				case REG_TYPE.INT32:
					return 2;
				case REG_TYPE.INT16:
					return 1;
				case REG_TYPE.UINT32:
					return 2;
				default:
					break;
			}
			throw new NotImplementedException("不支持类型 " + type);
		}
		#endregion

		#region TranslateToREG_TYPE 静态工具方法，也许编译期代码的扩展方法更好

		/// <summary>
		/// Matching is case-insensitive through ToLower; an unmatched name yields Unknown instead
		/// of throwing.
		/// </summary>
		public static REG_TYPE TranslateToREG_TYPE(string typename)
		{
			// ReSharper disable once InconsistentNaming
			var typename2 = typename.ToLower();
			// ReSharper disable StringLiteralTypo
			if (typename2 == "int32")return REG_TYPE.INT32;
			if (typename2 == "uint32") return REG_TYPE.UINT32;
			if (typename2 == "bool") return REG_TYPE.BOOL;
			if (typename2 == "int16") return REG_TYPE.INT16;
			if (typename2 == "uint16") return REG_TYPE.UINT16;
			// ReSharper restore StringLiteralTypo
			return typename2 == "float" ? REG_TYPE.FLOAT : REG_TYPE.Unknown;
		}
		#endregion

		/// <summary>
		/// Exact string match: "0" and "1" give Coil, "3" and "4" give Register, and any other
		/// string throws.
		/// </summary>
		public static PLCAddressArea TranslateToPLCAddressArea(string dm)
		{
			if (dm.CompareTo("0") == 0)
				return PLCAddressArea.Coil;
			if (dm.CompareTo("1") == 0)
				return PLCAddressArea.Coil;
			if (dm.CompareTo("3") == 0)
				return PLCAddressArea.Register;
			if (dm.CompareTo("4") == 0)
				return PLCAddressArea.Register;
			throw new Exception(string.Format("{0} 不是合法的 PLCAddressArea类型", dm));
		}

		#region 转换接口，用于“采集计划”的优化

		/// <summary>
		/// One binding between an owner's property and an address. value is the cached decoded
		/// value, and isNeedUpdate is set only by PlanMake.
		/// </summary>
		public class DataToRegs
		{
			public ModbusMapper mapper = null;
			public PLCAddressArea dataArea;
			public int addr;
			public REG_TYPE type;
			public double scale;
			public object owner = null;
			public string propertyName = null;
			public object value = null;

			public bool isNeedUpdate = false;

			public DataToRegs(ModbusMapper mapper, PLCAddressArea dataArea, int addr, REG_TYPE type, double scale, object owner, string propertyname)
			{
				this.mapper = mapper;
				this.dataArea = dataArea;
				this.addr = addr;
				this.type = type;
				this.scale = scale;
				this.owner = owner;
				this.propertyName = string.Copy(propertyname);
			}

			#region 转换

			#region ToBools
			/// <summary>
			/// Casts value to bool, so a non-bool argument throws.
			/// </summary>
			public bool[] ToBools(object value)
			{
				var b = (bool)value;
				return new bool[] { b };
			}
			#endregion

			#region ToRegs
			public ushort[] ToRegs(object value)
			{
				return RegTypeConverter.ToRegs(value, type, scale);
			}
			#endregion

			#endregion

			public override string ToString()
			{
				return propertyName + " [" + ((int)dataArea) + "](" + addr + ")";
			}
		};
		/// <summary>
		/// One contiguous read of num addresses starting at addr; ClearPlanState resets isDoing.
		/// </summary>
		public class Plan
		{
			public PLCAddressArea area;
			public int addr;
			public int num;
			public bool isDoing = false;

			public Plan(PLCAddressArea area, int addr, int num)
			{
				this.area = area;
				this.addr = addr;
				this.num = num;
			}
		}

		/// <summary>
		/// Each key owns a list of bindings. The same binding is stored once per key but may appear
		/// under several keys. Changes take effect at the next PlanMake.
		/// </summary>
		private Dictionary<object, List<DataToRegs>> plans = new Dictionary<object, List<DataToRegs>>();

		public void PlanAdd(object key, DataToRegs dr)
		{
			if (plans.ContainsKey(key))
			{
				if (!plans[key].Contains(dr)) plans[key].Add(dr);
			}
			else
			{
				plans.Add(key, new List<DataToRegs>());
				plans[key].Add(dr);
			}
		}
		public void PlanRemove(object key)
		{
			plans.Remove(key);
		}
		public void PlanClear()
		{
			plans.Clear();
		}

		public abstract class PLCRegObj
		{
			/// <summary>
			/// EndAddr is the inclusive last address: equal to dr.addr for a coil, or addr plus
			/// word count minus one for a register.
			/// </summary>
			public ModbusMapper.DataToRegs dr;
			// ReSharper disable once InconsistentNaming
			public int EndAddr;

			public virtual void Init(ModbusMapper.DataToRegs dr)
			{
				this.dr = dr;
				EndAddr = dr.addr;
			}

			public override string ToString()
			{
				return dr.ToString();
			}
		}
		public class Register : PLCRegObj
		{
			public ushort[] value;
			public bool changed = false;

			public override void Init(DataToRegs dr)
			{
				base.Init(dr);
				value = new ushort[RegSize(dr.type)];
				// Example: a FLOAT at address 100 takes 2 words, so EndAddr is 101.
				EndAddr = dr.addr + value.Count() - 1;
			}
		}

		public class Coil : PLCRegObj
		{
			public bool value;
		}

		public abstract class AreaManagerBase
		{
			/// <summary>
			/// Round-robin cursor. With two plans, calls return p0, p1, null, then p0 again; the
			/// null marks the end of each pass.
			/// </summary>
			public Plan GetNextPlan()
			{
				var cnt = plan.Count();
				if (cnt <= 0) return null;
				if (at >= cnt)
				{
					at = 0;
					return null;
				}
				var p = plan.ElementAt(at);
				at++;
				return p;
			}
			public void ClearPlanState()
			{
				foreach (var p in plan) p.isDoing = false;
				at = 0;
			}

			protected List<Plan> plan = new List<Plan>();
			protected int at = 0;
		}
		public abstract class AreaManager<T> : AreaManagerBase where T : PLCRegObj, new()
		{
			protected PLCAddressArea area;
			public List<T> regs = new List<T>();
			protected int currIndex = 0;
			protected int maxOfOneRead = 50;

			public AreaManager(PLCAddressArea area, int maxOfOneRead)
			{
				this.area = area;
				this.maxOfOneRead = maxOfOneRead;
			}

			/// <summary>
			/// Replaces all entries with fresh ones, so raw word copies and changed flags start
			/// over while each binding's cached value is kept.
			/// </summary>
			public virtual void BuildArray(List<DataToRegs> DRmap)
			{
				List<DataToRegs> drs = DRmap.FindAll(c => { return (c.dataArea == area); });

				regs.Clear();
				foreach (DataToRegs dr in drs)
				{
					T r = new T();
					r.Init(dr);
					regs.Add(r);
				}
				// Sorting by address is what lets SetModbusData and GetModbusData stop at the
				// first entry past the requested range.
				regs.Sort((r1, r2) => {
				if (r1.dr.addr < r2.dr.addr) return -1;
				if (r1.dr.addr > r2.dr.addr) return 1;
				return 0;
				});
			}

			public abstract void MakePlan();

		}
		public class CoilData : AreaManager<Coil>
		{
			public CoilData(PLCAddressArea area, int maxOfOneRead) : base(area, maxOfOneRead)
			{
			}

			/// <summary>
			/// Groups needed coils into spans of at most maxOfOneRead addresses, counting gaps.
			/// Example with a limit of 800 and coils at 0, 5 and 900: the span becomes (0,6); 900
			/// gives 901 &gt; 800, so plan (0,6) is emitted; 900 is then reprocessed and ends as
			/// plan (900,1).
			/// </summary>
			public override void MakePlan()
			{
				if (regs == null) throw new Exception("还没有执行 BuildArray()");
				plan.Clear();
				int begin = -1;
				int len = 0;
				for (int i = 0; i < regs.Count(); i++)
				{
					if (!regs[i].dr.isNeedUpdate) continue;

					if (begin == -1)
					{
						begin = regs[i].dr.addr;
						len = 1;
					}
					else
					{
						var iaddr = regs[i].dr.addr;
						var cas =iaddr- begin + 1;
						if (cas > maxOfOneRead)
						{
							var p = new Plan(area, begin, len);
							plan.Add(p);
							begin = -1;
							// Steps back so the coil that overflowed the span opens the next span.
							i--;
						}
						else
						{
							len = cas;
						}
					}
				}
				if (begin != -1)
				{
					var p = new Plan(area,begin, len);
					plan.Add(p);
					begin = -1;
				}
			}

		}
		public class RegisterData : AreaManager<ModbusMapper.Register>
		{
			public RegisterData(PLCAddressArea area, int maxOfOneRead) : base(area, maxOfOneRead)
			{
			}

			/// <summary>
			/// Like the coil version, but each span runs to the last word of its last entry.
			/// Example with a limit of 50: FLOAT at 0, UINT16 at 30 and INT32 at 49. The span grows
			/// to 31, then 49+2-0=51 &gt; 50, so plan (0,31) is emitted and the span restarts at 49
			/// with length 2.
			/// </summary>
			public override void MakePlan()
			{
				if (regs == null) throw new Exception("还没有执行 BuildArray()");
				plan.Clear();
				int begin = -1;
				int len = 0;
				for (int i = 0; i < regs.Count(); i++)
				{
					if (!regs[i].dr.isNeedUpdate) continue;

					if (begin == -1)
					{
						begin = regs[i].dr.addr;
						len = regs[i].value.Count();
						// An entry wider than the limit on its own is cut into limit-sized plans
						// plus a remainder, and no span stays open after it.
						if (len > maxOfOneRead)
						{
							while (len > maxOfOneRead)
							{
								var p = new Plan(area, begin, maxOfOneRead);
								plan.Add(p);
								begin += maxOfOneRead;
								len -= maxOfOneRead;
							}
							if (len > 0)
							{
								var p = new Plan(area, begin, len);
								plan.Add(p);
							}

							begin = -1;
						}
					}
					else
					{
						var cas = regs[i].dr.addr + regs[i].value.Count() - 1 - begin+1;
						if (cas > maxOfOneRead)
						{
							// ReSharper disable once InconsistentNaming
							var p = new Plan(area, begin, len);
							plan.Add(p);
							begin = -1;
							// Reprocesses the overflowing entry as the start of a new span.
							i--;
						}
						else
						{
							len = cas;
						}
					}
				}
				if (begin != -1)
				{
					var p = new Plan(area, begin, len);
					plan.Add(p);
					begin = -1;
				}

			}
		};
		#endregion
	}

}
