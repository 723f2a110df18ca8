// Stand-in for the QuaviVo7 AD/motion board that 009 BriveNia.QuaviVo7 drives (not part of the
// product): an FObj object system listening at 127.0.0.1:<args[0]> with the board's objects at
// their fixed ids (SYS_DATA, DRIVE_MAN, FLYADC, FLYIO, PUSH_DATA = APP_INTERFACE), speaking the
// DORRETEC packets. It answers the parameter and state reads, keeps what is written, pushes a
// time grid of 100 AD samples every 128 ms (AD computed from the position), runs the moves it is
// told at the velocity it was told, within its travel (status, position and grid pushes, then the
// end status: LIMIT where an end of the travel stops the move) and sets the outputs it is told
// (IO push). Runs until killed: mono BoardStub.exe 20010
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using BriveNia;
using DORRETEC;
using FObjBase;
using LANROTEC.Thick.Base.Common;

namespace BoardStub
{
    public class Board
    {
        static void Main(string[] args)
        {
            new Board(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
            Console.WriteLine("Board stub: QuaviVo7 board objects on 127.0.0.1:" + args[0]);
            Dispatcher.Run();
        }

        /// <summary>
        /// One object of the board; its requests go to the board.
        /// </summary>
        class Obj : FObj
        {
            Board board;
            public Obj(Board board, uint id) : base(0) { this.board = board; ID = id; }
            public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata) { infodata = board.Get(ID, memid); }
            public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata) { board.Set(ID, memid, infodata); }
            public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata) { board.Call(ID, funcid, infodata); }
        }

        /// <summary>
        /// The travel of the frame: FORWORD runs to it, BACKWORD to 0; a run-to stops at either end.
        /// </summary>
        const int PosMax = 8900;

        SYS_DATA_INTERFACE.Pack_SysParam sysParam = new SYS_DATA_INTERFACE.Pack_SysParam { posOfGrid = 10, ad1_interval = 1000, ad2_interval = 1000, push_interval = 100, func_enable = 0x0E, ratio01 = 4, ratio02 = 1 };
        SYS_DATA_INTERFACE.Pack_SysInfo sysInfo = new SYS_DATA_INTERFACE.Pack_SysInfo { status = AREA_STATUS.VALID, ret = AREA_ERR.NO_ERR, surplus = 0xFFFF };
        SYS_DATA_INTERFACE.Pack_ZeroPos zeroPos = new SYS_DATA_INTERFACE.Pack_ZeroPos { jog_velocity = 5000 };
        DRIVE_MAN_INTERFACE.Pack_DriveParam driveParam = new DRIVE_MAN_INTERFACE.Pack_DriveParam { Velocity = 8000, SV = 200, ATime = 300, DTime = 300, hspeed1 = 4000, hspeed2 = 500 };
        DRIVE_MAN_ORDER order = DRIVE_MAN_ORDER.IDLE;
        DRIVE_MAN_STATUS status = DRIVE_MAN_STATUS.STOP, endStatus;
        ushort istatus = 0xFFFF, ostatus = 0;
        double pos;
        int from, to;
        long lastMove;
        Obj push;
        Random rnd = new Random();
        Stopwatch clock = Stopwatch.StartNew();

        public Board(IPEndPoint ep)
        {
            uint[] ids = { SYS_DATA_INTERFACE.ID, DRIVE_MAN_INTERFACE.ID, FLYADC_OBJ_INTERFACE.ID, FLYIO_OBJ_INTERFACE.ID, PUSH_DATA_INTERFACE.ID };
            foreach (uint id in ids)
                push = new Obj(this, id);   // the last, PUSH_DATA, sends the pushes
            FObjSys.Current.Start_Conn_Server(ep, ids);
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, Move, TimeSpan.FromMilliseconds(20));
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, PushTimeGrid, TimeSpan.FromMilliseconds(128));
        }

        int Systick { get { return (int)clock.ElapsedMilliseconds; } }
        int Pos { get { return (int)Math.Round(pos); } }
        /// <summary>
        /// Position units per second: the velocity scaled by ratio02 / ratio01, as QuaviVo7's Speed1Scale.
        /// </summary>
        double Speed { get { return 1.0 * driveParam.Velocity * sysParam.ratio02 / sysParam.ratio01; } }

        /// <summary>
        /// The film: AD about 30000, with a slow thickness wave along the frame and a little noise.
        /// </summary>
        int AD(int p)
        {
            return 30000 + (int)(3000 * Math.Sin(p / 300.0)) + rnd.Next(-50, 51);
        }

        byte[] Get(uint id, ushort memid)
        {
            if (id == SYS_DATA_INTERFACE.ID && memid == SYS_DATA_INTERFACE.GET_SYSPARAM) return sysParam.ToBytes();
            if (id == SYS_DATA_INTERFACE.ID && memid == SYS_DATA_INTERFACE.GET_SYSINFO) return sysInfo.ToBytes();
            if (id == SYS_DATA_INTERFACE.ID && memid == SYS_DATA_INTERFACE.GET_ZERO_POS) return zeroPos.ToBytes();
            if (id == DRIVE_MAN_INTERFACE.ID && memid == DRIVE_MAN_INTERFACE.GET_STATE)
                return new DRIVE_MAN_INTERFACE.Pack_DriveState { order = order, status = status, systick = Systick }.ToBytes();
            if (id == DRIVE_MAN_INTERFACE.ID && memid == DRIVE_MAN_INTERFACE.GET_DRIVEPARAM) return driveParam.ToBytes();
            if (id == FLYADC_OBJ_INTERFACE.ID && memid == FLYADC_OBJ_INTERFACE.GET_POS1AD1)
                return new FLYADC_OBJ_INTERFACE.Pack_GetPos1AD1 { pos = Pos, ad = AD(Pos), speed = status == DRIVE_MAN_STATUS.RUNNING ? (int)Speed : 0 }.ToBytes();
            if (id == FLYADC_OBJ_INTERFACE.ID && memid == FLYADC_OBJ_INTERFACE.GET_POS2) return new FLYADC_OBJ_INTERFACE.Pack_GetPos2().ToBytes();
            if (id == FLYIO_OBJ_INTERFACE.ID && memid == FLYIO_OBJ_INTERFACE.GET_IO)
                return new FLYIO_OBJ_INTERFACE.Pack_GetIO { istatus = istatus, ostatus = ostatus }.ToBytes();
            return null;
        }

        void Set(uint id, ushort memid, byte[] data)
        {
            if (id == SYS_DATA_INTERFACE.ID && memid == SYS_DATA_INTERFACE.SET_SYSPARAM)
                sysParam.TryParse(data);
            else if (id == SYS_DATA_INTERFACE.ID && memid == SYS_DATA_INTERFACE.SET_ZERO_POS)
                zeroPos.TryParse(data);
            else if (id == DRIVE_MAN_INTERFACE.ID && memid == DRIVE_MAN_INTERFACE.SET_DRIVEPARAM)
            {
                var p = new DRIVE_MAN_INTERFACE.Pack_DriveParam();
                if (!p.TryParse(data)) return;
                // uint.MaxValue keeps the value.
                driveParam.Velocity = p.Velocity == uint.MaxValue ? driveParam.Velocity : p.Velocity;
                driveParam.SV = p.SV == uint.MaxValue ? driveParam.SV : p.SV;
                driveParam.ATime = p.ATime == uint.MaxValue ? driveParam.ATime : p.ATime;
                driveParam.DTime = p.DTime == uint.MaxValue ? driveParam.DTime : p.DTime;
                driveParam.hspeed1 = p.hspeed1 == uint.MaxValue ? driveParam.hspeed1 : p.hspeed1;
                driveParam.hspeed2 = p.hspeed2 == uint.MaxValue ? driveParam.hspeed2 : p.hspeed2;
            }
        }

        void Call(uint id, ushort funcid, byte[] data)
        {
            if (id == SYS_DATA_INTERFACE.ID && funcid == SYS_DATA_INTERFACE.CALL_ACCESS)
            {
                // The same code twice is refused as a repeat.
                sysInfo.ret = data.SequenceEqual(sysInfo.access) ? AREA_ERR.DUP_ACCESS : AREA_ERR.NO_ERR;
                Array.Copy(data, sysInfo.access, Math.Min(data.Length, sysInfo.access.Length));
            }
            else if (id == FLYIO_OBJ_INTERFACE.ID && funcid == FLYIO_OBJ_INTERFACE.CALL_OUTPORT)
            {
                var p = new FLYIO_OBJ_INTERFACE.Pack_CallOutPort();
                if (!p.TryParse(data)) return;
                ostatus = (ushort)((ostatus & ~p.mask) | (p.port & p.mask));
                Push(PUSH_DATA_INTERFACE.PUSH_IO, new PUSH_DATA_INTERFACE.Pack_PushIO_2 { istatus = istatus, ostatus = ostatus, pos1 = Pos, systick = Systick }.ToBytes());
            }
            else if (id == DRIVE_MAN_INTERFACE.ID && funcid == DRIVE_MAN_INTERFACE.CALL_PXX)
            {
                // Sync orders are accepted and not run.
                DRIVE_MAN_INTERFACE.Pack_OrderBase p;
                if (!DRIVE_MAN_INTERFACE.Pack_OrderBase.TryParse(data, out p)) return;
                switch (p.order)
                {
                    case DRIVE_MAN_ORDER.RUNTO:
                        // A target past an end of the travel stops at that end's limit switch.
                        int to = ((DRIVE_MAN_INTERFACE.Pack_CallRunto)p).to;
                        Drive(p.order, Math.Max(0, Math.Min(PosMax, to)), to < 0 || to > PosMax ? DRIVE_MAN_STATUS.LIMIT : DRIVE_MAN_STATUS.STOP);
                        break;
                    case DRIVE_MAN_ORDER.ORIGIN: Drive(p.order, 0, DRIVE_MAN_STATUS.STOP); break;
                    case DRIVE_MAN_ORDER.FORWORD: Drive(p.order, PosMax, DRIVE_MAN_STATUS.LIMIT); break;
                    case DRIVE_MAN_ORDER.BACKWORD: Drive(p.order, 0, DRIVE_MAN_STATUS.LIMIT); break;
                    case DRIVE_MAN_ORDER.STOP: order = p.order; End(DRIVE_MAN_STATUS.STOP_MANUAL); break;
                }
            }
        }

        void Drive(DRIVE_MAN_ORDER o, int target, DRIVE_MAN_STATUS end)
        {
            order = o;
            from = Pos;
            to = target;
            endStatus = end;
            lastMove = clock.ElapsedMilliseconds;
            status = DRIVE_MAN_STATUS.RUNNING;
            PushStatus();
        }

        /// <summary>
        /// Every 20 ms of a move: step toward the target at Speed; at the target the last grid goes
        /// out before the end status, as QuaviVo7's users read the grid when the drive has finished.
        /// </summary>
        void Move()
        {
            if (status != DRIVE_MAN_STATUS.RUNNING) return;
            long now = clock.ElapsedMilliseconds;
            double step = Speed * (now - lastMove) / 1000;
            lastMove = now;
            pos = Math.Abs(to - pos) <= step ? to : pos + Math.Sign(to - pos) * step;
            Push(PUSH_DATA_INTERFACE.PUSH_POS1, new PUSH_DATA_INTERFACE.Pack_PushPos1_2 { pos1 = Pos, speed1 = (int)Speed, systick = Systick }.ToBytes());
            if (Pos == to)
            {
                PushGrid();
                End(endStatus);
            }
        }

        void End(DRIVE_MAN_STATUS s)
        {
            status = s;
            PushStatus();
        }

        void PushStatus()
        {
            Push(PUSH_DATA_INTERFACE.PUSH_STATUS, new PUSH_DATA_INTERFACE.Pack_PushStatus_2 { order = order, status = status, systick = Systick }.ToBytes());
        }

        /// <summary>
        /// The grid cells passed since the move began, each with the AD at its middle.
        /// </summary>
        void PushGrid()
        {
            int g = sysParam.posOfGrid;
            int a = Math.Min(from, Pos) / g, b = Math.Max(from, Pos) / g;
            Push(PUSH_DATA_INTERFACE.PUSH_GRID, new PUSH_DATA_INTERFACE.Pack_PushGrid
            {
                direction = to >= from ? Misc.DIRECTION.FORWARD : Misc.DIRECTION.BACKWARD,
                grid_start = a,
                data = Enumerable.Range(a, b - a + 1).Select(i => AD(i * g + g / 2)).ToArray(),
            }.ToBytes());
        }

        /// <summary>
        /// 100 samples, 1.28 ms apart, of the AD at the current position; while moving, the grid too.
        /// </summary>
        void PushTimeGrid()
        {
            Push(PUSH_DATA_INTERFACE.PUSH_TIMEGRID, new PUSH_DATA_INTERFACE.Pack_PushTGrid_2 { data = Enumerable.Range(0, 100).Select(i => AD(Pos)).ToArray(), systick = Systick }.ToBytes());
            if (status == DRIVE_MAN_STATUS.RUNNING) PushGrid();
        }

        void Push(ushort infoid, byte[] data)
        {
            FObjSys.Current.PushObjInfoEx(push, infoid, data);
        }
    }
}
