/*
 * Sampling configuration exposing sample cells and feature definitions alongside timing, speed and
 * window settings, all committed by Apply.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IGetSampleService : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        int Interval { set; get; }
        uint Velocity { set; get; }
        int Range { set; get; }
        int Window { set; get; }
        ISampleCell[] Samples { get; }
        int Search { set; get; }
        ISampleFeature[] Features { get; }
        //外部计算得到的数据位置
        int PosOfGrid { set; get; }
        

        void Apply();
    }
}
