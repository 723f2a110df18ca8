/*
 * Tests History<Rec> on a temp root of year/month/day folders. Adding a record for a new day
 * prunes old day folders down to KeeyDay. GetPaths lists the files in a day range, filtered by a
 * product name in the file name when one is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANROTEC.Thick.RemoteHistory;
using Xunit;

/// <summary>
/// The history files by day (018): kept for KeeyDay days and listed by day and product.
/// </summary>
public class RemoteHistoryTests
{
    /// <summary>
    /// A minimal record type. TryParse always returns false, so only writing is exercised.
    /// </summary>
    public class Rec : ILanrotecData
    {
        public DateTime Time { get; set; }
        public int V;
        public string GetHeader() { return "time,v"; }
        public override string ToString() { return Time.ToString("HH:mm:ss") + "," + V; }
        public bool TryParse(string header_str, string str) { return false; }
    }

    /// <summary>
    /// Gives root/yyyy/MM/dd for the date.
    /// </summary>
    static string Day(string root, DateTime dt)
    {
        return Path.Combine(root, dt.ToString("yyyy"), dt.ToString("MM"), dt.ToString("dd"));
    }

    [Fact]
    public void OnlyTheNewestDaysAreKeptAndPathsAreFilteredByDayAndProduct()
    {
        // A fresh root per run, deleted with everything under it in finally.
        string root = Path.Combine(Path.GetTempPath(), "rh_" + Guid.NewGuid().ToString("N"));
        DateTime today = DateTime.Today;
        try
        {
            // Days −3, −2 and −1 each get a 10_00_00.csv. Day −1 also gets a file carrying the
            // product ABC.
            for (int d = -3; d <= -1; d++)
            {
                Directory.CreateDirectory(Day(root, today.AddDays(d)));
                File.WriteAllText(Path.Combine(Day(root, today.AddDays(d)), "10_00_00.csv"), "");
            }
            File.WriteAllText(Path.Combine(Day(root, today.AddDays(-1)), "11_00_00_ABC.csv"), "");
            var h = new History<Rec>(root);
            // Today's record makes four day folders, one more than 3, so day −3 is removed.
            h.KeeyDay = 3;
            // A record of a new day makes its folder, and the oldest of the four goes.
            h.Add(new Rec() { Time = today.AddHours(9) });
            Assert.False(Directory.Exists(Day(root, today.AddDays(-3))));
            Assert.Equal(3, h.CurrDays);

            List<string> paths = null;
            // A null product keeps every file of days −2 and −1.
            h.GetPaths(today.AddDays(-2), today.AddDays(-1), null, (p, state) => paths = p, null);
            Assert.Equal(new[] { "10_00_00.csv", "10_00_00.csv", "11_00_00_ABC.csv" }, paths.Select(Path.GetFileName).OrderBy(n => n));
            // Only the name ending in _ABC matches, even over a range that reaches today.
            h.GetPaths(today.AddDays(-3), today, "ABC", (p, state) => paths = p, null);
            Assert.Equal(new[] { Path.Combine(Day(root, today.AddDays(-1)), "11_00_00_ABC.csv") }, paths);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
