/*
 * Tests the parts of the gauge screens that need no WPF: Distribution binning, property binding
 * between parameter objects and the trend client, FixGraphParams matching and saving, automatic
 * bolt maps, and saving reject data to CSV. Each test instance creates its own temp directory in
 * the constructor and deletes it in Dispose. Services are created and disposed inside Loop.Invoke.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LANROTEC.Thick.Base.Client;
using Misc;
using ThickTcpUiInWindow;
using ThickTcpUiInWindow.UIModule;
using Xunit;

namespace LANROTEC.Tests
{
    /// <summary>The non-WPF logic of 024 (the gauge's screens), which Mono can run.</summary>
    public class ThickUiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ThickUiTests_" + Guid.NewGuid().ToString("N"));

        public ThickUiTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Distribution_BinsByIntervalTruncatingTowardZero_CountsAddUpUntilClear()
        {
            // Each value is divided by 0.5 and truncated toward zero. For example, 0.7 gives 1.4,
            // then 1, so key 0.5, while −0.2 gives −0.4, then 0, so key 0. That yields keys 0,
            // 0.5, 1.0 and 1.5 with counts 2, 2, 1 and 1.
            var d = new Distribution { Interval = 0.5 };
            d.To(new List<double> { 0.2, -0.2, 0.7, 1.4, 1.6 });
            // A second To adds to the earlier counts, bringing Total to 6.
            d.To(new List<double> { 0.6 });

            Assert.Equal(6, d.Total);
            Assert.Equal(new[] { 0.0, 0.5, 1.0, 1.5 }, d.Result.Select(kv => kv.Key));
            Assert.Equal(new[] { 2, 2, 1, 1 }, d.Result.Select(kv => kv.Value));

            // After Clear, Result is null, not an empty map.
            d.Clear();
            Assert.Equal(0, d.Total);
            Assert.Null(d.Result);
        }

        /// <summary>
        /// TrendGraph binds BM, Mix and Len of its parameters to a BulkDataGraphTrend, which has no
        /// BM: the binding passes over BM and carries the others.
        /// </summary>
        [Fact]
        public void TrendGraphParamsBindToTheTrendClient_PassingOverBMThatItLacks()
        {
            // BM is set, but the trend client has no BM to receive it.
            var param = new TrendGraphItemParam { BM = 2, Mix = 3 };
            var trend = new LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv.BulkDataGraphTrend();
            foreach (string name in new[] { "BM", "Mix", "Len" })
                Misc.BindingOperations.SetBinding(param, name, trend, name);
            // Len changes after the bindings are made. Mix already carried 3 when its binding was
            // set.
            param.Len = 80;
            Assert.Equal(new[] { 3, 80 }, new[] { trend.Mix, trend.Len });
        }

        [Fact]
        public void GraphParams_MatchParamKeepsTheLayoutsComponents_AndSavesThem()
        {
            string path = Path.Combine(dir, "fixgraph.xml");
            var graphs = new FixGraphParams { FilePath = path };
            graphs.Items.Add(new FixGraphItemParam { ID = 1, Len = 10 });
            graphs.Items.Add(new FixGraphItemParam { ID = 2, Len = 20 });
            graphs.Items.Add(new FixGraphItemParam { ID = 3, Len = 30 });

            // Ids 1 and 3 stay in their list order, 2 is dropped, and 7 adds nothing. The kept
            // items are then saved to FilePath.
            graphs.MatchParam(new[] { 3, 1, 7 });

            Assert.Equal(new[] { 1, 3 }, graphs.Items.Select(p => p.ID));
            var loaded = new FixGraphParams { FilePath = path };
            loaded.Load();
            Assert.Equal(new[] { 1, 3 }, loaded.Items.Select(p => p.ID));
            Assert.Equal(new[] { 10, 30 }, loaded.Items.Select(p => p.Len));
        }

        [Fact]
        public void EvenSpacedBoltMap_LengthAMultipleOfTheInterval_HasNoInvertedBolt()
        {
            BoltMapService map = Loop.Invoke(() => new BoltMapService());
            // 1000 is a multiple of 100. The map comes out as ten bolts, the last ending at 999,
            // one less than 1000.
            Assert.Equal(BoltCreateInfo.CreateAutoMapReturn.OK, new BoltCreateInfo().CreateAutoMap(map, 1000, 100, 0, 100));
            Assert.Equal(10, map.Bolts.Count);
            Assert.DoesNotContain(map.Bolts, b => b.Begin > b.End);
            Assert.Equal(999, map.Bolts.Last().End);
            Loop.Invoke(() => map.Dispose());
        }

        [Fact]
        public void RejectSave_WritesPositionAndHundredthsPerCell_WithoutProfilesReportsFailure()
        {
            string path = Path.Combine(dir, "reject.csv");
            RejectService reject = Loop.Invoke(() => new RejectService());
            var manager = new RejectSaveManager { SavePath = path };
            manager.Init(reject);
            var results = new BlockingCollection<object>();

            // With no profile data set, the callback reports false and no file is written.
            manager.Save((state, ret) => results.Add(ret), null);
            // Take blocks until the callback has added its result.
            Assert.Equal(false, results.Take());
            Assert.False(File.Exists(path));

            // Each cell's position is its index times PosOfGrid: 0 and 10.
            reject.PosOfGrid = 10;
            reject.FilterDatas = new[] { 1234, MyBase.NULL_VALUE };
            reject.SigmaDatas = new[] { 50, 60 };
            // Values are hundredths written with one decimal: 1234 gives 12.3, 50 gives 0.5 and
            // 1200 gives 12.0. A NULL_VALUE cell is written as an empty field.
            reject.RejectDatas = new[] { 1200, 1300 };
            manager.Save((state, ret) => results.Add(ret), null);
            object result;
            // Waits up to 5000 ms for the second result.
            Assert.True(results.TryTake(out result, 5000));
            Assert.Equal(true, result);
            Assert.Equal(new[] { "位置(脉冲),滤波数据,sigma,剔除后", "0,12.3,0.5,12.0", "10,,0.6,13.0" },
                File.ReadAllLines(path, Encoding.GetEncoding("GB2312")));
            Loop.Invoke(() => reject.Dispose());
        }
    }
}
