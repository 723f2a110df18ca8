/*
 * Holds one module.xml entry and reads or writes whole lists of entries as XML through
 * XmlSerializer. Load swallows every exception and returns null, for example on a missing file or
 * malformed XML, while Save lets exceptions propagate. Test writes two sample entries to
 * test_module.xml in the current directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LANROTEC.UI.Module
{
    public class UIModuleParam
    {
        /// <summary>
        /// Passed unchanged to Assembly.LoadFrom when modules are loaded.
        /// </summary>
        public string dll_filename;
        /// <summary>
        /// Joined with class_name by a dot to form both the type lookup name and the dictionary
        /// key, e.g. "LANROTEC.FeedbackRenZiJia.UI.Client.UIModule" plus "UIModule_GraphFB" gives
        /// "LANROTEC.FeedbackRenZiJia.UI.Client.UIModule.UIModule_GraphFB".
        /// </summary>
        public string assembly_name;
        public string class_name;
        public bool IsDynAreaComponent;
        public bool IsGraphCompnonent;
        public bool IsMenuCompnonent;
        public bool IsUnique;

        public static List<UIModuleParam> Load(string path)
        {
            List<UIModuleParam> mplist = null;
            try
            {
                using (Stream s = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(List<UIModuleParam>));
                    mplist = (List<UIModuleParam>)xs.Deserialize(s);
                    s.Dispose();
                    return mplist;
                }

            }
            catch { return null; }
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file at path.
        /// </summary>
        public static void Save(string path, List<UIModuleParam> mplist)
        {
            using (Stream s = new FileStream(path, FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<UIModuleParam>));
                xs.Serialize(s, mplist);
                s.Dispose();
            }
        }

        public static void Test()
        {
            // IsMenuCompnonent is not set here, so it is written as false.
            UIModuleParam mp1 = new UIModuleParam
            {
                dll_filename = "LANROTEC.FeedbackRenZiJia.UI.Client.dll",
                assembly_name = "LANROTEC.FeedbackRenZiJia.UI.Client.UIModule",
                class_name = "UIModule_GraphFB",
                IsDynAreaComponent = false,
                IsGraphCompnonent = true,
                IsUnique = true
            };

            UIModuleParam mp2 = new UIModuleParam
            {
                dll_filename = "LANROTEC.FeedbackRenZiJia.UI.Client.dll",
                assembly_name = "LANROTEC.FeedbackRenZiJia.UI.Client.UIModule",
                class_name = "UIModule_DynAreaFB",
                IsDynAreaComponent = true,
                IsGraphCompnonent = false,
                IsUnique = true
            };

            UIModuleParam.Save("test_module.xml", new List<UIModuleParam> { mp1, mp2 });

        }
    }
}
