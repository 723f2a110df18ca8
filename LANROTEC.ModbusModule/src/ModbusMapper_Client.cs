/*
 * Keeps the inherited Modbus map in step with one remote server through a ClientTCP. One poll
 * callback starts a pass every UpdateInterval milliseconds, and NextPlan then walks the plan lists
 * of the out-coil, in-coil, input-register and holding-register areas in that order. A second poll
 * callback, running every 10 ms, sends the current plan as a 01 or 03 read; that read's callback
 * stores the data and advances to the next plan. The same 10 ms callback first sends one queued
 * write, which SetNameData fills for coils and holding registers. The fields ps, p_doing and
 * update_doing carry the pass across these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;

namespace LANROTEC.ModbusModule
{
    /// <summary>
    /// 主要做了派生，派生的主要目的在于方便通讯模块将ModbusMapper 转为TCP客户端或者TCP服务器
    /// 该类是一个TCP客户端，只能连接到一个对端，客户端对应一个MapperTCPClient
    /// 应该考虑的功能点：
    /// 0、甚至一个Modbus MAP 可同时连接多个服务器，或者说一个MAP可以裂变成多个
    /// 1、后台更新时要不要组包？为了效率应该组包，并发事务
    /// 2、部分功能1 的具体实施（多个服务器对端时采用多个Client 还是单个Client 对应多个Modbus服务器）
    /// 3、通讯部分出错的处理及表达方法
    /// 4、后台更新采用全速更新的方法会不会导致对端处理不过来，丢包等情况发生。
    /// 5、是否进一步区分数据源为后台数据还是前端数据
    /// </summary>
    public class ModbusMapper_Client : ModbusMapper,INotifyPropertyChanged
    {
        /// <summary>
        /// Set from the stopwatch each time a pass starts, so it measures start to start and is
        /// never below UpdateInterval. With 200 ms and a pass lasting 350 ms, the next start is
        /// seen at the first poll after 350 ms, and that elapsed time is stored.
        /// </summary>
        TimeSpan actUpdateInterval;          //实际走一遍MAP表所花时间
        public TimeSpan ActUpdateInterval
        { 
            get { return actUpdateInterval; } 
            protected set 
            {
                if (actUpdateInterval != value)
                {
                    actUpdateInterval = value;
                    NotifyPropertyChanged("ActUpdateInterval");
                }
            }
        }

        public ClientTCP mclient;
        /// <summary>
        /// Minimum milliseconds between pass starts. A pass still running when this elapses delays
        /// the next pass rather than overlapping it.
        /// </summary>
        public int UpdateInterval = 200;
        Stopwatch mStopwatch = new Stopwatch();
        public ModbusMapper_Client(ClientTCP clienttcp)
        {
            mclient = clienttcp;

            // The first registration uses the poll module's default settings; the second runs the
            // write-and-request step every 10 ms.
            FObjBase.PollModule.Current.Poll_Config(OnPoll_update);
            FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.ADD,OnPoll_update_write, TimeSpan.FromMilliseconds(10));
            mclient.PropertyChanged += Mclient_PropertyChanged;
            mclient.ErrorEvent += Mclient_ErrorEvent;
        }

        /// <summary>
        /// An exception reply drops the transaction without its callback, so the plan is ended
        /// here and the pass goes on to the next one.
        /// </summary>
        private void Mclient_ErrorEvent(Pack_Proto p)
        {
            // Checked so that an exception arriving while no read is in flight leaves the pass
            // untouched.
            if (p_doing != null && p_doing.isDoing)
            {
                p_doing.isDoing = false;
                p_doing.isFinish = true;
                NextPlan();
            }
        }
        public override string ToString()
        {
            return mclient.ToString();
        }
        private void Mclient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected") 
            {
                // Only the change to connected resets the pass. Plan lists are cleared, p_doing
                // and update_doing drop, and the stopped stopwatch makes OnPoll_update restart
                // timing, so the first pass begins one UpdateInterval after connecting.
                if (mclient.IsConnected)
                {
                    out_coils.ClearPlanState();            //整个列表Reset
                    inputRegs.ClearPlanState();
                    in_coils.ClearPlanState();
                    holdingRegs.ClearPlanState();

                    p_doing = null;
                    update_doing = false;
                    mStopwatch.Stop();
                }
            }
        }

        private void OnPoll_update()        //该例程被周期性调用
        {
            if (!mclient.IsConnected) return;                                               //未连接直接返回

            // A stopped stopwatch, on the first poll or after a reconnect, is restarted here,
            // which starts the wait for the first pass.
            if (!mStopwatch.IsRunning) 
            {
                mStopwatch.Restart();
            }

            if (mStopwatch.ElapsedMilliseconds >= UpdateInterval)               //每个UpdateInterval更新一遍
            {
                

                if (!update_doing)
                {
                    update_doing = true;                            //每次开始执行Plan表之前都让它变真，100%行程只是置一次
                    ActUpdateInterval = mStopwatch.Elapsed;         //实际统计时长
                    mStopwatch.Restart();                           //每次刷新时重启定时器

                    NextPlan();                                     //开始执行MAP表
                }
                else
                {
                    //未执行完上一次任务，这说明运算能力太差
                }

            }
        }
        #region Plan 状态调度
        enum PlanState
        { 
            OutCoils,
            InCoils,
            InRegs,
            HoldingRegs,
            Idle
        }
        PlanState ps = PlanState.OutCoils;
        bool update_doing = false;
        Plan p_doing = null;
        /// <summary>
        /// Picks the next plan of the current area. When an area has none left, the state advances
        /// and NextPlan recurses, so one call passes through at most the four areas and Idle. Idle
        /// ends the pass by clearing update_doing with p_doing left null. Leaving isDoing false on
        /// a chosen plan marks it ready for OnPoll_update_write to send.
        /// </summary>
        private void NextPlan()
        {
            switch (ps)
            {
                case PlanState.OutCoils:
                    p_doing = out_coils.GetNextPlan();      //先搜下一个
                    if (p_doing != null)                    //有下一个可执行
                    {
                        p_doing.isDoing = false;
                    }
                    else
                    {
                        ps = PlanState.InCoils;             //转化下一个状态
                        NextPlan();                         //同时再搜索一次
                        
                    }
                    break;
                case PlanState.InCoils:
                    p_doing = in_coils.GetNextPlan();      //先搜下一个
                    if (p_doing != null)                    //有下一个可执行
                    {
                        p_doing.isDoing = false;
                    }
                    else
                    {
                        ps = PlanState.InRegs;             //转化下一个状态
                        NextPlan();                         //同时再搜索一次
                        
                    }
                    break;
                case PlanState.InRegs:
                    p_doing = inputRegs.GetNextPlan();      //先搜下一个
                    if (p_doing != null)                    //有下一个可执行
                    {
                        p_doing.isDoing = false;
                    }
                    else
                    {
                        ps = PlanState.HoldingRegs;             //转化下一个状态
                        NextPlan();                         //同时再搜索一次
                        
                    }
                    break;
                case PlanState.HoldingRegs:
                    p_doing = holdingRegs.GetNextPlan();      //先搜下一个
                    if (p_doing != null)                    //有下一个可执行
                    {
                        p_doing.isDoing = false;
                    }
                    else
                    {
                        ps = PlanState.Idle;             //转化下一个状态
                        NextPlan();                         //同时再搜索一次
                    }
                    break;
                case PlanState.Idle:
                    update_doing = false;           //已空闲
                    ps = PlanState.OutCoils;        //复位状态，等待下一个周期后开始
                    break;
            }
        }
        /// <summary>
        /// Both coil areas are read with function 01, so the current state decides where the values
        /// go. ps still names this plan's area, because it only moves inside NextPlan, which runs
        /// after the store.
        /// </summary>
        private void Do_01_callback(bool[] coils, object obj)
        {
            Plan p = obj as Plan;

            p.isFinish = true;
            p.isDoing = false;          //先做这两行
            if (ps == PlanState.InCoils)            //in_coils
            {
                SetModbusData(Modbus_DataArea.Input_Coils, p.addr, coils);
            }
            else                                    //outcoils
            {
                SetModbusData(Modbus_DataArea.Out_Coils, p.addr, coils);
            }
            NextPlan();
        }

        /// <summary>
        /// Registers use the same rule: the HoldingRegs state stores to the holding area, and any
        /// other state stores to the input area.
        /// </summary>
        private void Do_03_callback(ushort[] regs, object obj)
        {
            Plan p = obj as Plan;

            p.isDoing = false;
            p.isFinish = true;

            if (ps == PlanState.HoldingRegs) SetModbusData(Modbus_DataArea.Holding_Register, p.addr, regs);
            else SetModbusData(Modbus_DataArea.Input_Register, p.addr, regs);

            NextPlan();
        }

        #endregion

        #region INotifyPropertyChanged 成员
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region 读写

        /// <summary>
        /// One pending write. val holds the bool[] from ToBools for coils or the ushort[] from
        /// ToRegs for registers, and it is cast back when sent.
        /// </summary>
        class RegWrite
        {
            public Modbus_DataArea dataArea;
            public int addr;
            public object val;

            public RegWrite(Modbus_DataArea dataArea, int addr, object val)
            {
                this.dataArea = dataArea;
                this.addr = addr;
                this.val = val;
            }
        }

        private void OnPoll_update_write()
        {
            if (!mclient.IsConnected) return;   

            if (rws.Count() > 0) UpdateWriteData();       //先检查写队列是否有东西，如果有立即写，不过这会造成主循环时间不准确。

            // A plan is sent only while a pass runs and only if it is not already in flight. Under
            // the client's default limit of one transaction, a write still awaiting its reply
            // makes Do_01 or Do_03 return TOO_MUCH_TRANS. isDoing then stays false, and the same
            // plan is tried again 10 ms later.
            if (update_doing && p_doing != null)
            {
                if (!p_doing.isDoing)
                {
                    //执行MAP表
                    if (p_doing.dataarea == Modbus_DataArea.Out_Coils || p_doing.dataarea == Modbus_DataArea.Input_Coils)
                    {
                        if (mclient.Do_01((ushort)p_doing.addr, (ushort)p_doing.num, Do_01_callback, p_doing) == ModbusClient_Errno.OK)
                            p_doing.isDoing = true;
                        else p_doing.isDoing = false;
                    }
                    else
                    {
                        if (mclient.Do_03((ushort)p_doing.addr, (ushort)p_doing.num, Do_03_callback, p_doing) == ModbusClient_Errno.OK)
                            p_doing.isDoing = true;
                        else p_doing.isDoing = false;
                    }
                }
                else
                {
                    //尚未结束，空闲等待
                }
            }
        }

        /// <summary>
        /// Pending writes in send order, with at most one entry per area and start address.
        /// </summary>
        List<RegWrite> rws = new List<RegWrite>();

        /// <summary>
        /// Only out coils and holding registers are writable; other areas return false, and true
        /// means queued, not yet written. A newer value for the same area and address replaces the
        /// queued one at the end of the list. Writing 5 and then 7 to holding address 10 before
        /// either is sent sends only 7.
        /// </summary>
        public override bool SetNameData(DataToRegs dr, object val)
        {
            RegWrite rw;

            switch (dr.dataArea)
            { 
                case Modbus_DataArea.Out_Coils:

                    rw = rws.Find(c=>c.addr == dr.addr && c.dataArea == Modbus_DataArea.Out_Coils);
                    if (rw != null) rws.Remove(rw);
                    rws.Add(new RegWrite(Modbus_DataArea.Out_Coils,dr.addr,dr.ToBools(val)));

                    return true;
                case Modbus_DataArea.Holding_Register:


                    rw = rws.Find(c => c.addr == dr.addr && c.dataArea == Modbus_DataArea.Holding_Register);
                    if (rw != null) rws.Remove(rw);
                    rws.Add(new RegWrite(Modbus_DataArea.Holding_Register, dr.addr, dr.ToRegs(val)));

                    return true;
                default:

                    return false;
            }
        }

        /// <summary>
        /// Sends at most one write per call. The entry is removed only after the client accepts it,
        /// so a refused send stays at the head for the next 10 ms tick; the reply itself is not
        /// awaited.
        /// </summary>
        private void UpdateWriteData()
        {
            if (!(rws.Count() > 0)) return;       //没有需要写的，直接返回

            RegWrite rw = rws.First();              //取一个

            switch (rw.dataArea)
            {
                case Modbus_DataArea.Out_Coils:
                    if (mclient.Do_0F((ushort)rw.addr, (bool[])rw.val) != ModbusClient_Errno.OK) return;
                    break;
                case Modbus_DataArea.Holding_Register:
                    if (mclient.Do_10((ushort)rw.addr, (ushort[])rw.val) != ModbusClient_Errno.OK) return;
                    break;
            }

            rws.Remove(rw);
        }
        #endregion
    }
}
