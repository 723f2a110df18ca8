/*
 * Scans each subdirectory of the given folder for a module.xml, loads every assembly it lists,
 * creates the named type and stores it in UIModules under its dotted type name. Each
 * subdirectory's successfully loaded names are also collected into UIModuleGroups under that
 * subdirectory's name. Both dictionaries are cleared first, so each Load replaces earlier results.
 * A missing folder or one with no subdirectories leaves both empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace LANROTEC.UI.Module
{
    public class LoadUIModule
    {
        public Dictionary<string, UIModuleInfo> UIModules = new Dictionary<string, UIModuleInfo>();
        public Dictionary<string, UIModuleGroup> UIModuleGroups = new Dictionary<string, UIModuleGroup>();

        public void Load(string path)
        {
            var di = new DirectoryInfo(path);
            UIModules.Clear();
            UIModuleGroups.Clear();

            if (!di.Exists) return;
            if (!(di.GetDirectories().Count() > 0)) return;


            foreach (var i in di.GetDirectories())
            {
                var module_file = Path.Combine(i.FullName, "module.xml");
                var mplist = UIModuleParam.Load(module_file);
                // Load returns null on any read or parse failure, so such a directory is skipped
                // silently.
                if (mplist == null)
                {
                    continue;
                }
                

                UIModuleGroup mg = new UIModuleGroup();
                foreach (var j in mplist)
                {
                    // LoadFrom resolves a relative dll_filename against the process's current
                    // directory, not against this module's subdirectory.
                    var asm = System.Reflection.Assembly.LoadFrom(j.dll_filename);
                    var type = asm.GetType(j.assembly_name + "." + j.class_name);

                    if (type == null)
                    {
                        continue;
                    }
                    var name = j.assembly_name + "." + j.class_name;

                    // Add throws on a duplicate key, for example the same class listed in two
                    // module.xml files, ending Load with the earlier entries kept.
                    UIModules.Add(name,
                        new UIModuleInfo
                        {
                            Param = j,
                            UIModule = System.Activator.CreateInstance(type) as IUIModule
                        });
                    mg.ModuleNames.Add(name);
                }

                // Directories that yielded no loaded types get no group entry.
                if (mg.ModuleNames.Count() > 0)
                {
                    UIModuleGroups.Add(i.Name, mg);
                }
               
            }
        }
    }

    public class UIModuleInfo
    {
        public UIModuleParam Param;
        public IUIModule UIModule;
        public int BuildCnt;
    }

    public class UIModuleGroup
    {
        public List<string> ModuleNames = new List<string>();
    }


    public interface IUIModule
    {
        string Title { get; }
        FrameworkElement GetComponent(int id);
        FrameworkElement GetThumbnail(int id);
        void MatchParam(int[] IDs);
    }
}
