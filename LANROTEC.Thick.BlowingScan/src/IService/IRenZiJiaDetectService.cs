using System;
using System.ComponentModel;

namespace LANROTEC.Thick.BlowingScan.IService
{
    /// <summary>
    /// The numeric value is sent over the network as an int, so reordering these members changes
    /// what clients receive.
    /// </summary>
    public enum BlowingSignType { Rect, PerBoardLen }
    public interface IBlowingDetect : INotifyPropertyChanged
    {
        #region Properties
        int LastLimitNo { get; }
        Double Angle { get; }
        Double FilmVelocity { get; }
        System.TimeSpan PastTime { get; }
        int RotationCnt { get; }
        /// <summary>
        /// 셋팅 간격
        /// </summary>
        System.TimeSpan DefaultRPeriod { get; set; }
        /// <summary>
        /// 계산되어진 롤러간격
        /// </summary>
        System.TimeSpan RenZiJiaPeriod { get; }
        /// <summary>
        /// 롤러의 진행방향
        /// </summary>
        Misc.DIRECTION Direction { get; }
        /// <summary>
        /// 롤러방향 펄스화 간격
        /// </summary>
        Double RAngle { get; set; }
        /// <summary>
        /// 필름 박스형싱 길이
        /// </summary>
        Double FilmLength { get; set; }
        /// <summary>
        /// 롤 외곽선의 길이
        /// </summary>
        Double RollPerimeter { get; set; }
        /// <summary>
        /// 시간 플리터 선단계산 횟수
        /// </summary>
        int SolveCnt { get; set; }
        /// <summary>
        /// 가감시간
        /// </summary>
        System.TimeSpan AccDecTime { get; set; }
        /// <summary>
        /// no가 올수 있는 최대시간
        /// </summary>
        System.TimeSpan LimitSignTime { get; set; }
        Boolean IsSign0Double { get; set; }
        Boolean IsSign1Double { get; set; }
        BlowingSignType SignType { get; set; }
        Boolean IsSignFilter { get; set; }
        /// <summary>
        /// Positions of the first and last entries in the sign buffer; clients get them through
        /// PUSH_SIGNBM.
        /// </summary>
        int FirstSignBM { get; }
        int LastSignBM { get; }
        /// <summary>
        /// 스와핑 끝난후 다음스와핑 명령이 올수있을때까지의 시간
        /// </summary>
        System.TimeSpan SwapCoolTime { get; }
        #endregion
        /// <summary>
        /// The async form delivers its result to cb together with AsyncState, which the proxy uses
        /// to route the reply.
        /// </summary>
        void GetSignList(FObjBase.AsyncCBHandler cb, Object AsyncState);
        GetSignListReponse GetSignList();
        /// <summary>
        /// Called once after the settings are set together.
        /// </summary>
        void Apply();
    }
}
