/*
 * Carries a reply to a record request: the items and the ID of the last of them.
 */
using System;
using System.Collections.Generic;

namespace LANROTEC.OBJComponents.IService
{
    public class GetRecordReponse<T>
    {
        public Int32 LastID;
        public IList<T> Items;
    }
}
