using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Misc
{
    /// <summary>
    /// Reflection access to public properties by name.
    /// </summary>
    public static class PropertiesManager
    {
        public static object GetValue(object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName).GetValue(obj, null);
        }

        /// <summary>
        /// A value of another type is converted with Convert.ChangeType.
        /// </summary>
        public static void SetValue(object obj, string propertyName, object value)
        {
            PropertyInfo p = obj.GetType().GetProperty(propertyName);
            if (value != null && !p.PropertyType.IsInstanceOfType(value))
                value = Convert.ChangeType(value, p.PropertyType);
            p.SetValue(obj, value, null);
        }

        /// <summary>
        /// Names of the public readable properties.
        /// </summary>
        public static IEnumerable<string> GetAllPropertyNames(object obj)
        {
            return obj.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name);
        }

        /// <summary>
        /// Copies every public read/write property of src into dest, an object of the same type.
        /// </summary>
        public static void CopyTo(object src, object dest)
        {
            foreach (PropertyInfo p in src.GetType().GetProperties())
            {
                if (p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                    p.SetValue(dest, p.GetValue(src, null), null);
            }
        }
    }
}
