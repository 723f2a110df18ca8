/*
 * Tests two Misc helpers on files in a fresh temp folder. xUnit makes a new instance for each
 * test, so each test gets its own folder, and Dispose deletes it with all its contents.
 * SaveToXmlHepler must save and load an object holding get-only objects, a list, an endpoint, a
 * time span and an enum. BackupFile must restore a damaged XML file from its backup and report
 * Error when the backup is damaged too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Misc;
using Xunit;

namespace LANROTEC.Tests
{
    public class MiscTests : IDisposable
    {
        public enum Mode { Off, Auto, Manual }

        /// <summary>
        /// Valid and Bolts have no setter, so loading has to fill the instances that already exist;
        /// EP, Delay and Mode are assigned.
        /// </summary>
        public class Param : ISaveToXml
        {
            public Range Valid { get; } = new Range();
            public List<Range> Bolts { get; } = new List<Range>();
            public IPEndPoint EP { get; set; }
            public TimeSpan Delay { get; set; }
            public Mode Mode { get; set; }

            public string[] GetSavePropertyNames()
            {
                // NoSuchMember names no property, yet Save and Load below still return true with
                // it in the list.
                return new string[] { "Valid", "Bolts", "EP", "Delay", "Mode", "NoSuchMember" };
            }
        }

        readonly string dir = Path.Combine(Path.GetTempPath(), "MiscTests_" + Guid.NewGuid().ToString("N"));

        public MiscTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SaveToXmlHepler_RoundTrip()
        {
            // A Windows-style path whose folder does not exist yet.
            string file = dir + "\\profile\\p.xml";
            // 90.5 s checks that a fractional TimeSpan survives the round trip.
            var saved = new Param
            {
                EP = new IPEndPoint(IPAddress.Parse("192.168.1.5"), 20006),
                Delay = TimeSpan.FromSeconds(90.5),
                Mode = Mode.Manual
            };
            saved.Valid.Begin = 10;
            saved.Valid.End = 20;
            saved.Bolts.Add(new Range { Begin = 1, End = 5 });
            saved.Bolts.Add(new Range { Begin = 6, End = 9 });
            // Save returns true although the profile folder did not exist before it.
            Assert.True(SaveToXmlHepler.Save(file, saved));

            var loaded = new Param();
            // The loaded list starts with one default Range while the file holds two; the assert
            // below still expects exactly the two saved ranges, 1-5 and 6-9.
            loaded.Bolts.Add(new Range());
            Assert.True(SaveToXmlHepler.Load(file, loaded));
            Assert.Equal(new[] { 10, 20 }, new[] { loaded.Valid.Begin, loaded.Valid.End });
            Assert.Equal(new[] { 1, 5, 6, 9 }, loaded.Bolts.SelectMany(r => new[] { r.Begin, r.End }));
            Assert.Equal(saved.EP, loaded.EP);
            Assert.Equal(saved.Delay, loaded.Delay);
            Assert.Equal(Mode.Manual, loaded.Mode);

            Assert.False(SaveToXmlHepler.Load(Path.Combine(dir, "missing.xml"), loaded));
        }

        [Fact]
        public void BackupFile_RestoresDamagedFile_ErrorWhenBackupDamagedToo()
        {
            string file = Path.Combine(dir, "param.xml");
            string good = "<Param><A>1</A></Param>";
            File.WriteAllText(file, good);
            // The first Check sees a good file and returns OK.
            BackupFile.Add(file, BackupFile.xml_isFileOK);
            Assert.Equal(BackupFile.CheckResult.OK, BackupFile.Check());

            // Dropping the closing tag makes xml_isFileOK fail for the file.
            File.WriteAllText(file, "<Param><A>1</A>");
            BackupFile.Add(file, BackupFile.xml_isFileOK);
            Assert.Equal(BackupFile.CheckResult.Repair, BackupFile.Check());
            // The restored content is the text that was good at the first Check.
            Assert.Equal(good, File.ReadAllText(file));

            // Damages the file and its backup, whatever the backup is called.
            foreach (string f in Directory.GetFiles(dir))
                File.WriteAllText(f, "<Param>");
            BackupFile.Add(file, BackupFile.xml_isFileOK);
            // With the file and every other file in the folder damaged, no good copy is left, so
            // Check returns Error.
            Assert.Equal(BackupFile.CheckResult.Error, BackupFile.Check());
        }
    }
}
