/*
 * Converts one 32-bit AD reading into a 32-bit thickness value.
 */
using System;

namespace LANROTEC.Thick.Base.Server
{
    public delegate Int32 AD2ThickHandler(Int32 ad);
}
