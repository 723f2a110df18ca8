/*
 * Scan correction over two groups, addressed by index 0 or 1 in Start, Smooth and Clear, with
 * progress reporting and settings committed by Apply.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.IService
{
    public interface IScanCorrService : INotifyPropertyChanged
    {
        bool Enable { set; get; }
        int Progress { get; }
        bool Ing { get; }
        int ScanTimer { set; get; }
        int SmoothFactor { set; get; }
        int ValidBegin { set; get; }
        int ValidEnd { set; get; }
        int PosOfGrid { get; }
        int PosLen { get; }

        IScanCorrGroup Group0 { get; }
        IScanCorrGroup Group1 { get; }

        void Start(int groupindex);//0 or 1
        void Smooth(int groupindex); //0 or 1
        void Clear(int groupindex); //0 or 1

        void Apply();
    }
}
