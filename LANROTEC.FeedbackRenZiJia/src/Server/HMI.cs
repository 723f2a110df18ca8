/*
 * Keeps the values the operator panel can see in a register bank that a Modbus TCP server reads
 * and writes, so the panel and local code share one store. Property getters read that bank, and
 * setters write into it and raise PropertyChanged only when the value really changes. Writes from
 * the panel come back through the RegChanged handler, which uses the rpn table to notify the
 * properties they touch. A poll callback, registered in the constructor, turns the time since the
 * server's last traffic into Errno.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using FObjBase;
using LANROTEC.ModbusModule;

namespace LANROTEC.FeedbackRenZiJia.Server
{
    /// <summary>
    /// Exposes heater outputs, currents and flags to an operator panel as Modbus TCP coils and
    /// holding registers, and raises property changes when the panel writes them.
    /// </summary>
    public class HMI : IPLCLink , INotifyPropertyChanged
    {
        /// <summary>
        /// Serves mPLCRegs on the constructor's port; OnPoll reads its LastCommDT.
        /// </summary>
        ServerTCP modbusserver;
        /// <summary>
        /// Shared by the server and every register-backed property, so a panel write and a local
        /// set change the same value.
        /// </summary>
        PLCRegister mPLCRegs;

        /// <summary>
        /// Coil addresses; must match the entries in RegToPropertyNameInit.
        /// </summary>
        const int ADDR_M_HasElectricCurrent = 0;
        const int ADDR_M_HasFan = 1;

        /// <summary>
        /// Holding register addresses; like the coils, each must match its rpn entry or panel
        /// writes to it raise no notification.
        /// </summary>
        const int ADDR_D_ChannelCnt = 0;
        const int ADDR_D_HeatUpdate = 1;
        const int ADDR_D_CurrUpdate = 2;
        /// <summary>
        /// Heater outputs start at holding register 100 and currents at 300, so up to 200 channels
        /// fit before they overlap.
        /// </summary>
        const int ADDR_D_Heats = 100;
        const int ADDR_D_Currs = 300;

        /// <summary>
        /// One mapping entry: a register type with a start address and length, which IsCover tests
        /// against a changed range, and the property to notify.
        /// </summary>
        class RegToPropertyName
        {
            public PLCRegister.RegChangedEventArgs.REG_TYPE type;
            public int addr;
            public int len;
            public string propertyName;
            public RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE type, int addr, int len, string propertyName)
            {
                this.type = type;
                this.addr = addr;
                this.len = len;
                this.propertyName = propertyName;
            }
        }
        /// <summary>
        /// Only the five scalar properties are listed, so panel writes to the heat or current
        /// blocks raise no PropertyChanged.
        /// </summary>
        List<RegToPropertyName> rpn = new List<RegToPropertyName>();

        /// <summary>
        /// Starts at -1, so the panel counts as absent until a poll sees recent traffic.
        /// </summary>
        int errno = -1;

        public HMI(ushort port)
        {
            mPLCRegs = new PLCRegister(3, 600);
            // The handler and the rpn table are set up before the server is created, so no panel
            // write can arrive before it can be mapped.
            mPLCRegs.RegChanged += mPLCRegs_RegChanged;
            RegToPropertyNameInit();
            modbusserver = new ServerTCP(mPLCRegs, port);

            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, this.OnPoll);
        }


        void mPLCRegs_RegChanged(object sender, PLCRegister.RegChangedEventArgs e)
        {
            // Maps a written register range back to every property it covers, so panel writes
            // raise the same notifications as local sets.
            var s = rpn.Where(_r => _r.type == e.RegType && e.IsCover(_r.addr, _r.len)).Select(_r => _r.propertyName);
            // Example: a panel write of the single coil at address 1 matches only the HasFan
            // entry, so only HasFan is notified.
            if (s.Count() > 0)
            {
                foreach (string propertyname in s) NotifyPropertyChanged(propertyname);
            }
        }

        void RegToPropertyNameInit()
        {
            rpn.Add(new RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE.Coil, ADDR_M_HasElectricCurrent, 1, "HasElectricity"));
            rpn.Add(new RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE.Coil, ADDR_M_HasFan, 1, "HasFan"));
            rpn.Add(new RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE.HoldRegister, ADDR_D_ChannelCnt, 1, "ChannelCnt"));
            rpn.Add(new RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE.HoldRegister, ADDR_D_HeatUpdate, 1, "HeatUpdate"));
            rpn.Add(new RegToPropertyName(PLCRegister.RegChangedEventArgs.REG_TYPE.HoldRegister, ADDR_D_CurrUpdate, 1, "CurrUpdate"));
        }

        #region Command

        /// <summary>
        /// Errno is -1 when the panel has not communicated for more than 3 seconds, otherwise 0.
        /// </summary>
        public void OnPoll() 
        {
            // Example: last traffic 2.5 s ago gives 0, 3.5 s gives -1, and exactly 3 s gives 0
            // because the test is strictly greater.
            if (DateTime.Now.Subtract(modbusserver.LastCommDT).TotalSeconds > 3)
            {
                this.Errno = -1;
            }
            else
            {
                this.Errno = 0;
            }
        }

        #endregion
        #region notify
        public int Errno
        {
            get { return errno; }
            set
            {
                // Polls repeat the same value, so comparing first keeps steady states from raising
                // an event every poll.
                if (errno != value)
                {
                    errno = value;
                    NotifyPropertyChanged("Errno");
                }
            }
        }

        int retcode = 0;
        /// <summary>
        /// Held in a field rather than the register bank, so this value is not visible over Modbus.
        /// </summary>
        public int RetCode
        {
            get { return retcode; }
            set
            {
                if (retcode != value)
                {
                    retcode = value;
                    NotifyPropertyChanged("RetCode");
                }
            }
        }

        public bool HasElectricity
        {
            get { return mPLCRegs.GetBool(ADDR_M_HasElectricCurrent); }
            set
            {
                // Compares with the coil's current value, so setting the same value writes nothing
                // and raises no event.
                if (HasElectricity != value)
                {
                    mPLCRegs.SetBool(ADDR_M_HasElectricCurrent, value);
                    NotifyPropertyChanged("HasElectricity");
                }
            }
        }

        public bool HasFan
        {
            get { return mPLCRegs.GetBool(ADDR_M_HasFan); }
            set
            {
                if (HasFan != value)
                {
                    mPLCRegs.SetBool(ADDR_M_HasFan, value);
                    NotifyPropertyChanged("HasFan");
                }
            }
        }

        public ushort ChannelCnt
        {
            get { return mPLCRegs.GetUInt16(ADDR_D_ChannelCnt); }
            set
            {
                if (ChannelCnt != value)
                {
                    // Written as-is; nothing here checks it against the 200 channels that fit
                    // between the heat and current blocks.
                    mPLCRegs.SetUInt16(ADDR_D_ChannelCnt, value);
                    NotifyPropertyChanged("ChannelCnt");
                }
            }
        }

        public ushort HeatUpdate
        {
            get { return mPLCRegs.GetUInt16(ADDR_D_HeatUpdate); }
            set
            {
                if (HeatUpdate != value)
                {
                    mPLCRegs.SetUInt16(ADDR_D_HeatUpdate, value);
                    NotifyPropertyChanged("HeatUpdate");
                }
            }
        }

        public ushort CurrUpdate
        {
            get { return mPLCRegs.GetUInt16(ADDR_D_CurrUpdate); }
            set
            {
                if (CurrUpdate != value)
                {
                    mPLCRegs.SetUInt16(ADDR_D_CurrUpdate, value);
                    NotifyPropertyChanged("CurrUpdate");
                }
            }
        }

        /// <summary>
        /// No range check: idx is added to ADDR_D_Heats directly and must stay within the register
        /// block.
        /// </summary>
        public void SetHeat(int idx, ushort value)
        {
            mPLCRegs.SetUInt16(ADDR_D_Heats + idx, value);
        }
        public ushort GetCurr(int idx)
        {
            // Example: idx 5 reads holding register 305, the value the panel last wrote there.
            return mPLCRegs.GetUInt16(ADDR_D_Currs + idx);
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called both by local setters and by the RegChanged handler.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }
}
