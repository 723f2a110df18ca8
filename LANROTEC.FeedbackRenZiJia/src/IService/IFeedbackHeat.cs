/*
 * Contract for the heat feedback service, plus the EAutoONoResult enum. The interface exposes
 * settings with setters, read-only channel, PLC and check status, and operations to apply
 * settings, manage heat files by product name and undo.
 */
using System;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.IService
{
    /// <summary>
    /// The aliases share values with the first names: Succ equals OK and Error equals Err_Break.
    /// Comparisons work with either spelling, but ToString may return either name.
    /// </summary>
    public enum EAutoONoResult
    {
        Idle = 0,
        OK = 1,
        Err_MaxMin = 2,
        Err_MaxR = 3,
        Err_Break =4,
        // The names of the client screens (011).
        Succ = OK, Error = Err_Break, ErrConfidence1 = Err_MaxMin, ErrConfidence2 = Err_MaxR,
    }

    public interface IFeedbackHeat : INotifyPropertyChanged
    {
        bool IsAuto { get; set; }
        int Delay { get; set; }

        bool HasCheck { get; set; }
        bool HasCheckFilmVelocity { get; set; }

        int Step { get; set; }
        int ChannelCnt { get; }
        int NBolts { get; }
        string HeatsProductName { get; }

        bool IsConnectedWithPLC { get; }

        DateTime LastChangedTime { get; }

        bool HasFan { get; }
        bool HasElectricity { get; }

        bool CheckEnable { get; set; }
        int CheckNo { get; }
        bool[] Bads { get; }


        void Apply();
        void SaveHeats(string productname);
        /// <summary>
        /// The file list is delivered through the callback rather than as a return value.
        /// </summary>
        void GetHeatsFileList(AsyncCBHandler AsyncDelegate, object AsyncState);
        void DelHeatsFile(string productname);
        void LoadHeatsFile(string productname);

        int UndoIdx { get; }
        void Undo();
    }
}
