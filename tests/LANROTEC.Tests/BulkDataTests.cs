using System;
using System.Collections.Generic;
using System.IO;
using FObjBase;
using LANROTEC.Thick.BulkDataModule;
using Misc;
using Xunit;
using static LANROTEC.Thick.BulkDataModule.BULKDATA_OBJ_INTERFACE;

/// <summary>
/// The bulk data store (017): frames added on the server reach a client over loopback, and the
/// new-frame push that feeds the scan history.
/// </summary>
public class BulkDataTests
{
    static string NoFile()
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
    }

    [Fact]
    public void FramesAddedOnTheServerArePushedToTheClient()
    {
        var ep = Loop.NewEP();
        BulkDataService service = null;
        Pack_CallGetFrameDataReturn got = null;
        var client = Loop.Invoke(() =>
        {
            service = new BulkDataService(4, 1, 100, NoFile());
            new BulkDataService_OBJProxy(0, service, 0x603C01);
            FObjSys.Current.Start_Conn_Server(ep, 0x603C01);
            var c = new BulkDataServiceClient(0x603C01);
            FObjSys.Current.Connect_to_Another_OBJSys(ep, c.ID);
            return c;
        });
        Assert.True(Loop.WaitFor(() => client.IsReady));
        // The newest frame mixed over 2 scans, pushed again on every new scan; the first answer
        // (nothing stored yet) also tells the server has taken the subscriptions.
        Loop.Invoke(() => client.GetFrameData(new Pack_CallGetFrameDataParam() { bm = 0, mix = 2, NeedPush = true },
            (state, ret) => got = (Pack_CallGetFrameDataReturn)ret, this));
        Assert.True(Loop.WaitFor(() => got != null));

        Loop.Invoke(() =>
        {
            service.Add(new[] { 100, 200, 300, 400 }, FR_DATA_TYPE.VALID);
            service.Add(new[] { 110, 210, MyBase.NULL_VALUE, 410 }, FR_DATA_TYPE.VALID);
        });
        Assert.True(Loop.WaitFor(() => client.Count == 2 && client.CurrentBookmark == 2 && client.Datas.Count == 2 && got.bookmark == 2));
        Assert.Equal(new[] { 110, 210, MyBase.NULL_VALUE, 410 }, client.Datas[1].m_data);
        // An invalid cell is left out of the average.
        Assert.Equal(new[] { 105, 205, 300, 405 }, got.result);
    }

    [Fact]
    public void AScanIsPushedAsNewFrameWhenTheNextStartsButNotAcrossInitPush()
    {
        var service = new BulkDataService(3, 1, 100, NoFile());
        var pushed = new List<Pack_CallPushNewFrameDataReturn>();
        service.PushNewFrameData(new Pack_CallPushNewFrameDataParam() { mix = 1 }, (state, ret) => pushed.Add((Pack_CallPushNewFrameDataReturn)ret), this);

        service.Add(new[] { 1, 2, 3 }, FR_DATA_TYPE.VALID);
        service.InitPush();
        service.Add(new[] { 4, 5, 6 }, FR_DATA_TYPE.VALID);
        Assert.Empty(pushed);
        service.Add(new[] { 7, 8, 9 }, FR_DATA_TYPE.VALID);
        Assert.Single(pushed);
        Assert.Equal(2, pushed[0].bookmark);
        Assert.Equal(new[] { 4, 5, 6 }, pushed[0].result);
    }

    [Fact]
    public void AMixedFrameAskedWithMixZeroAnswers()
    {
        var service = new BulkDataService(3, 1, 100, NoFile());
        service.Add(new[] { 1, 2, 3 }, FR_DATA_TYPE.VALID);
        Pack_CallGetFrameDataMixReponse got = null;
        service.GetFrameDataMix(new Pack_CallGetFrameDataMixRequest() { bm = 0, mix = 0 },
            (state, ret) => got = (Pack_CallGetFrameDataMixReponse)ret, this);
        Assert.Equal(1, got.bookmark);
        Assert.Equal(DateTime.MinValue, got.act_startDt);
    }
}
