/*
 * Event data for a reported error, carrying a one-byte error number.
 */
using System;

namespace LANROTEC.Thick.Base.IService
{
    public class ErrorArisenEventArgs : EventArgs
    {
        public const byte ERRNO_Unkown = 0;

        public byte Errno = ERRNO_Unkown;
    }
}
