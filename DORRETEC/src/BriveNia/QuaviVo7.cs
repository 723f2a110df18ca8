/*
 * A client-side mirror of a networked motion, IO and AD controller reached through the FObj object
 * system. Device replies to GetValueEx arrive in PushGetValue, subscribed pushes in PushInfo; both
 * update the public properties with bShieldSetValueEx set, so the property-change handler updates
 * local state without writing the values back. A local change to a parameter property is instead
 * sent to the device, either deferred through the poll module or at once. Timestamped pushes feed
 * the CreateGridAdv pools, the two fixed grids in fGrid and the grid, time-grid and status events.
 * Connect must be called first, and Init runs on every successful connection to subscribe, read
 * parameters and reset local sync and timing state.
 */
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using LANROTEC.Thick.Base.Common;

namespace BriveNia
{
	public partial class QuaviVo7 : FObj, IQuaviVoClient, IQuaviVo, INotifyPropertyChanged
	{
		
		#region Definition
		/// <summary>
		/// Keys passed with this to Poll_JustOnce for the three kinds of deferred parameter write
		/// made by the property-change handler.
		/// </summary>
		public const int MARKNO_SET_VELOCITY = 1;
		public const int MARKNO_SET_ZEROPOS = 2;
		public const int MARKNO_SET_SYSPARAM = 3;

		#region DtAndBool

		/// <summary>
		/// A request flag with a reference time; Clear sets the flag and moves the time to now.
		/// driveman_wait uses only the time, and sysinfo_wait uses both for a delayed read.
		/// </summary>
		class DtAndBool
		{
			public bool bNeedGet;
			public DateTime dt;

			public void Clear()
			{
				bNeedGet = true;
				dt = DateTime.Now;
			}
		}
		#endregion
		#region class SGrid

		/// <summary>
		/// Latest grid values per direction: data[0] holds forward and data[1] backward passes, one
		/// cell per PosOfGrid positions, with MyBase.NULL_VALUE marking cells without data.
		/// </summary>
		private class SGrid
		{
			private const int GRID_MAX_SIZE = 1000;

			#region Definition
			public int[][] data = new int[2][];

			private int size;
			#endregion
			public SGrid()
			{
				SetSize(GRID_MAX_SIZE);
			}

			/// <summary>
			/// Reallocates both directions and fills them with NULL_VALUE, so any stored grid is
			/// lost.
			/// </summary>
			public void SetSize(int size)
			{
				this.size = size;
				data[0] = new int[size];
				data[1] = new int[size];
				Clear();
			}
			public void Clear()
			{
				for (int i = 0; i < size; i++)
				{
					data[0][i] = MyBase.NULL_VALUE;
					data[1][i] = MyBase.NULL_VALUE;
				}
			}
		}
		#endregion

		DtAndBool driveman_wait = new DtAndBool();
		DtAndBool pos_wait = new DtAndBool();
		DtAndBool sysinfo_wait = new DtAndBool();

		SGrid fGrid = new SGrid();
		#endregion

		#region Master
		#region Property
		/// <summary>
		/// Null until Connect; every command helper sends through it.
		/// </summary>
		FObjBase.TCPCConn conn = null;


        #region HasCRC
        protected 		bool hascrc = false;
		/// <summary>
		/// Copied to the connection on every change and again on each connect or reconnect.
		/// </summary>
		public bool HasCRC
		{
			get { return hascrc; }
            set { if (hascrc != value) { hascrc = value; NotifyPropertyChanged("HasCRC"); } }
		}
		#endregion
		#region GridSmooth
        protected int gridsmooth = 0;
        public int GridSmooth
        {
            get { return gridsmooth; }
            // Negative values become 0; the value is the half-width of the averaging window in
            // GetGrid.
            set { if (value < 0) value = 0; if (gridsmooth != value) { gridsmooth = value; NotifyPropertyChanged("GridSmooth"); } }
        }
		#endregion
        #region InBufLen
        protected int inbuflen = 0;
        public int InBufLen
        {
            get { return inbuflen; }
            protected set { if (inbuflen != value) { inbuflen = value; NotifyPropertyChanged("InBufLen"); } }
        }
		#endregion

		/// <summary>
		/// Set while device data is written into properties, and inside SetPosParam, so the
		/// handler's write-back section does not echo those values to the device.
		/// </summary>
		bool bShieldSetValueEx = false;

		#region Poll
		/// <summary>
		/// Time of the last Surplus decrement; MinValue until the first poll that sees a Surplus
		/// other than 0xFFFF.
		/// </summary>
		DateTime dt_surplus = DateTime.MinValue;
		/// <summary>
		/// Seconds since the last time-grid push while connected; PUSH_TGRID sets it back to 0.
		/// </summary>
		int noTGridCnt = 0;
		/// <summary>
		/// Positions seen by the previous one-second speed tick; MinValue means no baseline yet.
		/// </summary>
		int pos1_last_for_speed = int.MinValue;
		int pos2_last_for_speed = int.MinValue;
		#endregion
		#endregion
		 
		
		#region PropertyChanged
        int position2 = 0;
		public QuaviVo7()
		{
			// These defaults are set before the handler is attached, so none of them is sent to
			// the device.
			Now = DateTime.Now;
			Position = 0;
			Speed = 0;
            Position2 = 0;
            Speed2 = 0;
			AD = 0;
			IStatus = 0xFFFF;
			OStatus = 0xFFFF;
			MotorType = MOTORTYPE.VF0;
			PosOffset = 0;
			JogVelocity = 5000;
			PosOfGrid = 10;
			PosLen = 8900;
			Ratio01 = 4;
			Ratio02 = 1;
			Velocity = 8000;
			SVelocity = 200;
			ATime = 300;
			DTime = 300;
            HVelocity1 = 4000;
            HVelocity2 = 500;
			Marker = 0;
            Pos2Comp = 1;
			Pos1LCShift = 0;
			IsSync = false;

			// With the defaults above this gives 8900 / 10 = 890 cells per direction.
			fGrid.SetSize(PosLen / PosOfGrid);

			PropertyChanged += new PropertyChangedEventHandler(QuaviVo7_PropertyChanged);

			PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.NOSAMECATE, OnPoll);
			
			#region NOSAMECATE
			// Watchdog: after ReConnectTGridMaxCnt (3) one-second ticks in a row with no time-grid
			// push while connected, the connection is rebuilt.
			PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.NOSAMECATE, () =>
			{
				if (IsConnected == false)
				{
					noTGridCnt = 0;
				}
				else
				{
					noTGridCnt++;
					if (noTGridCnt >= ReConnectTGridMaxCnt)
					{
						noTGridCnt = 0;
						ReConnect();
					}
				}
			}, TimeSpan.FromSeconds(1));
			#endregion
			#region NOSAMECATE
			// Speed is the change in position over one tick, so it is in positions per second; the
			// first tick only records the baseline.
			PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.NOSAMECATE, () =>
			{
				if (pos1_last_for_speed != int.MinValue)
				{
					Speed = Position - pos1_last_for_speed;
				}
				pos1_last_for_speed = Position;
				if (pos2_last_for_speed != int.MinValue)
				{
					Speed2 = Position2 - pos2_last_for_speed;
				}
				pos2_last_for_speed = Position2;
			}, TimeSpan.FromSeconds(1));
			#endregion

			// Gives the grid builder its owner, used as sender for its callbacks, and empties its
			// pools.
			mCreateGridAdv.Init(this);
		}


		/// <summary>
		/// The first chain below runs for every change, including device-driven ones; the
		/// write-back chain after the shield check runs only for local changes.
		/// </summary>
		void QuaviVo7_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "HasCRC")
			{
				if (conn != null) conn.HasCRC = HasCRC;
			}
			else if (e.PropertyName == "DriveStatus")
			{
				// Only these four statuses touch IsFinish; any other status leaves it as it was.
				switch (DriveStatus)
				{
					case DRIVE_MAN_STATUS.STOP:
					case DRIVE_MAN_STATUS.STOP_MANUAL:
					case DRIVE_MAN_STATUS.LIMIT:
						IsFinish = true; break;
					case DRIVE_MAN_STATUS.RUNNING:
						IsFinish = false; break;
				}
			}
			else if (e.PropertyName == "PosLen" || e.PropertyName == "PosOfGrid")
			{
				// Resizing clears both grids, so stored grid data does not outlive a change of
				// length or cell size.
				fGrid.SetSize(PosLen / PosOfGrid);
			}
			else if (e.PropertyName == "Marker")
			{
				// When the device reports a marker, the matching sync order becomes Doing and the
				// orders queued ahead of it are marked Finish and removed from the front. With
				// markers 5, 6, 7 and Marker 7, the order at index 2 becomes Doing and those for 5
				// and 6 are removed.
				for (int i = 0; i < SyncOrders.Count(); i++)
				{
					if (SyncOrders[i].Marker == Marker)
					{
						SyncOrders[i].State = SyncOrderState.Doing;
						for (int j = 0; j < i; j++)
						{
							SyncOrders[0].State = SyncOrderState.Finish;
							SyncOrders.RemoveAt(0);
						}
					}
				}
			}

			if (bShieldSetValueEx) return;

			if (e.PropertyName == "Velocity" || e.PropertyName == "SVelocity" || e.PropertyName == "ATime" || e.PropertyName == "DTime" ||  e.PropertyName == "HVelocity1"  || e.PropertyName == "HVelocity2")
			{
				// Sends all six motion values together; SetPosParam shields its own property
				// writes, so this does not schedule itself again.
				PollModule.Current.Poll_JustOnce(() =>
				{
					SetPosParam(Velocity, SVelocity, ATime, DTime, HVelocity1,HVelocity2);
				}, this, MARKNO_SET_VELOCITY);
			}
			else if (e.PropertyName == "PosOffset" || e.PropertyName == "JogVelocity")
			{//系统速度设置
				// Zero position and jog velocity travel in one packet, so a change to either sends
				// both.
				PollModule.Current.Poll_JustOnce(() =>
				{
					this.CurrObjSys.SetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.SET_ZERO_POS, new DORRETEC.SYS_DATA_INTERFACE.Pack_ZeroPos()
					{
						zero_pos = PosOffset,
						jog_velocity = JogVelocity,
					}.ToBytes());
				}, this, MARKNO_SET_ZEROPOS);
			}
			else if (e.PropertyName == "MotorType" || e.PropertyName == "PosOfGrid" || e.PropertyName == "Ratio01" || e.PropertyName == "Ratio02")
			{//系统参数
				// PosOfGrid also resized the grids in the first chain; here it is written to the
				// device along with the motor type and ratios.
				PollModule.Current.Poll_JustOnce(() =>
				{
					SetSysParam(PosOfGrid, MotorType, Ratio01, Ratio02);
				}, this, MARKNO_SET_SYSPARAM);
			}
			else if (e.PropertyName == "Pos1LCShift")
			{
				// Unlike the groups above, this and the next two changes are sent at once rather
				// than through the poll module.
				this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_Pos1LCShift()
				{
					pos1_LCShift = Pos1LCShift,
				}.ToBytes());
			}
            else if (e.PropertyName == "Position2")
            {
                this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_Pos2()
                {
                    pos2 = Position2,
                }.ToBytes());
            }
            else if (e.PropertyName == "Pos2Comp")
            {
                this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_Pos2Comp()
                {
                    comp = Pos2Comp,
                }.ToBytes());
            }
		}
		#endregion
		#region Method2
		public void Connect()
		{
			// Reuses the stored endpoint, so this also works as a manual reconnect.
			Connect(LocalEP);

		}
		public void Connect(IPEndPoint ep)
		{
			// Stored before connecting so ReConnect and the watchdog use the same endpoint.
			LocalEP = ep;

			if (conn != null)
			{
				// The old link is closed only when the endpoint differs; a new connection is
				// opened either way.
				if (conn.RemoteEP.Equals(LocalEP) == false)
				{
					CurrObjSys.Disconnect_to_Another_OBJSys(conn.RemoteEP, this.ID);
				}
			}

			conn = CurrObjSys.Connect_to_Another_OBJSys(LocalEP, this.ID);
			
			conn.HasCRC = HasCRC;
		}
		public void ReConnect()
		{
			// Closes the current link, if any, before opening a new one to LocalEP.
			if (conn != null)
			{
                CurrObjSys.Disconnect_to_Another_OBJSys(conn.RemoteEP, this.ID);
            }
			
			conn = CurrObjSys.Connect_to_Another_OBJSys(LocalEP, this.ID);
			conn.HasCRC = HasCRC;
		}
		/// <summary>
		/// Runs on each successful connection: subscribes to eight push kinds, reads parameters,
		/// drive state, position with AD, second position and IO, and resets local timing and pool
		/// state so earlier data does not mix with the new session.
		/// </summary>
		private void Init()
		{
			CurrObjSys.SenseConfigEx(conn, OBJSYS_CMDNO.APP_INTERFACE, ID,
				MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_POS1_2) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_POS2_2) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_AD1) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_IO_2) |
				MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_TGRID) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_GRID_2) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_STATUS) | MyBase.BIT(DORRETEC.PUSH_DATA_INTERFACE.PUSH_GRID),
				SENSE_CONFIG.ALLWAYS);

			UpdateParam();
			this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.PUSH_DATA.GETING_STATE);
            this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.FLYADC_OBJ_INTERFACE, ID, DORRETEC.FLYADC_OBJ_INTERFACE.PUSH_DATA.GETING_POS1_AD1);
            this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.FLYADC_OBJ_INTERFACE, ID, DORRETEC.FLYADC_OBJ_INTERFACE.PUSH_DATA.GETING_POS2);
            this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.FLYIO_OBJ_INTERFACE, ID, DORRETEC.FLYIO_OBJ_INTERFACE.PUSH_DATA.GETING_IO);
			
			// Raising these changes outside a push sends the local Pos1LCShift and Pos2Comp values
			// to the device.
			NotifyPropertyChanged("Pos1LCShift");
			NotifyPropertyChanged("Pos2Comp");

			// Clears sync state on the device; SyncClear also empties the local SyncOrders list.
			SyncPos2Clear();
			SyncClear();
			SyncEnd();

            // The next timestamped push anchors device ticks to the local clock again.
            mSysTick.Reset();
		    mCreateGridAdv.Clear();
        }
		public override void ConnectNotify(IFConn from)
		{
			// A lost connection forces DriveStatus to STOP, which in turn sets IsFinish.
			IsConnected = from.IsConnected;
			if (IsConnected)
			{
				ConnectCnt++;
                Init();
				
			}
			else
			{
				DriveStatus = DRIVE_MAN_STATUS.STOP;
			}
		}
		/// <summary>
		/// Handles replies to GetValueEx. A packet that fails to parse leaves the properties
		/// unchanged.
		/// </summary>
		public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
		{
			bShieldSetValueEx = true;

			#region SRCID_OBJ_MAN
			if (srcid == OBJSYS_CMDNO.DRIVE_MAN_INTERFACE)
			{
				if (memid == DORRETEC.DRIVE_MAN_INTERFACE.PUSH_DATA.GETING_PARAM)
				{
					DORRETEC.DRIVE_MAN_INTERFACE.Pack_DriveParam o = new DORRETEC.DRIVE_MAN_INTERFACE.Pack_DriveParam();
					if (o.TryParse(infodata) == false)
					{
					}
					else
					{
						Velocity = o.Velocity;
						SVelocity = o.SV;
						ATime = o.ATime;
						DTime = o.DTime;
                        HVelocity1 = o.hspeed1;
                        HVelocity2 = o.hspeed2;
                    }
				}
				else if (memid == DORRETEC.DRIVE_MAN_INTERFACE.PUSH_DATA.GETING_STATE)
				{
					DORRETEC.DRIVE_MAN_INTERFACE.Pack_DriveState o = new DORRETEC.DRIVE_MAN_INTERFACE.Pack_DriveState();
					if (o.TryParse(infodata) == false)
					{
					}
					else
					{
						DriveOrder = o.order;
						DriveStatus = o.status;
						Marker = o.marker;
					}
				}
			}
			#endregion
			#region OBJSYS_CMDNO.SYS_DATA_INTERFACE
			else if (srcid == OBJSYS_CMDNO.SYS_DATA_INTERFACE)
			{
				if (memid == DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_INIT_INFO)
				{
				}
				else if (memid == DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_PARAM)
				{
					DORRETEC.SYS_DATA_INTERFACE.Pack_SysParam o = new DORRETEC.SYS_DATA_INTERFACE.Pack_SysParam();
					if (o.TryParse(infodata) == false)
					{
					}
					else
					{
						PosOfGrid = o.posOfGrid;
                        // The low two bits of func_enable choose the motor type: 2 is SERVO, 1 is
                        // VF0, and 0 or 3 is NULL.
                        if ((o.func_enable & 3) == 2) MotorType = MOTORTYPE.SERVO;
                        else if ((o.func_enable & 3) == 1) MotorType = MOTORTYPE.VF0;
                        else MotorType = MOTORTYPE.NULL;
                        Ratio01 = o.ratio01;
						Ratio02 = o.ratio02;
					}
				}
				else if (memid == DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_INFO)
				{
					DORRETEC.SYS_DATA_INTERFACE.Pack_SysInfo o = new DORRETEC.SYS_DATA_INTERFACE.Pack_SysInfo();
					if (o.TryParse(infodata) == false)
					{
					}
					else
					{
						AreaStatus = o.status;
						AreaRet = o.ret;

						// Code and Access are updated in place, so their change notices are raised
						// by hand.
						Array.Copy(o.code, Code, o.code.Length);
						Code[6] = 6;
						NotifyPropertyChanged("Code");
						Surplus = o.surplus;

						Array.Copy(o.access, Access, o.access.Length);
						NotifyPropertyChanged("Access");
					}
				}
				else if (memid == DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_POS0)
				{
					DORRETEC.SYS_DATA_INTERFACE.Pack_ZeroPos o = new DORRETEC.SYS_DATA_INTERFACE.Pack_ZeroPos();
					if (o.TryParse(infodata) == false)
					{
					}
					else
					{
						PosOffset = o.zero_pos;
						JogVelocity = o.jog_velocity;
					}
				}
			}
			#endregion
			#region OBJSYS_CMDNO.FLYADC_OBJ_INTERFACE
			else if (srcid == OBJSYS_CMDNO.FLYADC_OBJ_INTERFACE)
			{
				switch (memid)
				{
					case DORRETEC.FLYADC_OBJ_INTERFACE.PUSH_DATA.GETING_POS1_AD1:
						{
							DORRETEC.FLYADC_OBJ_INTERFACE.Pack_GetPos1AD1 o = new DORRETEC.FLYADC_OBJ_INTERFACE.Pack_GetPos1AD1();
							if (o.TryParse(infodata) == false) break;
							Position = o.pos;
							// A polled position only seeds an empty pool; timestamped pushes
							// supply the rest.
							mCreateGridAdv.AddPos_Default(Position, Now);
							if (CorrectADs != null)
							{
								// The AD correction gets the grid cell under the current position
								// and direction FIX.
								int r = Position / PosOfGrid;
								int[] ads = new int[] { o.ad };
								CorrectADs(Misc.DIRECTION.FIX, r, ads);
								o.ad = ads[0];
							}
							AD = o.ad;
						}
						break;
                    case DORRETEC.FLYADC_OBJ_INTERFACE.PUSH_DATA.GETING_POS2:
                        {
                            DORRETEC.FLYADC_OBJ_INTERFACE.Pack_GetPos2 o = new DORRETEC.FLYADC_OBJ_INTERFACE.Pack_GetPos2();
                            if (o.TryParse(infodata) == false) break;
                            Position2 = o.pos2;
                        }
                        break;
				}
			}
			#endregion
			#region OBJSYS_CMDNO.FLYIO_OBJ_INTERFACE
			else if (srcid == OBJSYS_CMDNO.FLYIO_OBJ_INTERFACE)
			{
				switch (memid)
				{
					case DORRETEC.FLYIO_OBJ_INTERFACE.PUSH_DATA.GETING_IO:
						{
							DORRETEC.FLYIO_OBJ_INTERFACE.Pack_GetIO o = new DORRETEC.FLYIO_OBJ_INTERFACE.Pack_GetIO();
							if (o.TryParse(infodata) == false) break;
							IStatus = o.istatus;
							OStatus = o.ostatus;
							// The status snapshot is timed with Now, the last time taken from a
							// push or the local clock.
							mCreateGridAdv.AddIStatus_Default(IStatus, Position, Now);
						}
						break;
				}
			}
			#endregion

			bShieldSetValueEx = false;
		}
		/// <summary>
		/// Handles subscribed pushes; versioned packets carry a device tick from version 2 on, and
		/// version 1 packets use the local clock.
		/// </summary>
		public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
		{
			bShieldSetValueEx = true;

			#region InfoID
			switch (infoid)
			{
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_POS1_2:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushPos1_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushPos1_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;
						// Version 1 carries no tick, so the sample is timed by the local clock.
						if (version == 1)
						{
							Position = o.pos1;
							mCreateGridAdv.AddPos(Position, DateTime.Now);
						}
						else if (version == 2)
						{
							Position = o.pos1;
							// Device ticks become local time, keeping pool times consistent across
							// push kinds.
							DateTime dt = mSysTick.ToDateTime(o.systick);
							Now = dt;
							mCreateGridAdv.AddPos(Position, dt);
						}
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_POS2_2:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushPos2_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushPos2_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;
						Position2 = o.pos2;
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_AD1:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushAD1 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushAD1();
						if (o.TryParse(infodata) == false) break;

						if (CorrectADs != null)
						{
							int r = Position / PosOfGrid;
							int[] ads = new int[] { o.AD };
							CorrectADs(Misc.DIRECTION.FIX, r, ads);
							o.AD = ads[0];
						}
						AD = o.AD;
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_IO_2:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushIO_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushIO_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;

						if (version == 1)
						{
							// Version 1 has no changed-bit field, so it is derived by XOR with the
							// previous status.
							var inchange = (ushort)(IStatus ^ o.istatus);
							IStatus = o.istatus;
							OStatus = o.ostatus;
							Now = DateTime.Now;
							mCreateGridAdv.AddIStatus(IStatus, Position, Now);

							if (IStatusChangedEvent != null)
							{
								IStatusChangedEvent(this, new IStatusChangedEventArgs(Now, IStatus, inchange, Position, Position2));
							}
						}
						else if (version == 2)
						{
							IStatus = o.istatus;
							OStatus = o.ostatus;
							DateTime dt = mSysTick.ToDateTime(o.systick);
							Now = dt;
							mCreateGridAdv.AddIStatus(IStatus, o.pos1, Now);
							if (IStatusChangedEvent != null)
							{
								IStatusChangedEvent(this, new IStatusChangedEventArgs(dt, o.istatus, o.inChange, o.pos1, o.pos2));
							}
						}
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_TGRID:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushTGrid_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushTGrid_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;

						bool hasInvalid = false;
						foreach (int dat in o.data)
						{
							// A sample with any bit above the low 16 set, negative values
							// included, lies outside 0..ADMax, and the whole batch is dropped.
							if ((dat >> 16) != 0)
							{
								hasInvalid = true;
								break;
							}
						}
						if (hasInvalid) break;

						DateTime dt = mSysTick.ToDateTime(o.systick);
						Now = dt;
						int[] datas = o.data;

						// Pool samples are timed ADLag ms earlier. They keep the raw values,
						// because the correction below edits the same array only after this call.
						mCreateGridAdv.AddAD(datas, dt - TimeSpan.FromMilliseconds(ADLag));

						// Any valid time-grid push resets the watchdog.
						noTGridCnt = 0;
						double spanms = 1.28;
						long spanticks = (long)(spanms * datas.Length * 10000);
						// The event start time is one spacing before the first sample: 100 samples
						// move it back 128 ms.
						dt -= TimeSpan.FromTicks(spanticks);
						if (TimeGridEvent != null)
						{
							if (CorrectADs != null)
							{
								// One grid cell, taken from the current position, is used to
								// correct the whole batch.
								if (PosOfGrid > 0)
								{
									int r = Position / PosOfGrid;
									int[] ads = new int[1];
									for (int i = 0; i < datas.Count(); i++)
									{
										ads[0] = datas[i];
										CorrectADs(Misc.DIRECTION.FIX, r, ads);
										datas[i] = ads[0];
									}
								}
							}
							TimeGridEvent(this, new TimeGridEventArgs(dt, TimeSpan.FromTicks((long)(spanms * 10 * 1000)), datas));
						}
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_STATUS:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushStatus_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushStatus_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;
						if (version == 2)
						{
							DriveOrder = o.order;
							DriveStatus = o.status;
							Marker = o.marker;
							DateTime dt = mSysTick.ToDateTime(o.systick);
							Now = dt;
						}
						else if (version == 1)
						{
							DriveOrder = o.order;
							DriveStatus = o.status;
						}
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_GRID_2:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushGrid_2 o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushGrid_2();
						int version;
						if (o.TryParse_version(infodata, out version) == false) break;

						// Version 2 carries its own time and marker; older packets use the local
						// clock and the current Marker.
						DateTime dt;
						int marker;
						if (version == 2)
						{
							dt = mSysTick.ToDateTime(o.systick);
							marker = o.marker;
						}
						else
						{
							dt = DateTime.Now;
							marker = Marker;
						}
						// A grid is marked only while GridAdvEvent has subscribers; the event is
						// raised later from AddAD once AD data covers dt.
						if (GridAdvEvent != null)
						{
							// Cell units become positions: grid_start 5 with 20 cells and
							// PosOfGrid 10 covers positions 50 to 249.
							mCreateGridAdv.MarkGrid(o.direction, o.grid_start * PosOfGrid, o.data.Length * PosOfGrid, marker, dt, (object s, GridAdvEventArgs e) =>
							{
								if (CorrectADs != null)
								{
									// Pooled ADs are raw, so each sample is corrected here using
									// the cell of its own interpolated position.
									for (int i = 0; i < e.dt_data.Count(); i++)
									{
										int[] ads = new int[] { e.dt_data[i].ad };
										CorrectADs(e.direction, e.dt_data[i].pos / PosOfGrid, ads);
										e.dt_data[i].ad = ads[0];
									}
								}
								GridAdvEvent(this, e);
							});
						}

						// Status ranges are reported now, from the statuses already pooled.
						mCreateGridAdv.NotifyGridIStatusEvent(o.direction, o.grid_start * PosOfGrid, o.data.Length * PosOfGrid, marker, dt);
						
						int i_fgl = 0;
						if (o.direction == Misc.DIRECTION.BACKWARD) i_fgl = 1;
						// A start beyond the stored grid skips the copy and GridEvent as well.
						if (o.grid_start >= fGrid.data[i_fgl].Length) break;

						int last_idx = o.data.Length + o.grid_start - 1;
						// Clipped to the grid: with 890 cells, grid_start 880 and 20 values, only
						// cells 880..889 are copied.
						if (last_idx >= fGrid.data[i_fgl].Length) last_idx = fGrid.data[i_fgl].Length - 1;
						int datalen = last_idx - o.grid_start + 1;
						Array.Copy(o.data, 0, fGrid.data[i_fgl], o.grid_start, datalen);
						// Cells on both sides of the received span are cleared, so the grid holds
						// only this pass.
						for (int i = 0; i < o.grid_start; i++)
						{
							fGrid.data[i_fgl][i] = MyBase.NULL_VALUE;
						}
						for (int i = last_idx + 1; i < fGrid.data[i_fgl].Length; i++)
						{
							fGrid.data[i_fgl][i] = MyBase.NULL_VALUE;
						}
						if (GridEvent != null)
						{
							// The packet array is corrected in place after its raw values were
							// copied into fGrid; GetGrid corrects stored values when read.
							if (CorrectADs != null) CorrectADs(o.direction, o.grid_start, o.data);
							GridEvent(this, new MiniGridEventArgs
							{
								direction = o.direction,
								grid_start = o.grid_start,
								posOfGrid = PosOfGrid,
								buf = o.data,
								marker = marker,
							});
						}
					}
					break;
				case DORRETEC.PUSH_DATA_INTERFACE.PUSH_GRID:
					{
						DORRETEC.PUSH_DATA_INTERFACE.Pack_PushGrid o = new DORRETEC.PUSH_DATA_INTERFACE.Pack_PushGrid();
						if (o.TryParse(infodata) == false) break;

						int i_fgl = 0;
						if (o.direction == Misc.DIRECTION.BACKWARD) i_fgl = 1;
						if (o.grid_start >= fGrid.data[i_fgl].Length) break;

						int last_idx = o.data.Length + o.grid_start - 1;
						if (last_idx >= fGrid.data[i_fgl].Length) last_idx = fGrid.data[i_fgl].Length - 1;
						int datalen = last_idx - o.grid_start + 1;

						Array.Copy(o.data, 0, fGrid.data[i_fgl], o.grid_start, datalen);

						// This older packet clears only below the span going backward and only
						// above it going forward.
						if (o.direction == Misc.DIRECTION.BACKWARD)
						{
							for (int i = 0; i < o.grid_start; i++)
							{
								fGrid.data[i_fgl][i] = MyBase.NULL_VALUE;
							}
						}
						else
						{
							for (int i = last_idx + 1; i < fGrid.data[i_fgl].Length; i++)
							{
								fGrid.data[i_fgl][i] = MyBase.NULL_VALUE;
							}
						}

						// The correction runs whether or not anyone subscribes to MiniGridEvent,
						// and the event uses the current Marker.
						if (CorrectADs != null) CorrectADs(o.direction, o.grid_start, o.data);
						if (MiniGridEvent != null)
						{
							MiniGridEvent(this, new MiniGridEventArgs
							{
								direction = o.direction,
								grid_start = o.grid_start,
								posOfGrid = PosOfGrid,
								buf = o.data,
								marker = Marker,
							});
						}
					}
					break;
			}
			#endregion
			bShieldSetValueEx = false;
		}
		#endregion
		#region Method

		/// <summary>
		/// Runs on every poll while connected and handles the timed tasks below.
		/// </summary>
		private void OnPoll()
		{
			#region DisConnect
			if (IsConnected == false)
			{
				return;
			}
			#endregion

			DateTime now = DateTime.Now;
			#region Surplus
			// 0xFFFF means Surplus is not counted down.
			if (Surplus != 0xFFFF)
			{
				if (dt_surplus == DateTime.MinValue)
				{
					// The first check is placed 40 minutes back, so the first decrement comes 20
					// minutes later and then one each hour.
					dt_surplus = now - TimeSpan.FromMinutes(40);
				}
				else if ((now - dt_surplus).TotalHours >= 1)
				{
					dt_surplus = now;
					if (Surplus > 0)
					{
						// Counted down locally and on the device together, and never below 0.
						Surplus--;
						this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.CALL_SURPLUS_SUB, null);
					}
				}
			}
			#endregion
			#region sysinfo_wait
			// A read of the system info, requested by SetAccess or InitArea, waits at least one
			// second after the request.
			if (sysinfo_wait.bNeedGet)
			{
				if ((now - sysinfo_wait.dt).TotalSeconds >= 1)
				{
					sysinfo_wait.bNeedGet = false;

					this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_INFO);
				}
			}
			#endregion
			#region driveman_wait
			if (DriveStatus == DRIVE_MAN_STATUS.RUNNING)
			{
				// Every 3 s while running, a position that has not changed since the last check
				// leads to a fresh read of the drive state.
				if ((now - driveman_wait.dt).TotalSeconds >= 3)
				{
					driveman_wait.Clear();

					if (Position == last_position)
					{
						this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.PUSH_DATA.GETING_STATE);
					}
					last_position = Position;
				}
			}
			#endregion
		}
		#endregion
		#endregion

		#region Property
        #region IsConnected
        protected bool isconnected;
        public bool IsConnected
        {
            get { return isconnected; }
            protected set { if (isconnected != value) { isconnected = value; NotifyPropertyChanged("IsConnected"); } }
        }
        #endregion
        #region ConnectCnt
        protected int connectcnt;
        public int ConnectCnt
        {
            get { return connectcnt; }
            protected set { if (connectcnt != value) { connectcnt = value; NotifyPropertyChanged("ConnectCnt"); } }
        }
        #endregion

		#region INotifyPropertyChanged 成员
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region PosLen
		protected int poslen = 8900;
		public int PosLen
		{
			get { return poslen; }
			set { if (poslen != value) { poslen = value; NotifyPropertyChanged("PosLen"); } }
		}
		#endregion //PosLen

		public void RuntoMin()
		{
			Runto(0);
		}
		public void RuntoMax()
		{
			Runto(PosLen);
		}

		#region LocalEP
		/// <summary>
		/// Default endpoint used until LocalEP is set.
		/// </summary>
		protected IPEndPoint localep = new IPEndPoint(IPAddress.Parse("192.168.251.10"), 20006);
		public IPEndPoint LocalEP
		{
			get { return localep; }
			set
			{
				// Null is ignored, and the endpoint is copied so later changes to the caller's
				// object do not affect it.
				if (value == null) return;
				if (object.Equals(localep, value) == false)
				{
					localep = new IPEndPoint(value.Address, value.Port);
					NotifyPropertyChanged("LocalEP");
				}
			}
		}
		#endregion //LocalEP

        #region Now
        protected DateTime now;
        public DateTime Now
        {
            get { return now; }
            set { if (now != value) { now = value; NotifyPropertyChanged("Now"); } }
        }
        #endregion

		#region Position
		protected int position;
		public int Position
		{
			get { return position; }
			set { if (position != value) { position = value; NotifyPropertyChanged("Position"); } }
		}
		#endregion //Position
		#region Speed
		protected int speed;
		public int Speed
		{
			get { return speed; }
			set { if (speed != value) { speed = value; NotifyPropertyChanged("Speed"); } }
		}
		#endregion //Speed
		#region AD

		protected int ad;
		public int AD
		{
			get { return ad; }
			set { if (ad != value) { ad = value; NotifyPropertyChanged("AD"); } }
		}
        /// <summary>
        /// Largest valid AD value; time-grid samples above it are rejected.
        /// </summary>
        public int ADMax
        {
            get { return 0xFFFF; }
        }
		#endregion //AD

		#region IStatus
		protected ushort uIStatus = 0xFFFF;
		public ushort IStatus
		{
			get { return uIStatus; }
			set { if (uIStatus != value) { uIStatus = value; NotifyPropertyChanged("IStatus"); } }
		}
		#endregion
		#region OStatus
		protected ushort uOStatus = 0;
		public ushort OStatus
		{
			get { return uOStatus; }
			set { if (uOStatus != value) { uOStatus = value; NotifyPropertyChanged("OStatus"); } }
		}
		#endregion
		/// <summary>
		/// Only bits 0 to 4 can be set; any other index is ignored.
		/// </summary>
		public void SetOutputBit(int index, bool is1)
		{
			if (index > 4) return;
			if (index < 0) return;
			if (is1)
			{
				// mask picks the output bit; to clear it the port value is the complement, which
				// has that bit at 0.
				SetOutput(
					(ushort)MyBase.BIT(index),
					(ushort)(MyBase.BIT(index)));
			}
			else
			{
				SetOutput(
					(ushort)MyBase.BIT(index),
					(ushort)~(MyBase.BIT(index)));
			}
		}
		public void SetOutput(ushort mask, ushort enable)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.FLYIO_OBJ_INTERFACE, ID, DORRETEC.FLYIO_OBJ_INTERFACE.CALL_OUTPORT, new DORRETEC.FLYIO_OBJ_INTERFACE.Pack_CallOutPort()
			{
				mask = mask,
				port = enable,
			}.ToBytes());
		}
		/// <summary>
		/// Replies come back through PushGetValue and fill the matching properties.
		/// </summary>
		public void UpdateParam()
		{
			this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_PARAM);
			this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_POS0);
			this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.PUSH_DATA.GETING_INFO);
			this.CurrObjSys.GetValueEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.PUSH_DATA.GETING_PARAM);
		}
		/// <summary>
		/// Sends the grid size, ratios and motor choice with fixed intervals and settings.
		/// </summary>
		public void SetSysParam(ushort posOfGrid,MOTORTYPE motortype, ushort ratio01, ushort ratio02)
		{
            // 0x0E has low bits 2 and 0x0D has low bits 1, matching the read-back mapping in
            // PushGetValue.
            byte enablebyte = 0x0E;
            if (motortype == MOTORTYPE.NULL) enablebyte = 0x0E;
            else if(motortype == MOTORTYPE.SERVO) enablebyte = 0x0E;
            else enablebyte = 0x0D;

			this.CurrObjSys.SetValueEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.SET_SYSPARAM, new DORRETEC.SYS_DATA_INTERFACE.Pack_SysParam()
			{
				posOfGrid = posOfGrid,
				ad1_interval = 1000,
				ad2_interval = 1000,
				push_interval = 100,
				func_setting = 0,
                func_enable = enablebyte,
				ratio01 = ratio01,
				ratio02 = ratio02,
            }.ToBytes());
		}
        #region MotorType
        protected MOTORTYPE motortype = MOTORTYPE.SERVO;
        public MOTORTYPE MotorType
        {
            get { return motortype; }
            set { if (motortype != value) { motortype = value; NotifyPropertyChanged("MotorType"); } }
        }
        #endregion
		#region PosOfGrid
        protected ushort posofgrid;
        public ushort PosOfGrid
        {
            get { return posofgrid; }
            set { if (posofgrid != value) { posofgrid = value; NotifyPropertyChanged("PosOfGrid"); } }
        }
		#endregion
		#region Ratio01
        protected ushort ratio01 = 0;
        public ushort Ratio01
        {
            get { return ratio01; }
            set { if (ratio01 != value) { ratio01 = value; NotifyPropertyChanged("Ratio01"); NotifyPropertyChanged("Speed1Scale"); } }
        }
		#endregion
		#region Ratio02
        protected ushort ratio02 = 0;
        public ushort Ratio02
        {
            get { return ratio02; }
            set { if (ratio02 != value) { ratio02 = value; NotifyPropertyChanged("Ratio02"); NotifyPropertyChanged("Speed1Scale"); } }
        }
        #endregion
        #region Speed1Scale
        /// <summary>
        /// Ratio02 over Ratio01 as a double: the defaults 1 and 4 give 0.25, and a Ratio01 of 0
        /// gives infinity or NaN, not an exception. The ratio setters raise its change notice.
        /// </summary>
        public double Speed1Scale
        {
            get { return 1.0d * Ratio02 / Ratio01; }
        }
        #endregion
		#region PosOffset
        protected short posoffset;
        public short PosOffset
        {
            get { return posoffset; }
            set { if (posoffset != value) { posoffset = value; NotifyPropertyChanged("PosOffset"); } }
        }
		#endregion
		#region JogVelocity
        protected uint jogvelocity;
        public uint JogVelocity
        {
            get { return jogvelocity; }
            set { if (jogvelocity != value) { jogvelocity = value; NotifyPropertyChanged("JogVelocity"); } }
        }
		#endregion

		/// <summary>
		/// uint.MaxValue marks values to leave unchanged in SetPosParam.
		/// </summary>
		public void SetVelocity(uint velocity)
		{
			SetPosParam(velocity, uint.MaxValue, uint.MaxValue, uint.MaxValue,uint.MaxValue,uint.MaxValue);
		}
		/// <summary>
		/// Each argument other than uint.MaxValue updates its property, shielded so the handler
		/// does not schedule another write. The packet gets every argument as passed, sentinels
		/// included.
		/// </summary>
		public void SetPosParam(uint velocity, uint sv, uint atime, uint dtime, uint hspeed1, uint hspeed2)
		{
			bShieldSetValueEx = true;
			if (velocity != uint.MaxValue) Velocity = velocity;
			if (sv != uint.MaxValue) SVelocity = sv;
			if (atime != uint.MaxValue) ATime = atime;
			if (dtime != uint.MaxValue) DTime = dtime;
			if (hspeed1 != uint.MaxValue) HVelocity1 = hspeed1;
			if (hspeed2 != uint.MaxValue) HVelocity2 = hspeed2;
			bShieldSetValueEx = false;

			this.CurrObjSys.SetValueEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.SET_DRIVEPARAM, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_DriveParam()
			{
				Velocity = velocity,
				SV = sv,
				ATime = atime,
				DTime = dtime,
				hspeed1= hspeed1,
                hspeed2 = hspeed2,
            }.ToBytes());
		}
		#region Velocity
        protected uint velocity;
        public uint Velocity
        {
            get { return velocity; }
            set { if (velocity != value) { velocity = value; NotifyPropertyChanged("Velocity"); } }
        }
		#endregion
		#region SVelocity
        protected uint svelocity = 0;
        public uint SVelocity
        {
            get { return svelocity; }
            set { if (svelocity != value) { svelocity = value; NotifyPropertyChanged("SVelocity"); } }
        }
		#endregion
		#region ATime
        protected uint atime;
        public uint ATime
        {
            get { return atime; }
            set { if (atime != value) { atime = value; NotifyPropertyChanged("ATime"); } }
        }
		#endregion
		#region DTime
        protected uint dtime;
        public uint DTime
        {
            get { return dtime; }
            set { if (dtime != value) { dtime = value; NotifyPropertyChanged("DTime"); } }
        }
        #endregion
        #region HVelocity1
        protected uint hvelocity1;
        public uint HVelocity1
        {
            get { return hvelocity1; }
            set { if (hvelocity1 != value) { hvelocity1 = value; NotifyPropertyChanged("HVelocity1"); } }
        }
        #endregion
        #region HVelocity2
        protected uint hvelocity2;
        public uint HVelocity2
        {
            get { return hvelocity2; }
            set { if (hvelocity2 != value) { hvelocity2 = value; NotifyPropertyChanged("HVelocity2"); } }
        }
        #endregion
        #region AreaStatus
        protected AREA_STATUS areastatus;
        public AREA_STATUS AreaStatus
        {
            get { return areastatus; }
            set { if (areastatus != value) { areastatus = value; NotifyPropertyChanged("AreaStatus"); } }
        }
        #endregion
        #region AreaRet
        protected AREA_ERR arearet;
        public AREA_ERR AreaRet
        {
            get { return arearet; }
            set { if (arearet != value) { arearet = value; NotifyPropertyChanged("AreaRet"); } }
        }
        #endregion
        #region Code
        protected byte[] code = new byte[7];
        public byte[] Code
        {
            get { return code; }
        }
        #endregion
        #region Surplus
        protected int surplus = 0xFFFF;
        public int Surplus
        {
            get { return surplus; }
            set { if (surplus != value) { surplus = value; NotifyPropertyChanged("Surplus"); } }
        }
        #endregion
        #region Access
        protected byte[] access = new byte[8];
        public byte[] Access
        {
            get { return access; }
        }
        #endregion

		/// <summary>
		/// The system info is read again one second later through sysinfo_wait.
		/// </summary>
		public void SetAccess(byte[] access)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.CALL_ACCESS, access);

			sysinfo_wait.bNeedGet = true;
			sysinfo_wait.dt = DateTime.Now;
		}
		public void InitArea()
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.SYS_DATA_INTERFACE, ID, DORRETEC.SYS_DATA_INTERFACE.CALL_INIT, new DORRETEC.SYS_DATA_INTERFACE.Pack_Init().ToBytes());

			sysinfo_wait.bNeedGet = true;
			sysinfo_wait.dt = DateTime.Now;
		}
		/// <summary>
		/// Copies grid_len cells from grid_start in the chosen direction. With GridSmooth above 0,
		/// each cell is the integer average of the valid cells within ±GridSmooth: with GridSmooth
		/// 1, the values 10, NULL, 30 give 20 in the middle. A window with no valid cell yields
		/// NULL_VALUE.
		/// </summary>
		public void GetGrid(Misc.DIRECTION direction, int grid_start, int grid_len, out int[] dat)
		{
			int ii = 0;
			if (direction == Misc.DIRECTION.BACKWARD) ii = 1;

			dat = new int[grid_len];

			for (int i = 0; i < dat.Length; i++)
			{
				int idx = grid_start + i;
				// Cells past the stored grid stay 0, the array default.
				if (idx >= fGrid.data[ii].Length) break;
				if (GridSmooth > 0)
				{
					int sum = 0;
					int cnt = 0;
					for (int j = 0; j < GridSmooth * 2 + 1; j++)
					{
						int ll = idx - GridSmooth + j;
						if (ll < 0) continue;
						if (ll >= fGrid.data[ii].Length) continue;
						if (MyBase.ISVALIDATA(fGrid.data[ii][ll]))
						{
							sum += fGrid.data[ii][ll];
							cnt++;
						}
					}
					if (cnt > 0) dat[i] = sum / cnt; else dat[i] = MyBase.NULL_VALUE;
				}
				else
				{
					dat[i] = fGrid.data[ii][idx];
				}
			}
			// The returned copy is corrected; fGrid keeps the raw values.
			if (CorrectADs != null) CorrectADs(direction, grid_start, dat);
		}
		public void GetGrid(Misc.DIRECTION direction, out int[] dat)
		{
			// Both directions have the same length, so data[0] sets the length for either one.
			GetGrid(direction, 0, fGrid.data[0].Length, out dat);
		}
		public event TimeGridEventHandler TimeGridEvent;
		public event MiniGridEventHandler MiniGridEvent;
		public event MiniGridEventHandler GridEvent;		
		public event IStatusChangedEventHandler IStatusChangedEvent;
		/// <summary>
		/// Each order below goes through Drive, which also restarts the 3 s state check.
		/// </summary>
		public void Runto(int to)
		{
			Drive(DRIVE_MAN_ORDER.RUNTO, to);
		}
		public void Origin()
		{
			Drive(DRIVE_MAN_ORDER.ORIGIN);
		}
		public void Stop()
		{
			Drive(DRIVE_MAN_ORDER.STOP);
		}
		public void Backward()
		{
			Drive(DRIVE_MAN_ORDER.BACKWORD);
		}
		public void Forward()
		{
			Drive(DRIVE_MAN_ORDER.FORWORD);
		}
		#region DriveOrder
		protected DRIVE_MAN_ORDER driveorder = DRIVE_MAN_ORDER.IDLE;
		public DRIVE_MAN_ORDER DriveOrder
		{
			get { return driveorder; }
			set { if (driveorder != value) { driveorder = value; NotifyPropertyChanged("DriveOrder"); } }
		}
		#endregion
		#region DriveStatus
		protected DRIVE_MAN_STATUS drivestatus = DRIVE_MAN_STATUS.STOP;
		public DRIVE_MAN_STATUS DriveStatus
		{
			get { return drivestatus; }
			set { if (drivestatus != value) { drivestatus = value; NotifyPropertyChanged("DriveStatus"); } }
		}
		#endregion
		#region Drive
		private void Drive(DRIVE_MAN_ORDER order, object param)
		{
			switch (order)
			{
				case DRIVE_MAN_ORDER.RUNTO:
					{
						int to = (int)param;
						// Already at the target, no command is sent and the status becomes STOP at
						// once, which sets IsFinish.
						if (Position == to)
						{
							DriveStatus = DRIVE_MAN_STATUS.STOP;
						}
						else
						{
							DriveStatus = DRIVE_MAN_STATUS.RUNNING;
							this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_CallRunto()
							{
								to = to,
							}.ToBytes());
						}
					}
					break;
				case DRIVE_MAN_ORDER.BACKWORD:
				case DRIVE_MAN_ORDER.FORWORD:
				case DRIVE_MAN_ORDER.ORIGIN:
				case DRIVE_MAN_ORDER.STOP:
					// Marked RUNNING before the device confirms, STOP orders included; a later
					// status push or the 3 s check corrects it.
					DriveStatus = DRIVE_MAN_STATUS.RUNNING;
					this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_CallPXX()
					{
						order = order,
					}.ToBytes());
					break;
				// SYNC does not change DriveStatus; a non-null param is the second position sent
				// with the start.
				case DRIVE_MAN_ORDER.SYNC:
					if (param != null)
					{
						this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncBeginWithPos2()
						{
							pos2 = (int)param,
						}.ToBytes());
					}
					else
					{
						this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncBegin().ToBytes());
					}
					break;
			}
			// Restarts the 3 s window of the running-state check after each order.
			driveman_wait.Clear();
		}
		private void Drive(DRIVE_MAN_ORDER order)
		{
			Drive(order, null);
		}
		#endregion
		#endregion

		#region Property
		#region Pos1LCShift
        protected int pos1lcshift = 0;
        public int Pos1LCShift
        {
            get { return pos1lcshift; }
            set { if (pos1lcshift != value) { pos1lcshift = value; NotifyPropertyChanged("Pos1LCShift"); } }
        }
		#endregion
		#region Speed2
        protected int speed2 = 0;
        public int Speed2
        {
            get { return speed2; }
            protected set { if (speed2 != value) { speed2 = value; NotifyPropertyChanged("Speed2"); } }
        }
		#endregion
		#region Position2
        public int Position2
        {
            get { return position2; }
            set { if (position2 != value) { position2 = value; NotifyPropertyChanged("Position2"); } }
        }
		#endregion
        public void SetPos2Offset(int offset)
        {
            this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_Pos2Shift()
            {
                pos2_shift = offset,
            }.ToBytes());
        }
        #region Pos2Comp
        protected float pos2comp = 1.0f;
        public float Pos2Comp
        {
            get { return pos2comp; }
            set { if (pos2comp != value) { pos2comp = value; NotifyPropertyChanged("Pos2Comp"); } }
        }
        #endregion
		/// <summary>
		/// LastPos2At01 records the last value sent; the device does not confirm it.
		/// </summary>
		public void SetPos2At01(int pos2, bool immediately)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_Pos2_01
			{
				pos2 = pos2,
				immediately = immediately,
			}.ToBytes());
			LastPos2At01 = pos2;
		}
		/// <summary>
		/// IsSync is a local flag only and is not read back from the device.
		/// </summary>
		public void SyncBegin(int pos2)
		{
			Drive(DRIVE_MAN_ORDER.SYNC, pos2);
			IsSync = true;
		}
		public void SyncBegin()
		{
			Drive(DRIVE_MAN_ORDER.SYNC);
			IsSync = true;
		}
		public void SyncEnd()
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncEnd().ToBytes());
			IsSync = false;
		}
		public void SyncClear()
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncClear().ToBytes());
			SyncOrders.Clear();
		}
		public void SyncPos2Clear()
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncPos2Clear().ToBytes());
		}
		#region Marker
		protected int marker;
		public int Marker
		{
			get { return marker; }
			protected set { if (marker != value) { marker = value; NotifyPropertyChanged("Marker"); } }
		}
		#endregion
		#region IsSync
		protected bool issync = false;
		public bool IsSync
		{
			get { return issync; }
			set { if (issync != value) { issync = value; NotifyPropertyChanged("IsSync"); } }
		}
		#endregion
		#region LastPos2At01
		protected int lastpos2at01 = 0;
		public int LastPos2At01
		{
			get { return lastpos2at01; }
			protected set { if (lastpos2at01 != value) { lastpos2at01 = value; NotifyPropertyChanged("LastPos2At01"); } }
		}
		#endregion
		protected ObservableCollection<SyncOrder> syncorders = new ObservableCollection<SyncOrder>();
		public ObservableCollection<SyncOrder> SyncOrders
		{
			get { return syncorders; }
		}
		#region IsFinish
		protected bool isfinish;
		public bool IsFinish
		{
			get { return isfinish; }
			set { if (isfinish != value) { isfinish = value; NotifyPropertyChanged("IsFinish"); } }
		}
		#endregion//IsFinish
		/// <summary>
		/// Each Sync command is sent to the device and mirrored in SyncOrders; the Marker handler
		/// later marks orders Doing and Finish as markers arrive.
		/// </summary>
		public void SyncRunAtLC(int pos2_begin, int pos2_end, int pos1lc, bool hasDataGrid, int marker)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncRunAtLC()
			{
				pos2_begin = pos2_begin,
				pos2_end = pos2_end,
				pos1lc = pos1lc,
				hasDataGrid = hasDataGrid,
				marker = marker,
			}.ToBytes());
			SyncOrders.Add(new SyncOrder_SyncRunAtLC
			{
				Pos2Begin = pos2_begin,
				Pos2End =pos2_end,
				Pos1LC = pos1lc,
				HasDataGrid = hasDataGrid,
				Marker = marker,
			});
		}
		public void SyncOrigin(int marker)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncOrigin()
			{
				marker = marker,
			}.ToBytes());
			SyncOrders.Add(new SyncOrder_SyncOrigin
			{
				Marker = marker,
			});
		}
		public void SyncRunTo(int pos1,uint velocity, bool hasDataGrid, int marker)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncRunto()
			{ 
				pos1 = pos1,
				velocity =velocity,
				hasDataGrid = hasDataGrid,
				marker = marker
			}.ToBytes());
			SyncOrders.Add(new SyncOrder_SyncRunTo
			{
				Pos1 = pos1,
				Velocity = velocity,
				HasDataGrid = hasDataGrid,
				Marker = marker
			});
		}
		public void SyncRunToLC(int pos1lc, uint velocity,bool hasDataGrid, int marker)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncRuntoLC()
			{ 
				pos1 = pos1lc,
				velocity = velocity,
				hasDataGrid = hasDataGrid,
				marker = marker
			}.ToBytes());
			SyncOrders.Add(new SyncOrder_SyncRunToLC
			{
				Pos1 = pos1lc,
				Velocity = velocity,
				HasDataGrid = hasDataGrid,
				Marker = marker
			});
		}
		public void SyncWait(int ms, int marker)
		{
			this.CurrObjSys.CallFunctionEx(conn, OBJSYS_CMDNO.DRIVE_MAN_INTERFACE, ID, DORRETEC.DRIVE_MAN_INTERFACE.CALL_PXX, new DORRETEC.DRIVE_MAN_INTERFACE.Pack_SyncWait()
			{
				ms = ms,
				marker = marker,
			}.ToBytes());
			SyncOrders.Add(new SyncOrder_SyncWait
			{
				MS = ms,
				Marker=marker,
			});
		}
		#endregion
		#region CorrectADs
		/// <summary>
		/// Called with a direction, a starting grid cell and an array whose values it corrects in
		/// place.
		/// </summary>
		public CorrectADsHandler CorrectADs { get; set; }
		#endregion
		#region ADLag
		private int adlag = 0;
		/// <summary>
		/// Milliseconds subtracted from time-grid times before AD samples enter the pool.
		/// </summary>
		public int ADLag
		{
			get { return adlag; }
			set { if (adlag != value) { adlag = value; NotifyPropertyChanged("ADLag"); } }
		}
		#endregion
		public event GridAdvEventHandler GridAdvEvent;
		/// <summary>
		/// Bins time-ordered samples into pos_len slots by pos - pos_start. A run of consecutive
		/// samples in one slot becomes one unit: integer mean of the ADs, time halfway between
		/// first and last, and status bits ANDed so a bit stays set only if every sample had it.
		/// Samples at 102 with AD 10 at 0 ms and 20 at 4 ms, with pos_start 100, give slot 2 an AD
		/// of 15 at 2 ms. A later run in the same slot replaces the earlier one, and slots never
		/// hit stay null.
		/// </summary>
		public static GridAdvUnit[] TimeUnit2PosUnit(Misc.DIRECTION direction ,int pos_start, int pos_len, List<GridAdvUnit> dt_data)
		{
			GridAdvUnit[] ret = new GridAdvUnit[pos_len];
			int sum = 0;
			int cnt = 0;
			int posLast = -1;
			DateTime dtfirst = DateTime.MinValue;
			DateTime dtlast = DateTime.MinValue;
			ushort istatus = 0xFF;

			for (int i = 0; i < dt_data.Count(); i++)
			{
				int posNow = dt_data[i].pos - pos_start;
				// A sample outside the span closes the current run and starts no new one.
				if (posNow < 0 ||  posNow >= pos_len)
				{
					if (cnt > 0)
					{
						GridAdvUnit o = new GridAdvUnit();
						o.dt = dtfirst.AddTicks((dtlast - dtfirst).Ticks / 2);
						o.ad = sum / cnt;
						o.pos = posLast + pos_start;
						o.istatus = istatus;
						ret[posLast] = o;
					}
					sum = 0;
					cnt = 0;
					istatus = 0xFF;
					posLast = -1;
					dtfirst = DateTime.MinValue;
					dtlast = DateTime.MinValue;
					continue;
				}
				if (posLast == posNow)
				{
					sum += dt_data[i].ad;
					cnt++;
					istatus = (ushort)(istatus & dt_data[i].istatus);
					dtlast = dt_data[i].dt;
				}
				else
				{
					if (posLast != -1)
					{
						GridAdvUnit o = new GridAdvUnit();
						o.dt = dtfirst.AddTicks((dtlast - dtfirst).Ticks / 2);
						o.ad = sum / cnt;
						o.pos = posLast + pos_start;
						o.istatus = istatus;
						ret[posLast] = o;
					}
					posLast = posNow;
					dtfirst = dt_data[i].dt;
					dtlast = dt_data[i].dt;
					sum = dt_data[i].ad;
					cnt = 1;
					istatus = dt_data[i].istatus;
				}
			}
			// Stores the run that was still open when the samples ran out.
			if (posLast != -1)
			{
				GridAdvUnit o = new GridAdvUnit();
				o.dt = dtfirst.AddTicks((dtlast - dtfirst).Ticks / 2);
				o.ad = sum / cnt;
				o.pos = posLast + pos_start;
				o.istatus = istatus;
				ret[posLast] = o;
			}
			return ret;
		}

		#region CreateGridAdv

		TSysTick mSysTick = new TSysTick();
		/// <summary>
		/// Maps the device's millisecond tick to local time. The first tick after creation or Reset
		/// is anchored to DateTime.Now, and later ticks advance the anchor by their difference: a
		/// tick of 5040 after 5000 adds 40 ms. A jump of more than 10000 ticks either way anchors
		/// to the clock again.
		/// </summary>
		class TSysTick
		{
			int systick_1st = 0;
			DateTime dt_1st = DateTime.MinValue;
			int systick_last = 0;
			public void Reset()
			{
				dt_1st = DateTime.MinValue;
			}
			public DateTime ToDateTime(int systick)
			{
				if (dt_1st == DateTime.MinValue)
				{
					dt_1st = DateTime.Now;
					systick_1st = systick;
					systick_last = systick;
					return dt_1st;
				}
				else
				{
					if (Math.Abs(systick - systick_last) > 10000)
					{
						dt_1st = DateTime.Now;
						systick_1st = systick;
						systick_last = systick;
						return dt_1st;
					}
					else
					{
						int spent = systick - systick_1st;
						systick_last = systick;
						// Small backward steps move time back, which makes the pools clear
						// themselves on the next sample.
						DateTime dt = dt_1st.AddMilliseconds(spent);
						systick_1st = systick;
						dt_1st = dt;
						return dt;
					}
				}
			}
		}

		/// <summary>
		/// Position at the previous 3 s check in OnPoll; MinValue means no check has run yet.
		/// </summary>
		int last_position = int.MinValue;

		CreateGridAdv mCreateGridAdv = new CreateGridAdv();
		#endregion

		#region GridIStatusEvent
		/// <summary>
		/// Handlers receive the 0 and 1 ranges of input bit istatus_no, counted from 1, after each
		/// PUSH_GRID_2.
		/// </summary>
		public void GridIStatusEventAdd(int istatus_no, GridIStatusEventHander func)
		{
			mCreateGridAdv.GridIStatusEventAdd(istatus_no, func);
		}
		public void GridIStatusEventDel(int istatus_no, GridIStatusEventHander func)
		{
			mCreateGridAdv.GridIStatusEventDel(istatus_no, func);
		}
		#endregion
	}
}
