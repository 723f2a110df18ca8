/*
 * Handler signature for DataEvent, receiving the sender and the parsed data arguments.
 */
namespace LANROTEC.Thick.Blowing.IService
{
    public delegate void RenZiJiaDataEventHandler(object sender, RenZiJiaDataEventArgs e);
}
