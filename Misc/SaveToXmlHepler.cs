using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;

namespace Misc
{
    /// <summary>
    /// An object that saves only the members it names.
    /// </summary>
    public interface ISaveToXml
    {
        string[] GetSavePropertyNames();
    }

    /// <summary>
    /// Saves an object's members to an XML file and loads them back. Scalars (numbers, bool,
    /// string, enums, TimeSpan, IPEndPoint) are text in the invariant culture; lists and nested
    /// objects that already exist are filled in place, so get-only members keep their instance.
    /// </summary>
    public static class SaveToXmlHepler
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>
        /// Makes a type known by name, so saved list items of that type are rebuilt as it.
        /// Unregistered items are rebuilt as the list's declared element type.
        /// </summary>
        public static void Regist(Type t)
        {
            lock (types)
                types[t.Name] = t;
        }

        /// <summary>
        /// Creates the missing folder. Returns false when the file cannot be written.
        /// </summary>
        public static bool Save(string filepath, object obj)
        {
            try
            {
                string path = LocalPath(filepath);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement(XmlConvert.EncodeLocalName(obj.GetType().Name));
                doc.AppendChild(root);
                WriteMembers(root, obj);
                doc.Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the saved members through their setters. Returns false when the file is missing
        /// or unreadable.
        /// </summary>
        public static bool Load(string filepath, object obj)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                using (FileStream fs = File.OpenRead(LocalPath(filepath)))
                    doc.Load(fs);
                ReadMembers(doc.DocumentElement, obj);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Callers write Windows paths such as "profile\\a.xml".
        /// </summary>
        static string LocalPath(string filepath)
        {
            return filepath.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// An ISaveToXml object's named members that exist; otherwise the public read/write
        /// properties and the public fields.
        /// </summary>
        static IEnumerable<MemberInfo> Members(object obj)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            Type t = obj.GetType();
            ISaveToXml s = obj as ISaveToXml;
            if (s != null)
            {
                return s.GetSavePropertyNames()
                    .Select(name => (MemberInfo)t.GetProperty(name, flags) ?? t.GetField(name, flags))
                    .Where(m => m != null);
            }
            return t.GetProperties(flags)
                .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Cast<MemberInfo>()
                .Concat(t.GetFields(flags));
        }

        static void WriteMembers(XmlElement e, object obj)
        {
            foreach (MemberInfo m in Members(obj))
            {
                object v = m is PropertyInfo p ? p.GetValue(obj, null) : ((FieldInfo)m).GetValue(obj);
                if (v == null)
                    continue;
                XmlElement c = e.OwnerDocument.CreateElement(m.Name);
                WriteValue(c, v);
                e.AppendChild(c);
            }
        }

        static void WriteValue(XmlElement e, object v)
        {
            if (IsScalar(v.GetType()))
            {
                e.InnerText = ToText(v);
                return;
            }
            IList list = v as IList;
            if (list == null)
            {
                // Lets Load rebuild a registered subtype where it has to create the object.
                e.SetAttribute("Type", v.GetType().Name);
                WriteMembers(e, v);
                return;
            }
            foreach (object item in list)
            {
                if (item == null)
                    continue;
                XmlElement c = e.OwnerDocument.CreateElement("Item");
                WriteValue(c, item);
                e.AppendChild(c);
            }
        }

        static void ReadMembers(XmlElement e, object obj)
        {
            foreach (MemberInfo m in Members(obj))
            {
                XmlElement c = e[m.Name];
                if (c == null)
                    continue;
                PropertyInfo p = m as PropertyInfo;
                FieldInfo f = m as FieldInfo;
                object cur = p != null ? p.GetValue(obj, null) : f.GetValue(obj);
                object v = ReadValue(c, p != null ? p.PropertyType : f.FieldType, cur);
                if (ReferenceEquals(v, cur))
                    continue;
                if (p == null)
                    f.SetValue(obj, v);
                else if (p.CanWrite)
                    p.SetValue(obj, v, null);
            }
        }

        /// <summary>
        /// Returns the scalar read, or cur filled in place; a new instance only when cur is null.
        /// </summary>
        static object ReadValue(XmlElement e, Type type, object cur)
        {
            if (IsScalar(type))
                return FromText(type, e.InnerText);
            List<XmlElement> items = e.ChildNodes.OfType<XmlElement>().ToList();
            if (cur == null)
            {
                cur = type.IsArray
                    ? Array.CreateInstance(type.GetElementType(), items.Count)
                    : Activator.CreateInstance(Resolve(e.GetAttribute("Type"), type), true);
            }
            Array a = cur as Array;
            IList list = cur as IList;
            if (a != null)
            {
                // Arrays keep their length and elements; each element is filled by index.
                Type et = a.GetType().GetElementType();
                for (int i = 0; i < items.Count && i < a.Length; i++)
                    a.SetValue(ReadValue(items[i], et, a.GetValue(i)), i);
            }
            else if (list != null)
            {
                Type et = ElementType(list.GetType());
                list.Clear();
                foreach (XmlElement item in items)
                    list.Add(ReadValue(item, et, null));
            }
            else
            {
                ReadMembers(e, cur);
            }
            return cur;
        }

        static Type Resolve(string name, Type declared)
        {
            Type t;
            lock (types)
                types.TryGetValue(name, out t);
            return t != null && declared.IsAssignableFrom(t) ? t : declared;
        }

        static Type ElementType(Type listType)
        {
            Type i = listType.GetInterfaces()
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IList<>));
            return i != null ? i.GetGenericArguments()[0] : typeof(object);
        }

        static bool IsScalar(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(TimeSpan) || t == typeof(IPEndPoint);
        }

        static string ToText(object v)
        {
            if (v is TimeSpan)
                return ((TimeSpan)v).ToString("c");
            if (v is double)
                return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            if (v is float)
                return ((float)v).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static object FromText(Type t, string s)
        {
            if (t.IsEnum)
                return Enum.Parse(t, s);
            if (t == typeof(TimeSpan))
                return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(IPEndPoint))
                return s.ToIPEndPoint();
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
