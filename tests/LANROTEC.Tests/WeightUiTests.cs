using System;
using System.IO;
using LANROTEC.Weight.UI.Client;
using Xunit;

/// <summary>
/// The non-WPF logic of 021 (weigher screens): the client settings in weightparam.xml, which
/// keep the weighers' bin counts (the client is built from them at the next start) and the flow
/// graph settings. The rest of 021 needs WPF (the client shell loads its colours from XAML).
/// </summary>
public class WeightUiTests
{
    /// <summary>
    /// BinCnts (as its JSON text) saves at once, with everything else the object holds; other
    /// changes wait for that save; the graph settings come back into the existing GraphParams.
    /// </summary>
    [Fact]
    public void BinCntsSaveAtOnce_OtherSettingsRideAlong_NextStartLoadsThem()
    {
        string dir = Path.Combine(Path.GetTempPath(), "WeightUiTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        try
        {
            var a = new SysParam();

            a.HasThickness = false;
            a.GraphParams.AxisYRange = 7;
            Assert.True(new SysParam().HasThickness);

            a.BinCnts = new[] { 2, 5 };
            var b = new SysParam();
            Assert.Equal(new[] { 2, 5 }, b.BinCnts);
            Assert.False(b.HasThickness);
            Assert.Equal(7, b.GraphParams.AxisYRange);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }
    }
}
