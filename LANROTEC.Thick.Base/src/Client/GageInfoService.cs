/*
 * Mirrors a remote gauge-info object on the client. ConnectNotify stores the connection, requests
 * the object's state and data, and subscribes to pushes. Both replies and pushes end up in
 * PushGetValue, which unpacks them into properties. Start and Stop only send calls; their effect
 * shows up later as state updates to Progress, DataOK and IsRunning. Most setters raise
 * PropertyChanged only when the value differs, so a repeated identical update causes no
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using MISC = Misc;
using System.ComponentModel;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
	public class GageInfoService : FObj, IGageInfoService, INotifyPropertyChanged
	{
		#region 成员
		protected IFConn mConn;
		protected UInt32 mServerID;

		protected int progress;
		bool dataok = false;
		public Boolean DataOK { get { return dataok; } set { if (dataok != value) { dataok = value; NotifyPropertyChanged("DataOK"); } } }
		int poslen=9000;
		public int PosLen { get { return poslen; } set { if (poslen != value) { poslen = value; } } }

		int posofgrid=10;
		public int PosOfGrid { get { return posofgrid; } set { if (posofgrid != value) { posofgrid = value; NotifyPropertyChanged("PosOfGrid"); } } }
		/// <summary>
		/// These lists are created once and never replaced. GET_DATA clears and refills the same
		/// lists, so anyone holding the reference sees the new data. The "Data" notification is the
		/// only signal of the change, because editing a list raises no event.
		/// </summary>
		List<int> forwdata = new List<int>();
		List<int> backwdata = new List<int>();
		public List<int> ForwData { get { return forwdata; } }
		public List<int> BackwData { get { return backwdata; } }
		public int Progress { get { return progress; } set { if (progress != value) { progress = value; NotifyPropertyChanged("Progress"); } } }

		bool isRunning=false;
		public Boolean IsRunning { get { return isRunning; } set { if (isRunning != value) { isRunning = value; NotifyPropertyChanged("IsRunning"); } } }

		#endregion
		#region 接口方法
		public GageInfoService()
		{
			mServerID = GAGEINFO_OBJ_INTERFACE.ID;
		}
		/// <summary>
		/// Returns true as soon as the call is sent, without waiting for a reply. Whether the run
		/// actually began is seen only through later GET_STATE updates.
		/// </summary>
		public bool Start()
		{
			CurrObjSys.CallFunctionEx(mConn, mServerID, ID, GAGEINFO_OBJ_INTERFACE.CALL_START, null);
			return true;
		}
		public void Stop()
		{
			CurrObjSys.CallFunctionEx(mConn, mServerID, ID, GAGEINFO_OBJ_INTERFACE.CALL_STOP, null);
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
				// UInt32.MaxValue sets every bit of the sense mask, unlike the single-bit mask
				// that QuaviVoService builds with BIT.
				CurrObjSys.GetValueEx(mConn, mServerID, ID, GAGEINFO_OBJ_INTERFACE.GET_STATE);
				CurrObjSys.GetValueEx(mConn, mServerID, ID, GAGEINFO_OBJ_INTERFACE.GET_DATA);
				CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.DEFAULT);
			}
		}
		public override void PushGetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
		{
			switch (memid)
			{
				case GAGEINFO_OBJ_INTERFACE.GET_STATE://state
					OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE.Pack_State state = new OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE.Pack_State();
					// A reply that fails to parse is dropped, leaving every property at its
					// previous value.
					if (!state.TryParse(infodata)) return;
					Progress = state.progress;
					DataOK = state.dataOk;
					IsRunning = state.ing;
					break;
				case GAGEINFO_OBJ_INTERFACE.GET_DATA:
					OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE.Pack_Data pack = new OBJ_INTERFACE.GAGEINFO_OBJ_INTERFACE.Pack_Data();
					if (!pack.TryParse(infodata)) return;
					PosOfGrid = pack.posOfGrid;
					PosLen = pack.posLen;
					ForwData.Clear();
					// Clear has already run, so a null array in the packet leaves the list empty
					// rather than keeping the old values.
					if (null != pack.forwData) ForwData.AddRange(pack.forwData);
					BackwData.Clear();
					if (null != pack.backwData) BackwData.AddRange(pack.backwData);

					NotifyPropertyChanged("Data");
					break;
			}
		}
		public override void PushInfo(IFConn from, UInt32 srcid, UInt16 infoid, byte[] infodata)
		{
			PushGetValue(from, srcid, infoid, infodata);
		}
		#endregion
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
	}

}
