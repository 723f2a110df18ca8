/*
 * Assigns a value to a public property found by name through reflection, converting it by a JSON
 * round trip when its runtime type differs from the property type; an unknown name is ignored.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Common
{
    public static class PropertiesManager_JSON
    {
        public static void SetValue(Object obj, String propertyName, Object v)
        {
            var pinfo = obj.GetType().GetProperties().Where( p=> p.Name ==propertyName).FirstOrDefault();
            if (pinfo != null)
            {
                if (v.GetType() == pinfo.PropertyType)
                {
                    pinfo.SetValue(obj, v, null);
                }
                else
                {
                    // Example: Newtonsoft reads a JSON integer held as object as Int64, so 5 bound
                    // for an Int32 property is serialized to "5" and deserialized as Int32 5.
                    var vstr = JsonConvert.SerializeObject(v);
                    pinfo.SetValue(obj, JsonConvert.DeserializeObject(vstr, pinfo.PropertyType), null);
                }
            }
        }
    }
}
