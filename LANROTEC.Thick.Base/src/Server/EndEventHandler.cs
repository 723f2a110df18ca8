/*
 * End-event signature whose payload is MiniGridEventArgs from BriveNia.
 */
using BriveNia;

namespace LANROTEC.Thick.Base.Server
{
    public delegate void EndEventHandler(object obj, MiniGridEventArgs e);
}
