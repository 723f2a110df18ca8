/*
 * Mirrors the parameters of a remote motion-and-grid object and forwards access and grid queries
 * to it. ConnectNotify requests the current parameters and subscribes to the PUSH_PARAMS bit only.
 * Replies and pushes pass through PushGetValue into the properties, and Apply packs every property
 * into one SET_PARAMS packet. GetAccessInfo, SetAccess and GetGrid send the caller's callback and
 * state along with the call. PushCallFunction later decodes the reply for that function id and
 * hands the result to that callback.
 */
using System;
using System.Linq;
using System.Net;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using MISC=Misc;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using System.ComponentModel;
using System.Xml.Serialization;


namespace LANROTEC.Thick.Base.Client
{
	public class QuaviVoService : FObj, IQuaviVoService, INotifyPropertyChanged
	{
		#region 成员
		IFConn mConn;
		UInt32 mServerID;

		/// <summary>
		/// This default endpoint stays in use until a GET_PARAMS reply supplies one.
		/// </summary>
		IPEndPoint ep = new IPEndPoint(IPAddress.Parse("192.168.251.10"), 20006);
        /// <summary>
        /// object.Equals uses IPEndPoint's value equality on address and port. An equal endpoint
        /// from a new packet therefore raises no notification, even though it is a different
        /// instance.
        /// </summary>
        public IPEndPoint EP { get { return ep; } set { if (!object.Equals(ep, value)) { ep = value; NotifyPropertyChanged("EP"); } } }

		bool hascrc = false;
		public bool HasCRC { get { return hascrc; } set { if (hascrc != value) { hascrc = value; NotifyPropertyChanged("HasCRC"); } } }

		int gridsmooth = 0;
		/// <summary>
		/// Negative input is clamped to zero before the comparison. Setting -3 stores 0 and
		/// notifies only if the old value was not already 0.
		/// </summary>
		public int GridSmooth { get { return gridsmooth; } set { if (value < 0) value = 0; if (gridsmooth != value) { gridsmooth = value; NotifyPropertyChanged("GridSmooth"); } } }

		int poslen;
		public int PosLen { get{ return poslen; } set { if (poslen != value) { poslen = value; NotifyPropertyChanged("PosLen"); } }}

		MOTORTYPE motortype = MOTORTYPE.SERVO;
		public MOTORTYPE MotorType { get { return motortype; } set { if (motortype != value) { motortype = value; NotifyPropertyChanged("MotorType"); } } }

		int posofgrid;
		public int PosOfGrid { get{ return posofgrid; } set { if (posofgrid != value) { posofgrid = value; NotifyPropertyChanged("PosOfGrid"); } }}

		ushort ratio01;
		public ushort Ratio01 { get { return ratio01; } set { if (ratio01 != value) { ratio01 = value; NotifyPropertyChanged("Ratio01"); } } }

		ushort ratio02;
		public ushort Ratio02 { get { return ratio02; } set { if (ratio02 != value) { ratio02 = value; NotifyPropertyChanged("Ratio02"); } } }

		short posoffset;
		public short PosOffset { get{ return posoffset; } set { if (posoffset != value) { posoffset = value; NotifyPropertyChanged("PosOffset"); } }}

		uint jogvelocity;
		public uint JogVelocity { get { return jogvelocity; } set { if (jogvelocity != value) { jogvelocity = value; NotifyPropertyChanged("JogVelocity"); } } }

		#endregion

		public QuaviVoService()
		{
			mServerID = QUAVIVO_OBJ_INTERFACE.ID;
		}

		#region 方法

		/// <summary>
		/// Every property is sent, so unchanged fields are rewritten too. PosOfGrid is narrowed to
		/// ushort; in an unchecked context 70000 becomes 4464 (70000 - 65536).
		/// </summary>
		public void Apply()
		{
			OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_Params para = new OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_Params()
			{
				ep = EP,
				posofgrid = (ushort)PosOfGrid,
				motortype = MotorType,
				poslen = PosLen,
				ratio01 = Ratio01,
				ratio02 = Ratio02,
				posoffset = PosOffset,
				jogvelocity = JogVelocity,
				hasCRC = HasCRC,
				gridsmooth=GridSmooth
			};
			this.CurrObjSys.SetValueEx(mConn, mServerID, this.ID, QUAVIVO_OBJ_INTERFACE.SET_PARAMS, para.ToBytes());
		}
		public void GetAccessInfo(AsyncCBHandler AsyncDelegate, Object AsyncState)
		{
			// Gets the access info; the callback fires only if the reply parses.
			CurrObjSys.CallFunctionEx(mConn, mServerID, ID, QUAVIVO_OBJ_INTERFACE.CALL_GETACCESSINFO, null, AsyncDelegate, AsyncState);
		}
		public void SetAccess(byte[] access, AsyncCBHandler AsyncDelegate, Object AsyncState)
		{
			OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_SetAccessRequest req = new OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_SetAccessRequest() { data = access };
			CurrObjSys.CallFunctionEx(mConn, mServerID, ID, QUAVIVO_OBJ_INTERFACE.CALL_SETACCESS, req.ToBytes(), AsyncDelegate, AsyncState);
		}
		public void GetGrid(MISC.DIRECTION direction, AsyncCBHandler AsyncDelegate, Object AsyncState)
		{
			OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_GetGridRequest req = new OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_GetGridRequest() { direction =direction};
			CurrObjSys.CallFunctionEx(mConn, mServerID, ID, QUAVIVO_OBJ_INTERFACE.CALL_GETGRID, req.ToBytes(), AsyncDelegate, AsyncState);
		}

		public override void Dispose()
		{
			CurrObjSys.ObjRemove(this, mConn);
		}

		public override void ConnectNotify(IFConn from)
		{
			mConn = from;

			if (from.IsConnected)
			{
				CurrObjSys.GetValueEx(mConn, mServerID, ID, QUAVIVO_OBJ_INTERFACE.GET_PARAMS);
				// The mask has only the PUSH_PARAMS bit set, so this object subscribes to that one
				// push rather than to all of them.
				CurrObjSys.SenseConfigEx(mConn, mServerID, ID, MISC.MyBase.BIT(QUAVIVO_OBJ_INTERFACE.PUSH_PARAMS), SENSE_CONFIG.None);
			}
		}
		public override void PushGetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
		{
			switch (memid)
			{
				case QUAVIVO_OBJ_INTERFACE.GET_PARAMS://获取当前参数
					OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_Params pack = new OBJ_INTERFACE.QUAVIVO_OBJ_INTERFACE.Pack_Params();
					if (!pack.TryParse(infodata)) return;
					EP = pack.ep;
					PosOffset = pack.posoffset;
					JogVelocity = pack.jogvelocity;
					PosLen = pack.poslen;
					PosOfGrid = pack.posofgrid;
					MotorType = pack.motortype;
					Ratio01 = pack.ratio01;
					Ratio02 = pack.ratio02;
					HasCRC = pack.hasCRC;
					GridSmooth = pack.gridsmooth;
					break;
			}
		}
		public override void PushInfo(IFConn from, UInt32 srcid, UInt16 infoid, byte[] infodata)
		{
			PushGetValue(from, srcid, infoid, infodata);
		}
		/// <summary>
		/// Each case parses retdata into the result type for that call and passes it to the
		/// callback that came with the call. When parsing fails the method returns and that
		/// callback is never invoked, and an unlisted funcid invokes nothing. Callers therefore
		/// cannot count on the callback firing.
		/// </summary>
		public override void PushCallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] retdata, Object AsyncDelegate, Object AsyncState)
		{
			switch (funcid)
			{
				case QUAVIVO_OBJ_INTERFACE.CALL_GETACCESSINFO:
					AccessInfo ai = new AccessInfo();
					if (!ai.TryParse(retdata)) return;
					((AsyncCBHandler)AsyncDelegate)(AsyncState, ai);
					break;
				// A SetAccess reply is decoded as the same AccessInfo type that GetAccessInfo
				// returns.
				case QUAVIVO_OBJ_INTERFACE.CALL_SETACCESS:
					AccessInfo ai0 = new AccessInfo();
					if (!ai0.TryParse(retdata)) return;
					((AsyncCBHandler)AsyncDelegate)(AsyncState, ai0);
					break;
				// The reply is decoded as GridInfo. The requested direction travels only in the
				// outgoing request and is not checked against the reply here.
				case QUAVIVO_OBJ_INTERFACE.CALL_GETGRID:
					GridInfo gi = new GridInfo();
					if (!gi.TryParse(retdata)) return;
					((AsyncCBHandler)AsyncDelegate)(AsyncState, gi);
					break;
			}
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
