using System;
using System.Collections.Generic;

namespace BriveNia
{
    /// <summary>
    /// The board as the IO and fix-mode users see it.
    /// </summary>
    public interface IQuaviVo
    {
        event IStatusChangedEventHandler IStatusChangedEvent;
        event TimeGridEventHandler TimeGridEvent;
        ushort IStatus { get; }
        ushort OStatus { get; }
        DateTime Now { get; }
        void SetOutput(ushort mask, ushort enable);
    }

    public interface IQuaviVoClient
    {
    }

    /// <summary>
    /// Ids of the board's objects, the destinations of QuaviVo7's requests; the pushes come from
    /// APP_INTERFACE.
    /// </summary>
    public static class OBJSYS_CMDNO
    {
        public const uint SYS_DATA_INTERFACE = DORRETEC.SYS_DATA_INTERFACE.ID;
        public const uint DRIVE_MAN_INTERFACE = DORRETEC.DRIVE_MAN_INTERFACE.ID;
        public const uint FLYADC_OBJ_INTERFACE = DORRETEC.FLYADC_OBJ_INTERFACE.ID;
        public const uint FLYIO_OBJ_INTERFACE = DORRETEC.FLYIO_OBJ_INTERFACE.ID;
        public const uint APP_INTERFACE = DORRETEC.PUSH_DATA_INTERFACE.ID;
    }

    /// <summary>
    /// The order byte of a drive call; RUNTO must be 'R', the byte Pack_CallRunto writes.
    /// </summary>
    public enum DRIVE_MAN_ORDER : byte
    {
        IDLE = 0,
        RUNTO = (byte)'R',
        ORIGIN = (byte)'O',
        STOP = (byte)'S',
        BACKWORD = (byte)'B',
        FORWORD = (byte)'F',
        SYNC = (byte)'Y'
    }

    /// <summary>
    /// The drive state byte; the names the gauge modes use for the same state share its value.
    /// </summary>
    public enum DRIVE_MAN_STATUS : byte
    {
        STOP = 0,
        FINISH = STOP,
        DM_IDLE = STOP,
        STOP_MANUAL = 1,
        READY = STOP_MANUAL,
        DM_READY = STOP_MANUAL,
        LIMIT = 2,
        RUNNING = 3,
        ERROR_RUN = 4,
        DM_TRIGGERERROR = ERROR_RUN
    }

    public delegate void IStatusChangedEventHandler(object sender, IStatusChangedEventArgs e);
    public class IStatusChangedEventArgs : EventArgs
    {
        public DateTime Time { get; private set; }
        public ushort IStatus { get; private set; }
        public ushort IChanged { get; private set; }
        public int Position { get; private set; }

        public IStatusChangedEventArgs(DateTime time, ushort istatus, ushort ichanged, int pos1, int pos2)
        {
            Time = time;
            IStatus = istatus;
            IChanged = ichanged;
            Position = pos1;
        }
    }

    public delegate void TimeGridEventHandler(object sender, TimeGridEventArgs e);
    /// <summary>
    /// AD samples in time order, Ts apart, the first at Time.
    /// </summary>
    public class TimeGridEventArgs : EventArgs
    {
        public DateTime Time { get; private set; }
        public TimeSpan Ts { get; private set; }
        public int[] Data { get; private set; }

        public TimeGridEventArgs(DateTime time, TimeSpan ts, int[] data)
        {
            Time = time;
            Ts = ts;
            Data = data;
        }
    }

    public delegate void MiniGridEventHandler(object sender, MiniGridEventArgs e);
    public class MiniGridEventArgs : EventArgs
    {
        public Misc.DIRECTION direction;
        public int grid_start;
        public int posOfGrid;
        public int[] buf;
        public int marker;
    }

    /// <summary>
    /// Corrects dat in place; start_grid is the grid index of dat[0].
    /// </summary>
    public delegate void CorrectADsHandler(Misc.DIRECTION direction, int start_grid, int[] dat);

    public class GridAdvUnit
    {
        public DateTime dt;
        public int ad;
        public int pos;
        public ushort istatus;
    }

    public delegate void GridAdvEventHandler(object sender, GridAdvEventArgs e);
    public class GridAdvEventArgs : EventArgs
    {
        public Misc.DIRECTION direction;
        public int pos_start;
        public int pos_len;
        public int marker;
        public List<GridAdvUnit> dt_data;
    }

    public delegate void GridIStatusEventHander(object sender, GridIStatusEventArgs e);
    /// <summary>
    /// The scanned span split into ranges where input istatus_no is clear (data_0) or set (data_1).
    /// </summary>
    public class GridIStatusEventArgs : EventArgs
    {
        public Misc.DIRECTION direction;
        public int istatus_no;
        public int marker;
        public int pos_start;
        public int pos_len;
        public List<Misc.Range> data_0;
        public List<Misc.Range> data_1;
    }

    public enum SyncOrderState
    {
        Ready,
        Doing,
        Finish
    }

    /// <summary>
    /// A sync order sent to the board, kept until the board's marker passes it.
    /// </summary>
    public class SyncOrder
    {
        public int Marker { get; set; }
        public SyncOrderState State { get; set; }
    }

    public class SyncOrder_SyncRunAtLC : SyncOrder
    {
        public int Pos2Begin { get; set; }
        public int Pos2End { get; set; }
        public int Pos1LC { get; set; }
        public bool HasDataGrid { get; set; }
    }

    public class SyncOrder_SyncOrigin : SyncOrder
    {
    }

    public class SyncOrder_SyncRunTo : SyncOrder
    {
        public int Pos1 { get; set; }
        public uint Velocity { get; set; }
        public bool HasDataGrid { get; set; }
    }

    public class SyncOrder_SyncRunToLC : SyncOrder_SyncRunTo
    {
    }

    public class SyncOrder_SyncWait : SyncOrder
    {
        public int MS { get; set; }
    }
}
