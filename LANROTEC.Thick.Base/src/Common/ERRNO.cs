/*
 * A plain value type pairing an error's type and code bytes with its readable description.
 */
using System;

namespace LANROTEC.Thick.Base.Common
{
    public struct ERRNO
    {
        public byte Type;
        public byte Code;
        public string Descrption;
    }
}
