/*
 * Declares the handler type for the event raised with parsed data packets.
 */
namespace LANROTEC.Thick.BlowingScan.IService
{
    public delegate void RenZiJiaDataEventHandler(object sender, RenZiJiaDataEventArgs e);
}
