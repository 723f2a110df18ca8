/*
 * Tests LoadUIModule and UIModuleParam with module.xml files in subfolders of a temp directory.
 * Each entry names a class by dll, assembly and class name. Load keeps each class it finds under
 * "assembly.class" and groups the classes by folder name. It skips classes that do not exist and
 * folders with no module.xml. A missing or malformed file loads as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANROTEC.UI.Module;
using Xunit;

namespace LANROTEC.Tests
{
    /// <summary>A class a module.xml can name (an IUIModule needs WPF, which Mono lacks).</summary>
    public class UIModuleSample { }

    public class UIModuleTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "UIModuleTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The entries point at this test assembly's own file, where UIModuleSample is defined.
        /// </summary>
        readonly string dll = typeof(UIModuleSample).Assembly.Location;

        public UIModuleTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates dir/folder and writes its module.xml from the given entries.
        /// </summary>
        void WriteModuleXml(string folder, params UIModuleParam[] items)
        {
            Directory.CreateDirectory(Path.Combine(dir, folder));
            UIModuleParam.Save(Path.Combine(dir, folder, "module.xml"), items.ToList());
        }

        [Fact]
        public void Load_ReadsEachFolderModuleXml_SkipsUnknownClassesAndFoldersWithoutModules()
        {
            // Of the two entries here, only the existing class is kept, with its flags as written.
            WriteModuleXml("graphs",
                new UIModuleParam { dll_filename = dll, assembly_name = "LANROTEC.Tests", class_name = "UIModuleSample", IsGraphCompnonent = true, IsUnique = true },
                new UIModuleParam { dll_filename = dll, assembly_name = "LANROTEC.Tests", class_name = "NoSuchModule", IsDynAreaComponent = true });
            // This folder's only entry names a missing class, so no group is made for it.
            WriteModuleXml("unknown",
                new UIModuleParam { dll_filename = dll, assembly_name = "LANROTEC.Tests", class_name = "NoSuchModule" });
            // A folder with no module.xml is skipped.
            Directory.CreateDirectory(Path.Combine(dir, "nomodulexml"));

            var load = new LoadUIModule();
            load.Load(dir);

            Assert.Equal(new[] { "LANROTEC.Tests.UIModuleSample" }, load.UIModules.Keys.ToArray());
            var param = load.UIModules["LANROTEC.Tests.UIModuleSample"].Param;
            Assert.True(param.IsGraphCompnonent && param.IsUnique && !param.IsDynAreaComponent);
            Assert.Equal(new[] { "graphs" }, load.UIModuleGroups.Keys.ToArray());
            Assert.Equal(new[] { "LANROTEC.Tests.UIModuleSample" }, load.UIModuleGroups["graphs"].ModuleNames);
        }

        [Fact]
        public void Load_MissingOrBadModuleXmlGivesNull_MissingDirectoryEmptiesTheMaps()
        {
            Assert.Null(UIModuleParam.Load(Path.Combine(dir, "none.xml")));
            // The XML is cut off, and it loads as null like the missing file above.
            File.WriteAllText(Path.Combine(dir, "bad.xml"), "<ArrayOfUIModuleParam><UIModuleParam>");
            Assert.Null(UIModuleParam.Load(Path.Combine(dir, "bad.xml")));

            WriteModuleXml("graphs",
                new UIModuleParam { dll_filename = dll, assembly_name = "LANROTEC.Tests", class_name = "UIModuleSample" });
            var load = new LoadUIModule();
            load.Load(dir);
            Assert.Single(load.UIModules);

            // Loading a directory that does not exist leaves both maps empty, clearing what the
            // previous Load put there.
            load.Load(Path.Combine(dir, "nosuchdir"));
            Assert.Empty(load.UIModules);
            Assert.Empty(load.UIModuleGroups);
        }
    }
}
