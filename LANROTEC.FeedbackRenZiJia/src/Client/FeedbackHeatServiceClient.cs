/*
 * Mirrors a remote feedback object on the client over an FObjSys connection. ConnectNotify stores
 * the connection, asks the server for each value group and then subscribes to pushes with
 * SenseConfigEx. Replies and pushed infos both go through PushGetValue, which decodes each packet
 * by member ID into properties that raise PropertyChanged only on a real change. Commands such as
 * Apply, SetEnable and the heats-file calls pack local values and send them over the stored
 * connection, so they depend on ConnectNotify having run, since mConn is only assigned there.
 * Dispose removes the subscription before releasing the base object.
 */
#region Using directives

using LANROTEC.FeedbackRenZiJia.IService;
using FObjBase;
using System;
using LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE;
using System.ComponentModel;
using FEEDBACK_OBJ_INTERFACE = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.FEEDBACK_ID_NAMES;

#endregion

namespace LANROTEC.FeedbackRenZiJia.Client
{
    /// <summary>
    /// Implements IFeedbackHeat by forwarding each command to the server object addressed by
    /// mServerID, and keeps the latest server state in notifying properties that views can bind to.
    /// </summary>
    public class FeedbackHeatServiceClient : FObjBase.FObj, IFeedbackHeat, INotifyPropertyChanged
	{		
		#region Members
        /// <summary>
        /// Set only in ConnectNotify and passed to every server call below; it is null until the
        /// first ConnectNotify, and no method here checks it.
        /// </summary>
        IFConn mConn;
        /// <summary>
        /// Target object ID on the server, fixed to OBJ_INTERFACE_ID.FEEDBACK_ID by the constructor
        /// and sent with every request.
        /// </summary>
        uint mServerID;
		#endregion

		#region FeedbackHeatServiceClient()
        public FeedbackHeatServiceClient()
		{
            mServerID = OBJ_INTERFACE_ID.FEEDBACK_ID;
        }
		#endregion

        #region public void Apply()
        /// <summary>
        /// Sends the four locally edited parameters in one Pack_Params write. These are the same
        /// fields the ID_Params case of PushGetValue reads back, so if the server pushes them back
        /// unchanged, the setters see equal values and raise no second notification.
        /// </summary>
        public void Apply()
        {
		  FEEDBACK_OBJ_INTERFACE.Pack_Params obj = new FEEDBACK_OBJ_INTERFACE.Pack_Params();
		  obj.step = Step;
		  obj.delay = Delay;
          obj.hasCheck = HasCheck;
          obj.HasCheckFilmVelocity = HasCheckFilmVelocity;
          FObjSys.Current.SetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_SetParams, obj.ToBytes());

        }
        #endregion

        #region public void SaveHeats(string productname)
        /// <summary>
        /// Sends productname as a Pack_String with ID_SaveHeats. No callback is passed and
        /// PushCallFunction has no case for it, so nothing reports success or failure to the
        /// caller.
        /// </summary>
        public void SaveHeats(string productname)
        {
		   FEEDBACK_OBJ_INTERFACE.Pack_String obj = new FEEDBACK_OBJ_INTERFACE.Pack_String();
           obj.data = productname;
           FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_SaveHeats, obj.ToBytes());
        }
        #endregion


        #region public void GetHeatsFileList(AsyncCBHandler AsyncDelegate, object AsyncState)
        /// <summary>
        /// Unlike the other calls, this goes through this.CurrObjSys and carries a callback.
        /// PushCallFunction parses the reply as a Pack_StringList and hands its list to
        /// AsyncDelegate together with AsyncState. If parsing fails, the delegate is never called.
        /// </summary>
        public void GetHeatsFileList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
           this.CurrObjSys.CallFunctionEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_GetHeatsFileList, null
               , AsyncDelegate, AsyncState);

        }
        #endregion

		#region public void DelHeatsFile(string productname)
		/// <summary>
		/// Same pattern as SaveHeats, using ID_DelHeatsFile; there is no reply handling.
		/// </summary>
		public void DelHeatsFile(string productname)
		{
		   FEEDBACK_OBJ_INTERFACE.Pack_String obj = new FEEDBACK_OBJ_INTERFACE.Pack_String();
           obj.data = productname;
           FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_DelHeatsFile, obj.ToBytes());
		}
		#endregion

		#region public void LoadHeatsFile(string productname)
		/// <summary>
		/// Same pattern as SaveHeats, using ID_LoadHeatsFile. HeatsProductName changes here only
		/// when an ID_HeatsProductName packet later arrives.
		/// </summary>
		public void LoadHeatsFile(string productname)
		{
           FEEDBACK_OBJ_INTERFACE.Pack_String obj = new FEEDBACK_OBJ_INTERFACE.Pack_String();
           obj.data = productname;
           FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_LoadHeatsFile, obj.ToBytes());
        }
		#endregion

		#region public void SetCheckEnable(bool enable)
		public void SetCheckEnable(bool enable)
		{
            FEEDBACK_OBJ_INTERFACE.Pack_Enable obj = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
            // CheckEnable is updated locally before the send, so bound views change at once. A
            // later ID_CheckEnable packet overwrites it with whatever the server reports.
            CheckEnable = enable;
            obj.enable = enable;
            FObjSys.Current.SetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_SetCheckEnable, obj.ToBytes());
        }
		#endregion

        #region public void SetEnable(bool enable)
        public void SetEnable(bool enable)
        {
            FEEDBACK_OBJ_INTERFACE.Pack_Enable obj = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
            // IsAuto is set locally first; the ID_IsAuto case of PushGetValue later replaces it
            // with the server's value.
            IsAuto = enable;
            obj.enable = enable;
            FObjSys.Current.SetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_SetEnable, obj.ToBytes());
        }
        #endregion

        #region  public override ConnectNotify
        /// <summary>
        /// mConn and IsConnected follow from whatever its state, but the value requests and the
        /// push subscription go out only while from.IsConnected is true.
        /// </summary>
        public override void ConnectNotify( FObjBase.IFConn from)
        {
            mConn = from;
            IsConnected = from.IsConnected;
			if (from.IsConnected)
			{                
                // Each GetValueEx asks for one value group; the answers return through
                // PushGetValue, which fills the matching properties.
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_Params);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_PLCSTATUS);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_CheckEnable);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_IsAuto);
                
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_ERROR);

                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_HeatsProductName);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_UndoIdx);

                // Subscribes to pushed updates, passing uint.MaxValue; those arrive in PushInfo.
                // Dispose reverses this with SC_DELETE_GETSET_INFO.
                FObjSys.Current.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_SET_GETSET_INFO);
            }
		}
        #endregion

        #region PushGetValue
        /// <summary>
        /// Dispatches on memid. A packet that fails TryParse, or a memid with no case, is dropped,
        /// and the properties keep their last values. PushInfo routes pushed updates here as well.
        /// </summary>
        public override void PushGetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_Params:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Params obj = new FEEDBACK_OBJ_INTERFACE.Pack_Params();
                        if (obj.TryParse(infodata))
                        {
							Step = obj.step;
							Delay = obj.delay;
                            HasCheck = obj.hasCheck;
                            HasCheckFilmVelocity = obj.HasCheckFilmVelocity;
                        }
					}
					break;
        		case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_PLCSTATUS:
					{
						FEEDBACK_OBJ_INTERFACE.Pack_Status obj = new FEEDBACK_OBJ_INTERFACE.Pack_Status();
						if (obj.TryParse(infodata))
						{
                            IsConnectedWithPLC = obj.isConnected;
                            ChannelCnt = obj.channelcnt;
                            NBolts = obj.nbolts;
                            LastChangedTime = obj.lastChangedTime;
                        }
					}
					break;
        		case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_CheckEnable:
					{
						FEEDBACK_OBJ_INTERFACE.Pack_Enable obj = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
						if (obj.TryParse(infodata))
						{
							CheckEnable = obj.enable;
						}
					}
					break;
                case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_IsAuto:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Enable obj = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
                        if (obj.TryParse(infodata))
                        {
                            IsAuto = obj.enable;
                        }
                    }
                    break;
        		case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_ERROR:
					{
						FEEDBACK_OBJ_INTERFACE.Pack_Error obj = new FEEDBACK_OBJ_INTERFACE.Pack_Error();
						if (obj.TryParse(infodata))
						{
                            HasFan = obj.hasFan;
                            HasElectricity = obj.hasEletric;
                            CheckNo = obj.checkno;
                            Bads = obj.bads;
                            // Raises a notification even when the setter above saw the same array
                            // reference and stayed silent; when the reference did change, Bads is
                            // announced twice.
                            this.NotifyPropertyChanged("Bads");
                        }
					}
					break;
                case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_HeatsProductName:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_String obj = new FEEDBACK_OBJ_INTERFACE.Pack_String();
                        if (obj.TryParse(infodata))
                        {
                            HeatsProductName = obj.data;
                        }
                    }
                    break;
                 case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_UndoIdx:
                    {
                       FEEDBACK_OBJ_INTERFACE.Pack_Undo obj = new FEEDBACK_OBJ_INTERFACE.Pack_Undo();
                       if (obj.TryParse(infodata))
                        {
                            UndoIdx = obj.undo_idx;
                        }
                    }
                    break;
                
            }
        }
        #endregion

        #region PushCallFunction
        /// <summary>
        /// Routes async replies by funcid. Only ID_GetHeatsFileList is handled; replies to any
        /// other call are ignored.
        /// </summary>
        public override void PushCallFunction(FObjBase.IFConn from,
            uint srcid, uint magic, ushort funcid, byte[] retdata,
            object AsyncDelegate, object AsyncState)
        {
            switch(funcid)
            {
                case FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_GetHeatsFileList:
                    {
                       FEEDBACK_OBJ_INTERFACE.Pack_StringList obj = new FEEDBACK_OBJ_INTERFACE.Pack_StringList();
                       // The callback runs only when parsing succeeds, so on a malformed reply the
                       // caller's AsyncDelegate is never invoked.
                       if (obj.TryParse(retdata))
    		               ((FObjBase.AsyncCBHandler)AsyncDelegate)(AsyncState, obj.list);
                    }
                    break;
                
            }
        }
        #endregion

        #region PushInfo
        /// <summary>
        /// Pushed infos share PushGetValue's decoding, so infoid is matched against the same member
        /// IDs requested in ConnectNotify.
        /// </summary>
        public override void PushInfo(FObjBase.IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            this.PushGetValue(from, srcid, infoid, infodata);
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            // Cancels the ConnectNotify subscription before base.Dispose, using mConn as stored;
            // if ConnectNotify never ran, mConn is null here.
            FObjSys.Current.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_DELETE_GETSET_INFO);
            base.Dispose();
        }
        #endregion

        #region property

		#region IsConnected
		private bool isConnected;
		public bool IsConnected
		{
			get { return isConnected; }
			// Like every setter in this class, it returns early on an unchanged value, so
			// PropertyChanged fires only on real changes. IsConnected is written from
			// ConnectNotify, not from a server packet.
			set
			{
				if( isConnected == value )
					return;
				isConnected = value;
				this.NotifyPropertyChanged("IsConnected");
			}
		}
		#endregion

		#region IsAuto
		private bool isAuto;
		public bool IsAuto
		{
			get { return isAuto; }
			set
			{
				if( isAuto == value )
					return;
				isAuto = value;
				this.NotifyPropertyChanged("IsAuto");
			}
		}
		#endregion

		#region Delay
		/// <summary>
		/// Delay starts at 10 and Step at 5. They are shown until the first ID_Params packet
		/// parses, and Apply sends whatever is held here, defaults included.
		/// </summary>
		private int delay = 10;
		public int Delay
		{
			get { return delay; }
			set
			{
				if( delay == value )
					return;
				delay = value;
				this.NotifyPropertyChanged("Delay");
			}
		}
		#endregion

		#region HasCheck
		private bool hasCheck;
		public bool HasCheck
		{
			get { return hasCheck; }
			set
			{
				if( hasCheck == value )
					return;
				hasCheck = value;
				this.NotifyPropertyChanged("HasCheck");
			}
		}
        #endregion

        #region HasCheckFilmVelocity
        private bool hasCheckFilmVelocity;
        public bool HasCheckFilmVelocity
        {
            get { return hasCheckFilmVelocity; }
            set
            {
                if (hasCheckFilmVelocity == value)
                    return;
                hasCheckFilmVelocity = value;
                this.NotifyPropertyChanged("HasCheckFilmVelocity");
            }
        }
        #endregion

        #region Step
        private int step = 5;
		public int Step
		{
			get { return step; }
			set
			{
				if( step == value )
					return;
				step = value;
				this.NotifyPropertyChanged("Step");
			}
		}
		#endregion

		#region ChannelCnt
		/// <summary>
		/// ChannelCnt and NBolts have protected setters and start at 44 and 88 until an
		/// ID_PLCSTATUS packet replaces them.
		/// </summary>
		private int channelcnt = 44;
		public int ChannelCnt
		{
			get { return channelcnt; }
			protected set
			{
				if( channelcnt == value )
					return;
				channelcnt = value;
				this.NotifyPropertyChanged("ChannelCnt");
			}
		}
		#endregion

		#region NBolts
		private int nBolts = 88;
		public int NBolts
		{
			get { return nBolts; }
			protected set
			{
				if( nBolts == value )
					return;
				nBolts = value;
				this.NotifyPropertyChanged("NBolts");
			}
		}
		#endregion

        #region HeatsProductName
        private string heatsProductName = "default";
        public string HeatsProductName
        {
            get { return heatsProductName; }
            protected set
            {
                // Ordinal comparison, so names that differ only in letter case count as different
                // and raise a notification.
                if (string.Equals(heatsProductName, value, StringComparison.Ordinal))
                    return;
                heatsProductName = value;
                this.NotifyPropertyChanged("HeatsProductName");
            }
        }
        #endregion

        #region IsConnectedWithPLC
        private bool isConnectedWithPLC;
		public bool IsConnectedWithPLC
		{
			get { return isConnectedWithPLC; }
			set
			{
				if( isConnectedWithPLC == value )
					return;
				isConnectedWithPLC = value;
				this.NotifyPropertyChanged("IsConnectedWithPLC");
			}
		}
		#endregion

		#region LastChangedTime
		private DateTime lastChangedTime = DateTime.MinValue;
		public DateTime LastChangedTime
		{
			get { return lastChangedTime; }
			set
			{
				// DateTime.Equals compares ticks only, so two times that differ only in Kind count
				// as equal and raise nothing.
				if( DateTime.Equals(lastChangedTime, value) )
					return;
				lastChangedTime = value;
				this.NotifyPropertyChanged("LastChangedTime");
			}
		}
		#endregion

		#region Bads
		private bool[] bads;
		public bool[] Bads
		{
			get { return bads; }
			private set
			{
				// Reference comparison: a new array with identical contents still notifies, while
				// the same instance does not, which is why the ID_ERROR case also notifies Bads
				// explicitly.
				if(object.ReferenceEquals (bads, value) )
					return;
				bads = value;
				this.NotifyPropertyChanged("Bads");
			}
		}
		#endregion

		#region HasFan
		private bool hasFan;
		public bool HasFan
		{
			get { return hasFan; }
			set
			{
				if( hasFan == value )
					return;
				hasFan = value;
				this.NotifyPropertyChanged("HasFan");
			}
		}
		#endregion

		#region HasElectricity
		private bool hasElectricity;
		public bool HasElectricity
		{
			get { return hasElectricity; }
			set
			{
				if( hasElectricity == value )
					return;
				hasElectricity = value;
				this.NotifyPropertyChanged("HasElectricity");
			}
		}
		#endregion

		#region CheckNo
		/// <summary>
		/// Starts at -2 and keeps that value until an ID_ERROR packet supplies checkno.
		/// </summary>
		private int checkNo = -2;
		public int CheckNo
		{
			get { return checkNo; }
			set
			{
				if( checkNo == value )
					return;
				checkNo = value;
				this.NotifyPropertyChanged("CheckNo");
			}
		}
		#endregion

		#region CheckEnable
		private bool checkEnable;
		public bool CheckEnable
		{
			get { return checkEnable; }
			set
			{
				if( checkEnable == value )
					return;
				checkEnable = value;
				this.NotifyPropertyChanged("CheckEnable");
			}
		}
        #endregion
        #region UndoIdx
        private int undoidx = 0;
        public int UndoIdx
        {
            get
            {
                return undoidx;
            }
            protected set
            {
                if (undoidx != value)
                {
                    undoidx = value;
                    this.NotifyPropertyChanged("UndoIdx");
                }
            }
        }
        #endregion
        #endregion

        #region event INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; every property setter above
        /// routes through here.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
           if (PropertyChanged != null)
           {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyname));
           }
         }
        #endregion
       
        #region public void Undo()
        /// <summary>
        /// Sends ID_Undo with no arguments and no callback. The client sees a result only if an
        /// ID_UndoIdx packet later changes UndoIdx.
        /// </summary>
        public void Undo()
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, FEEDBACK_OBJ_INTERFACE.FEEDBACK_OBJ_INTERFACE.ID_Undo, null);
        }
        #endregion

    }
}
