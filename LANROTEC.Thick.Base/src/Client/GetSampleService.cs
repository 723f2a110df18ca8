/*
 * Mirrors a remote sampling-correction object. Configuration and the live per-sample and
 * per-feature state are held in bindable properties, filled from replies and pushes, and sent back
 * as one block. ConnectNotify requests the parameters, then the state, and subscribes to pushes.
 * PushGetValue routes GET_PARAMS into the configuration fields and GET_STATE into the measured
 * fields of the same Samples and Features objects. Apply reads the current property values,
 * including every cell of Samples and Features, and sends them in a single SET_PARAMS packet, so a
 * caller edits properties first and then calls Apply.
 */
using System;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using MISC = Misc;
using System.ComponentModel;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
	public class GetSampleService : FObj, IGetSampleService, INotifyPropertyChanged
	{
		#region 成员
		IFConn mConn;
		UInt32 mServerID;

		/// <summary>
		/// 是否允许进行采样校正,修改后立即生效
		/// </summary>
		bool enable;
		public Boolean Enable { get { return enable; } set { if (enable != value) { enable = value; NotifyPropertyChanged("Enable"); } } }
		/// <summary>
		/// 每一行采样时间,修改后的下一次校正时生效
		/// </summary>
		int interval;
		public Int32 Interval { get { return interval; } set { if (interval != value) { interval = value; NotifyPropertyChanged("Interval"); } } }
		/// <summary>
		/// 移动时速度，修改后下一次移动时生效
		/// </summary>
		UInt32 velocity;
		public UInt32 Velocity { get { return velocity; } set { if (velocity != value) { velocity = value; NotifyPropertyChanged("Velocity"); } } }
		/// <summary>
		/// 左右扫描范围，修改后的下一次扫描时生效
		/// </summary>
		int range;
		public Int32 Range { get { return range; } set { if (range != value) { range = value; NotifyPropertyChanged("Range"); } } }
		/// <summary>
		/// 左右扫描采样窗口，修改后的下一次扫描时生效
		/// </summary>
		int window;
		public Int32 Window { get { return window; } set { if (window != value) { window = value; NotifyPropertyChanged("Window"); } } }
		/// <summary>
		/// 采样状态持久数据
		/// </summary>
		ISampleCell[] samples = new ISampleCell[3];
		public ISampleCell[] Samples { get { return samples; } }
		/// <summary>
		/// 找边沿时每次的搜索范围，修改后的下一次找边沿时生效
		/// </summary>
		int search;
		public Int32 Search { get { return search; } set { if (search != value) { search = value; NotifyPropertyChanged("Search"); } } }
		/// <summary>
		/// 采样特征状态
		/// </summary>
		ISampleFeature[] features = new ISampleFeature[2];
		public ISampleFeature[] Features { get { return features; } }

		//采样状态
		int posOfGrid = 10;
		/// <summary>
		/// 当前Grid的偏移位置
		/// </summary>
		public int PosOfGrid { get { return posOfGrid; } set { if (posOfGrid != value) { posOfGrid = value; NotifyPropertyChanged("PosOfGrid"); } } }
		#endregion

		#region 方法
		/// <summary>
		/// Sends the full parameter set, not just the changed fields. The array sizes follow the
		/// local Samples and Features, so the packet carries three cells and two features. Measured
		/// fields such as AD, SampleValue, MaxRelevancy, MaxOffset and ScanData are not sent.
		/// </summary>
		public void Apply()
		{
			OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params para = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params();
			para.enable = Enable;
			para.interval = Interval;
			para.velocity = Velocity;
			para.range = Range;
			para.window = Window;
			para.samples = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleCell[Samples.Count()];
			for (int k = 0; k < Samples.Count(); k++)
			{
				para.samples[k] = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleCell();
				para.samples[k].enable = Samples[k].Enable;
				para.samples[k].justForCheck = Samples[k].JustForCheck;
				para.samples[k].orgad = Samples[k].OrgAD;
				para.samples[k].position = Samples[k].Position;

			}
			para.search = Search;

			para.features = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleFeature[Features.Count()];
			for (int k = 0; k < Features.Count(); k++)
			{
				para.features[k] = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleFeature();
				para.features[k].enable = Features[k].Enable;
				para.features[k].startpos = Features[k].StartPos;
				para.features[k].endpos = Features[k].EndPos;
			}
			CurrObjSys.SetValueEx(mConn, mServerID, ID, GETSAMPLE_OBJ_INTERFACE.SET_PARAMS, para.ToBytes());
		}

		#endregion

		public GetSampleService()
		{
			mServerID = GETSAMPLE_OBJ_INTERFACE.ID;
			// Filling every slot here keeps Apply and PushGetValue from dereferencing a null cell.
			for (int k = 0; k < Samples.Count(); k++) Samples[k] = new SampleCell();
			for (int k = 0; k < Features.Count(); k++) Features[k] = new SampleFeature();
		}
		#region 属性改变通知事件
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String propertyname)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
			}
		}
		#endregion

		#region 内部调用
		public override void Dispose()
		{
			CurrObjSys.ObjRemove(this, mConn);
		}

		public override void ConnectNotify(IFConn from)
		{
			mConn = from;
			if (from.IsConnected)
			{
				// Parameters are requested before state. Each reply is then handled on its own by
				// PushGetValue according to its member id.
				CurrObjSys.GetValueEx(mConn, mServerID, ID, GETSAMPLE_OBJ_INTERFACE.GET_PARAMS);
				CurrObjSys.GetValueEx(mConn, mServerID, ID, GETSAMPLE_OBJ_INTERFACE.GET_STATE);
				CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.DEFAULT);
			}
		}
		public override void PushGetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
		{
			switch (memid)
			{
				case GETSAMPLE_OBJ_INTERFACE.GET_PARAMS://参数
					OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params para = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_Params();
					if (!para.TryParse(infodata)) return;
					Enable = para.enable;
					Interval = para.interval;
					Velocity = para.velocity;
					Range = para.range;
					Window = para.window;
					// Copies only as many cells as both sides have. If the reply carries two
					// cells, the third keeps its old values; if it carries four, the extra one is
					// ignored.
					for (int k = 0; k < Samples.Count() && k < para.samples.Count(); k++)
					{
						Samples[k].Enable = para.samples[k].enable;
						Samples[k].JustForCheck = para.samples[k].justForCheck;
						Samples[k].OrgAD = para.samples[k].orgad;
						Samples[k].Position = para.samples[k].position;
					}
					Search = para.search;
					for (int k = 0; k < Features.Count() && k < para.features.Count(); k++)
					{
						Features[k].Enable = para.features[k].enable;
						Features[k].StartPos = para.features[k].startpos;
						Features[k].EndPos = para.features[k].endpos;
					}
					break;
				// State updates touch only PosOfGrid and the measured fields. A state update
				// therefore does not overwrite configuration that was edited locally but not yet
				// applied.
				case GETSAMPLE_OBJ_INTERFACE.GET_STATE://state
					OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_State state = new OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE.Pack_State();
					if (!state.TryParse(infodata)) return;
					PosOfGrid = state.posOfGrid;
					for (int k = 0; k < Samples.Count() && k < state.samples.Count(); k++)
					{
						Samples[k].AD = state.samples[k].ad;
						Samples[k].SampleValue = state.samples[k].value;
					}
					for (int k = 0; k < Features.Count() && k < state.features.Count(); k++)
					{
						Features[k].MaxRelevancy = state.features[k].maxRelevancy;
						Features[k].MaxOffset = state.features[k].maxOffset;
						// The received array is assigned by reference. ScanData's setter has no
						// equality check, so each state update raises ScanData even when the
						// contents are the same.
						Features[k].ScanData = state.features[k].scanData;
					}
					break;
			}
		}
		public override void PushInfo(IFConn from, UInt32 srcid, UInt16 infoid, byte[] infodata)
		{
			PushGetValue(from, srcid, infoid, infodata);
		}
		#endregion

		#region 内部属性
		/// <summary>
		/// Holds one sample point. Enable, JustForCheck, OrgAD and Position come from GET_PARAMS
		/// and go back through Apply, while AD and SampleValue are only ever filled from GET_STATE.
		/// </summary>
		public class SampleCell : ISampleCell, INotifyPropertyChanged
		{
			bool enable;
			public Boolean Enable { get { return enable; } set { if (enable != value) { enable = value; NotifyPropertyChanged("Enable"); } } }
			bool justForCheck;
			public Boolean JustForCheck { get { return justForCheck; } set { if (justForCheck != value) { justForCheck = value; NotifyPropertyChanged("JustForCheck"); } } }
			int orgad;
			public Int32 OrgAD { get { return orgad; } set { if (orgad != value) { orgad = value; NotifyPropertyChanged("OrgAD"); } } }
			int position;
			public Int32 Position { get { return position; } set { if (position != value) { position = value; NotifyPropertyChanged("Position"); } } }
			int ad;
			public Int32 AD { get { return ad; } set { if (ad != value) { ad = value; NotifyPropertyChanged("AD"); } } }
			int sampleValue;
			public Int32 SampleValue { get { return sampleValue; } set { if (sampleValue != value) { sampleValue = value; NotifyPropertyChanged("SampleValue"); } } }

			protected void NotifyPropertyChanged(String propertyName)
			{
				if (null != PropertyChanged) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			public event PropertyChangedEventHandler PropertyChanged;
		}
		/// <summary>
		/// Holds one feature window. Enable, StartPos and EndPos are configuration that Apply sends
		/// back, while MaxRelevancy, MaxOffset and ScanData are filled only from GET_STATE.
		/// </summary>
		public class SampleFeature : ISampleFeature, INotifyPropertyChanged
		{
			bool enable=false;
			public Boolean Enable { get { return enable; } set { if (enable != value) { enable = value; NotifyPropertyChanged("Enable"); } } }
			int startpos;
			public Int32 StartPos { get { return startpos; } set { if (startpos != value) { startpos = value; NotifyPropertyChanged("StartPos"); } } }
			int endpos;
			public Int32 EndPos { get { return endpos; } set { if (endpos != value) { endpos = value; NotifyPropertyChanged("EndPos"); } } }

			/// <summary>
			/// Starts at -1 until the first state update supplies a value.
			/// </summary>
			double maxRelevancy=-1;
			public Double MaxRelevancy { get { return maxRelevancy; } set { if (maxRelevancy != value) { maxRelevancy = value; NotifyPropertyChanged("MaxRelevancy"); } } }
			int maxOffset;
			public Int32 MaxOffset { get { return maxOffset; } set { if (maxOffset != value) { maxOffset = value; NotifyPropertyChanged("MaxOffset"); } } }

			int[] scanData;
			public int[] ScanData { get { return scanData; } set { scanData = value; NotifyPropertyChanged("ScanData"); } }

			protected void NotifyPropertyChanged(String propertyName)
			{
				if (null != PropertyChanged) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			public event PropertyChangedEventHandler PropertyChanged;
		}
		#endregion
	}
}
