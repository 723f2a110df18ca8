/*
 * Internal contract for heat checking: enable and electricity switches, a check number, per-item
 * Bads flags and three fault states.
 */
namespace LANROTEC.FeedbackRenZiJia.IService
{
    interface IHeatCheck
    {
        bool Enable { get; set; }
        bool HasElectricity { get; set; }

        int CheckNo { get; }
        bool[] Bads { get; }

        bool ShortCircuit { get; }
        bool PowerOff { get; }
        bool OpenCircuit { get; }
    }
}
