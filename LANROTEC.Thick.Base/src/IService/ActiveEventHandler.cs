/*
 * Event signature carrying only the sender; IBoltMapService.ActiveEvent is declared with it.
 */
namespace LANROTEC.Thick.Base.IService
{
    public delegate void ActiveEventHandler(object sender);
}
