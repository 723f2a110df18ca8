/*
 * Keeps a bounded, in-memory list of measured frames, loads it from a CSV file and saves it back,
 * and serves averaged views of it to asynchronous callers. Each frame holds one integer per bolt
 * along with a bookmark, a time and a type. Bookmarks cycle through 1..4000, and callers address a
 * frame either by an absolute bookmark or by a zero-or-negative offset from the newest frame,
 * which BM2Bookmark and BM2Relative translate. Requests made with NeedPush, or through
 * PushNewFrameData, are kept in dataRequestList and answered again when Add, Change or Clear
 * alters the data; IsFit or IsFit2 decides which requests a change concerns. The Close methods
 * remove requests by comparing the caller's AsyncState and parameters through IsSameParam, while
 * Add, Change and Clear also raise DatasChanged and PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.BulkDataModule
{
  /// <summary>
  /// Serves frame, mix and trend queries with push subscriptions, and accepts Add and Change
  /// writes, all over the one m_fr_data list. No member takes a lock.
  /// </summary>
  public class BulkDataService : IBulkDataService
    , INotifyPropertyChanged
    , IBulkDataServiceAdd
  {
    /// <summary>
    /// Capacity: Load uses it as its row limit and Add uses it to decide when to drop the oldest
    /// frame. Add trims only while the count exceeds it, so the list settles at m_size + 1 frames;
    /// with m_size 100 it holds 101.
    /// </summary>
    int m_size;
    /// <summary>
    /// Number of values per frame. Load builds every m_data array with this length, and GetFrame
    /// and GetFrameMix never read past this index.
    /// </summary>
    int m_nbolts;
    /// <summary>
    /// Bolt number of index 0. Save writes bolt numbers counted from it, and GetTrend and
    /// ChangedEvent subtract it to turn bolt numbers into array indices.
    /// </summary>
    int m_boltno1st;
    #region 測定済frameデータ．
    /// <summary>
    /// Frames in arrival order, oldest first. GetCurrentBookmark and AddedEvent treat the last
    /// element as the newest frame.
    /// </summary>
    private List<FR_DATA> m_fr_data;
    public List<FR_DATA> Datas
    {
      get { return m_fr_data; }
    }
    #endregion

    #region Change Notification
    /// <summary>
    /// Raised with Add after Add, with Replace after Change and with Reset after Clear, so a bound
    /// list can update only the affected item.
    /// </summary>
    public event NotifyDatasChangedEventHandler DatasChanged;
    #endregion//Change Notification
    #region IBulkDataReader property
    int count = 0;
    /// <summary>
    /// Set to Datas.Count after each Add and reset to 0 by ClearedEvent. PropertyChanged fires only
    /// when the value actually differs.
    /// </summary>
    public int Count
    {
      get { return count; }
      set {
        if (count != value)
        {
          count = value;
          NotifyPropertyChanged("Count");
        }
      }
    }
    /// <summary>
    /// Bookmark of the newest frame after an Add, and -1 after Clear.
    /// </summary>
    int currentbookmark = -1;
    public int CurrentBookmark
    {
      get { return currentbookmark; }
      set {
        if (currentbookmark != value)
        {
          currentbookmark = value;
          NotifyPropertyChanged("CurrentBookmark");
        }
      }
    }
    #endregion
    /// <summary>
    /// Starts at -1, grows by one per Add and is capped at Count - 1. GetNewFrameData answers only
    /// once it reaches 1, so a push-new subscriber is first called on the second Add after InitPush
    /// or construction.
    /// </summary>
    int pushmix_max = -1;

    /// <summary>
    /// CSV file used by Load and Save. The four-argument constructor keeps this default when it is
    /// given a null or empty path.
    /// </summary>
    string param_path = "bulk.csv";
    public BulkDataService(
        int nbolts,
        int boltno1st,
        int size
      )
      :this(
          nbolts,
          boltno1st,
          size,
          "bulk.csv"
        )
    { }

    /// <summary>
    /// Stores the sizes before calling Load, because Load compares the file's bolt count with
    /// NBolts and reads at most m_size rows. A missing or mismatched file leaves the list empty.
    /// </summary>
    public BulkDataService(
        int nbolts,
        int boltno1st,
        int size,
        string param_path
      )
    {
      m_nbolts = nbolts;
      m_size = size;
      m_boltno1st = boltno1st;
      m_fr_data = new List<FR_DATA>();

      if (!String.IsNullOrEmpty(param_path))
        this.param_path = param_path;
      Load();
    }
    #region request list
    /// <summary>
    /// One subscription. The runtime type of Param decides which reply is rebuilt on later changes,
    /// AsyncState identifies the caller for duplicate checks and closing, and AsyncDelegate
    /// receives every reply.
    /// </summary>
    private class DataRequest
    {
      public object Param;
      public object AsyncState;
      public AsyncCBHandler AsyncDelegate;
    };
    /// <summary>
    /// Open subscriptions. Each registering method skips a new entry when one with an equal
    /// AsyncState and a Param accepted by IsSameParam already exists.
    /// </summary>
    List<DataRequest> dataRequestList = new List<DataRequest>();
    #endregion

    #region Param Files
    /// <summary>
    /// Replaces the list with rows from param_path. The header is bookmark, time and type followed
    /// by one column per bolt number, so its column count minus 3 must equal NBolts, and its fourth
    /// column gives the first bolt number. Returns false when the file is missing, empty or
    /// mismatched, or when that number does not parse. Otherwise it returns true, even if no data
    /// row was usable.
    /// </summary>
    public bool Load()
    {
      if (!File.Exists(param_path))
        return false;

      //読み込みモード
      StreamReader sr = new StreamReader(param_path);
      string line;

      line = sr.ReadLine();
      if (line == null)
        return false;
      string[] items = line.Split(',');
      int _nbolts = items.Length - 3;
      if (_nbolts != NBolts)
      {
        sr.Close();
        return false;
      }
      int _boltno1st;
      if (!Int32.TryParse(items[3], out _boltno1st))
        return false;
      // Assigning through the property calls Clear when the number differs, which empties the list
      // and raises Reset before any row is read.
      BoltNo1st = _boltno1st;

      m_fr_data.Clear();
      int i = 0;
      // i counts only accepted rows, so lines with an unparsable bookmark, time or type are
      // skipped without using up the m_size limit.
      while (!sr.EndOfStream)
      {
        // Once m_size rows are stored, the remaining lines are left unread and the load still
        // counts as successful.
        if (i >= m_size)
        {
          sr.Close();
          return true;
        }

        line = sr.ReadLine();
        items = line.Split(',');
        FR_DATA data = new FR_DATA();
        if (!Int32.TryParse(items[0], out data.bookmark))
        {
          continue;
        }
        if (!DateTime.TryParse(items[1], out data.timemark))
        {
          continue;
        }
        int iType;
        if (!Int32.TryParse(items[2], out iType))
        {
          continue;
        }
        // The numeric type is cast without a range check, so any integer in the file becomes an
        // FR_DATA_TYPE value.
        data.type = (FR_DATA_TYPE)iType;

        // Cells a row lacks keep the array default of 0, blank or non-numeric cells become
        // NULL_VALUE, and cells beyond m_nbolts are ignored. For example, with 4 bolts the cells
        // 12, empty and x after the type column give 12, NULL_VALUE, NULL_VALUE and 0.
        data.m_data = new int[m_nbolts];
        for (int j = 0; j < items.Length - 3; j++)
        {
          if (j >= m_nbolts)
            break;
          string cellstr = items[j + 3];
          if (string.IsNullOrWhiteSpace(cellstr))
            data.m_data[j] = MyBase.NULL_VALUE;
          else
          {
            if(!Int32.TryParse(items[j + 3], out data.m_data[j]))
              data.m_data[j] = MyBase.NULL_VALUE;
          }
        }
        m_fr_data.Add(data);
        i++;
      }//while
      sr.Close();
      return true;
    }
    /// <summary>
    /// Rewrites param_path from scratch in the layout Load reads. The header lists bolt numbers
    /// BoltNo1st..BoltNo1st+NBolts-1, and each row holds the bookmark, the time to the second, the
    /// numeric type and then one cell per bolt.
    /// </summary>
    public void Save()
    {
      //保存しない
      if (string.IsNullOrEmpty(param_path))
        return;

      //書き込みモード
      StreamWriter sw = new StreamWriter(param_path, false);
      // Load takes the fourth header column as the first bolt number, so the bolt numbers must
      // follow these three names.
      sw.Write("bookmark,time,type");
      for(int i=0; i < NBolts; i++)
        sw.Write(","+(BoltNo1st + i).ToString());
      sw.WriteLine();
      for (int i = 0; i < m_fr_data.Count; i++)
      {
        var line = m_fr_data[i].bookmark.ToString()
              +"," + m_fr_data[i].timemark.ToString("yyyy/MM/dd HH:mm:ss")
              + "," + ((int)m_fr_data[i].type).ToString() + ",";
        for (int j = 0; j < m_nbolts; j++)
        {
          // Values that fail MyBase.ISVALIDATA are written as empty cells, which Load turns back
          // into NULL_VALUE.
          if(MyBase.ISVALIDATA(m_fr_data[i].m_data[j]))
            line += m_fr_data[i].m_data[j].ToString();
          // No separator follows the last bolt, so every row has exactly 3 + m_nbolts columns,
          // matching the header.
          if(j != m_nbolts-1)
            line += ",";
        }
        sw.WriteLine(line);
      }
      sw.Flush();
      sw.Close();
    }
    #endregion
    #region IBulkDataService Members

    /// <summary>
    /// Only registers a subscription and sends no immediate reply. AddedEvent answers it later
    /// through GetNewFrameData each time a frame is added.
    /// </summary>
    public void PushNewFrameData(
                                BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam param,
                                AsyncCBHandler AsyncDelegate,
                                object AsyncState
                              )
    {
      if (!dataRequestList.Exists(
              dr => object.Equals(dr.AsyncState, AsyncState)
                    && IsSameParam(dr.Param, param)))
      {
        dataRequestList.Add(
                                new DataRequest
                                {
                                  Param = param,
                                  AsyncState = AsyncState,
                                  AsyncDelegate = AsyncDelegate
                                }
                              );
      }
    }
    /// <summary>
    /// Builds the push-new reply: the average of up to param.mix frames ending at offset -1, which
    /// BM2Bookmark resolves to the frame just before the newest, plus that frame's bookmark, time
    /// and type. When that frame is absent, the reply carries only mix.
    /// </summary>
    private void GetNewFrameData(
                                BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam param,
                                AsyncCBHandler AsyncDelegate,
                                object AsyncState
                              )
    {
      // Sends no reply until two frames have been added since InitPush; see pushmix_max.
      if (pushmix_max < 1)
        return;
      int[] result;
      GetFrame(
                out result,
                -1,
                param.mix,
                0,
                NBolts
              );
      BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn ret =
          new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn
          {
            mix = param.mix
          };
      FR_DATA fr_data = GetBulkFrame(-1);
      if (fr_data != null)
      {
        ret.bookmark = fr_data.bookmark;
        ret.dt = fr_data.timemark;
        ret.type = fr_data.type;
        ret.result = result;
      }
      AsyncDelegate(AsyncState, ret);
    }

    /// <summary>
    /// Registers the caller first when NeedPush is set, then replies at once with the averaged full
    /// frame for param.bm. When bm resolves to no stored frame, the reply carries only NeedPush, bm
    /// and mix and has no result.
    /// </summary>
    public void GetFrameData(
                                BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam param,
                                AsyncCBHandler AsyncDelegate,
                                object AsyncState
                              )
    {
      if (param.NeedPush == true)
      {
        if (!dataRequestList.Exists(
                dr => object.Equals(dr.AsyncState, AsyncState)
                      && IsSameParam(dr.Param, param)))
        {
          dataRequestList.Add(
                                  new DataRequest
                                  {
                                    Param = param,
                                    AsyncState = AsyncState,
                                    AsyncDelegate = AsyncDelegate
                                  }
                                );
        }
      }
      int[] result;
      GetFrame(
                out result,
                param.bm,
                param.mix,
                0,
                NBolts
              );

      BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn ret =
          new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn
          {
            NeedPush = param.NeedPush,
            bm = param.bm,
            mix = param.mix
          };
      FR_DATA fr_data = GetBulkFrame(param.bm);
      if (fr_data != null)
      {
        ret.bookmark = fr_data.bookmark;
        ret.dt = fr_data.timemark;
        ret.fromBoltIndex = 0;
        // result has NBolts cells here, so the range reported is 0..NBolts-1.
        ret.toBoltIndex = result.Length - 1;
        ret.type = fr_data.type;
        ret.result = result;
      }
      AsyncDelegate(AsyncState, ret);
    }
    /// <summary>
    /// Reply used by ChangedEvent and AddedEvent. It averages only bolts
    /// boltIndex..boltIndex+len-1, and fromBoltIndex and toBoltIndex tell the receiver where those
    /// cells belong in the full frame.
    /// </summary>
    private void GetFrameData(
                                BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam param,
                                AsyncCBHandler AsyncDelegate,
                                object AsyncState,
                                int boltIndex,
                                int len
                              )
    {
      int[] result;
      GetFrame(
                out result,
                param.bm,
                param.mix,
                boltIndex,
                len
              );

      BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn ret =
          new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn
          {
            NeedPush = param.NeedPush,
            bm = param.bm,
            mix = param.mix
          };
      FR_DATA fr_data = GetBulkFrame(param.bm);
      if (fr_data != null)
      {
        ret.bookmark = fr_data.bookmark;
        ret.dt = fr_data.timemark;
        ret.fromBoltIndex = boltIndex;
        ret.toBoltIndex = boltIndex + len - 1;
        ret.type = fr_data.type;
        ret.result = result;
      }
      AsyncDelegate(AsyncState, ret);
    }
    /// <summary>
    /// Matches two push-new parameters by mix alone, and returns false when either object is of
    /// another type.
    /// </summary>
    private bool IsSameParam_PushNewFrameData(
                          object src,
                          object dest
                        )
    {
      if (src is BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam
          && dest is BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam)
      {
        BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam _src =
            src as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam;
        BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam _dest =
            dest as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam;
        if (_src.mix == _dest.mix)
        {
          return true;
        }
        else
          return false;
      }
      else
        return false;
    }
    /// <summary>
    /// Compares only Pack_CallClosePushFrameData objects, by bm and mix. Any other pair of types
    /// returns false.
    /// </summary>
    private bool IsSameParam_GetFrameData(
                          object src,
                          object dest
                        )
    {
      if (src is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData
          && dest is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData)
      {
        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData _src =
            src as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData;
        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData _dest =
            dest as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData;
        if (_src.bm == _dest.bm
            && _src.mix == _dest.mix)
        {
          return true;
        }
        else
          return false;
      }
      else
        return false;
    }
    /// <summary>
    /// Compares only Pack_CallClosePushTrendData objects, by mix and the bolt-number range; len is
    /// not compared.
    /// </summary>
    private bool IsSameParam_GetTrendData(
                          object src,
                          object dest
                        )
    {
      if (src is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData
          && dest is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData)
      {
        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData _src =
            src as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData;
        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData _dest =
            dest as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData;
        if (_src.mix == _dest.mix
            && _src.fromBoltNo == _dest.fromBoltNo
            && _src.toBoltNo == _dest.toBoltNo)
        {
          return true;
        }
        else
          return false;
      }
      else
        return false;
    }
    /// <summary>
    /// Leaves the comparison to Pack_CallClosePushFrameDataMixRequest.IsSame when both objects have
    /// that type.
    /// </summary>
    private bool IsSameParam_GetFrameDataMix(
                          object src,
                          object dest
                        )
    {
      if ( src is Pack_CallClosePushFrameDataMixRequest
          && dest is Pack_CallClosePushFrameDataMixRequest )
      {
        return ((Pack_CallClosePushFrameDataMixRequest)src).IsSame(
                                      (Pack_CallClosePushFrameDataMixRequest)dest);
      }
      else
        return false;
    }
    /// <summary>
    /// Returns true when any of the four typed comparers accepts the pair. Each comparer rejects
    /// pairs that are not both of its own type.
    /// </summary>
    private bool IsSameParam(
                          object src,
                          object dest
                        )
    {
      if (IsSameParam_GetFrameData(src, dest))
        return true;
      else if (IsSameParam_GetTrendData(src, dest))
        return true;
      else if (IsSameParam_PushNewFrameData(src, dest))
        return true;
      else if (IsSameParam_GetFrameDataMix(src, dest))
        return true;
      else
        return false;
    }

    /// <summary>
    /// Registers the caller when NeedPush is set, then replies with up to param.len trend points,
    /// newest first, over the requested bolt-number range. When no frame is found, result and
    /// edit_position keep their defaults.
    /// </summary>
    public void GetTrendData(
                                BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam param,
                                AsyncCBHandler AsyncDelegate,
                                object AsyncState
                              )
    {
      if (param.NeedPush == true)
      {
        if (!dataRequestList.Exists(
                dr => object.Equals(dr.AsyncState, AsyncState)
                      && IsSameParam(dr.Param, param)))
        {
          dataRequestList.Add(
                                  new DataRequest
                                  {
                                    Param = param,
                                    AsyncState = AsyncState,
                                    AsyncDelegate = AsyncDelegate
                                  }
                                );
        }
      }

      TrendDataCell[] result;
      GetTrend(
                  out result,
                  param.len,
                  param.mix,
                  param.fromBoltNo,
                  param.toBoltNo
                );

      BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn ret =
          new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn();
      ret.NeedPush = param.NeedPush;
      ret.len = param.len;
      ret.mix = param.mix;
      ret.fromBoltNo = param.fromBoltNo;
      ret.toBoltNo = param.toBoltNo;
      if (result != null)
      {
        ret.edit_position = 0;
        ret.result = result;
      }
      AsyncDelegate(AsyncState, ret);
    }
    /// <summary>
    /// Removes every subscription whose AsyncState equals the caller's and whose stored Param
    /// IsSameParam accepts together with param.
    /// </summary>
    public void ClosePushFrameData(
                      BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData param,
                      object AsyncState
                    )
    {
      dataRequestList.RemoveAll(
                                  dr => object.Equals(dr.AsyncState, AsyncState)
                                    && IsSameParam(dr.Param, param)
                                );
    }
    /// <summary>
    /// Same removal rule as ClosePushFrameData, applied with a push-new close parameter.
    /// </summary>
    public void ClosePushNewFrameData(
                BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData  param,
                object AsyncState
              )
    {
      dataRequestList.RemoveAll(
                                  dr => object.Equals(dr.AsyncState, AsyncState)
                                    && IsSameParam(dr.Param, param)
                                );
    }
    /// <summary>
    /// Same removal rule, applied with a trend close parameter, which IsSameParam compares by mix
    /// and bolt range.
    /// </summary>
    public void ClosePushTrendData(
                    BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData param,
                    object AsyncState
                  )
    {
      dataRequestList.RemoveAll(
                                  dr => object.Equals(dr.AsyncState, AsyncState)
                                    && IsSameParam(dr.Param, param)
                                );
    }
    /// <summary>
    /// Registers the caller when NeedPush is set, then replies over all bolts through the private
    /// overload.
    /// </summary>
    public void GetFrameDataMix(
                                  Pack_CallGetFrameDataMixRequest param,
                                  AsyncCBHandler AsyncDelegate,
                                  object AsyncState
                                )
    {
      if (param.NeedPush == true)
      {
        if (!dataRequestList.Exists(
                dr => object.Equals(dr.AsyncState, AsyncState)
                      && IsSameParam(dr.Param, param)))
        {
          dataRequestList.Add(
                                  new DataRequest
                                  {
                                    Param = param,
                                    AsyncState = AsyncState,
                                    AsyncDelegate = AsyncDelegate
                                  }
                                );
        }
      }
      GetFrameDataMix(
                          param,
                          AsyncDelegate,
                          AsyncState,
                          0,
                          NBolts
                        );
    }
    /// <summary>
    /// Builds a mix reply: a per-bolt Avg and Sigma over the frames from param.bm back towards
    /// param.start_dt. The time of the oldest frame actually used goes into act_startDt.
    /// </summary>
    private void GetFrameDataMix(
                                  Pack_CallGetFrameDataMixRequest param,
                                  AsyncCBHandler AsyncDelegate,
                                  object AsyncState,
                                  int boltIndex,
                                  int len
                                )
    {
      FrameDataCell[] result;
      int act_startBookmark;
      GetFrameMix(
                          out result,
                          out act_startBookmark,
                          param.bm,
                          param.mix,
                          boltIndex,
                          len,
                          param.start_dt
                        );

      Pack_CallGetFrameDataMixReponse ret =
          new Pack_CallGetFrameDataMixReponse
          {
            NeedPush = param.NeedPush,
            bm = param.bm,
            mix = param.mix,
            start_dt = param.start_dt
          };
      FR_DATA fr_data = GetBulkFrame(param.bm);
      if (fr_data != null)
      {
        ret.bookmark = fr_data.bookmark;
        ret.dt = fr_data.timemark;
        ret.fromBoltIndex = boltIndex;
        ret.toBoltIndex = boltIndex + len - 1;
        ret.type = fr_data.type;
        ret.result = result;
        // A bookmark is always at least 1, so this holds whenever GetFrameMix collected a frame.
        // That is every time the frame for param.bm exists.
        if (act_startBookmark > 0)
        {
          // act_startBookmark is an absolute bookmark taken from the same list, so this lookup
          // returns the oldest frame GetFrameMix averaged.
          var act_startData = GetBulkFrame(act_startBookmark);
          ret.act_startDt = act_startData.timemark;
        }
      }
      AsyncDelegate(AsyncState, ret);
    }
    /// <summary>
    /// Removes the matching mix subscriptions, using the same AsyncState and IsSameParam rule as
    /// the other Close methods.
    /// </summary>
    public void ClosePushFrameDataMix(
                        Pack_CallClosePushFrameDataMixRequest param,
                        object AsyncState
                      )
    {
      dataRequestList.RemoveAll(
                                  dr => object.Equals(dr.AsyncState, AsyncState)
                                    && IsSameParam(dr.Param, param)
                                );
    }

    /// <summary>
    /// Removes every subscription whose AsyncState satisfies match, whatever its Param type,
    /// without comparing any parameters.
    /// </summary>
    public void ClosePush(Predicate<object> match)
    {
      dataRequestList.RemoveAll(
                                  dr => match(dr.AsyncState)
                                );
    }

    #endregion

    #region IBulkData Methods


    /// <summary>
    /// Empties the list, then notifies subscribers through ClearedEvent. NBolts and BoltNo1st call
    /// this before storing their new value, so the replies sent from there still use the old sizes.
    /// </summary>
    public void Clear()
    {
      m_fr_data.Clear();
      ClearedEvent();
    }

    /// <summary>
    /// Always true, so the data counts as ready as soon as the constructor returns.
    /// </summary>
    public bool IsReady
    {
      get { return true; }
    }
    /// <summary>
    /// Resets the counters and raises Reset. Only frame and trend subscribers then get a reply: an
    /// empty one with bookmark -1, type INVALID and a null result. Mix and push-new subscribers get
    /// none.
    /// </summary>
    private void ClearedEvent()
    {
      CurrentBookmark = -1;
      Count = 0;

      if (DatasChanged != null)
        DatasChanged(this, new NotifyDatasChangedEventArgs
                      {
                        Action = NotifyDatasChangedAction.Reset
                      });
      foreach (DataRequest dr in this.dataRequestList)
      {
        if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam)
        {
          BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam param =
                          dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam;
          BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn ret =
            new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn();
          ret.NeedPush = param.NeedPush;
          ret.bm = param.bm;
          ret.mix = param.mix;
          ret.bookmark = -1;
          ret.dt = DateTime.MinValue;
          ret.fromBoltIndex = 0;
          ret.toBoltIndex = NBolts - 1;
          ret.type = FR_DATA_TYPE.INVALID;
          ret.result = null;
          dr.AsyncDelegate(dr.AsyncState, ret);
        }
        else if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam)
        {
          BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam param =
                          dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam;
          BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn ret =
            new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn();
          ret.NeedPush = param.NeedPush;
          ret.len = param.len;
          ret.mix = param.mix;
          ret.fromBoltNo = param.fromBoltNo;
          ret.toBoltNo = param.toBoltNo;
          ret.edit_position = 0;
          ret.result = null;

          dr.AsyncDelegate(dr.AsyncState, ret);
        }
      }
    }

    /// <summary>
    /// ある測定と関連するリクエストかどうか，関連する時間範囲にあるかどうか．
    /// </summary>
    /// <param name="dr"></param>
    /// <param name="bm_relative"></param>
    /// <returns></returns>
    private bool IsFit(DataRequest dr, int bm_relative)
    {
      // A frame or mix request at relative offset r with mix m covers the changed frame when r - m
      // < bm_relative <= r. For example, r = -1 and m = 3 covers offsets -3, -2 and -1, which are
      // exactly the frames its average uses.
      if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam)
      {
        var param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam;
        int _bm_relative = BM2Relative(param.bm);
        if (_bm_relative - param.mix < bm_relative
            && _bm_relative >= bm_relative)
          return true;
        else
          return false;
      }
      else if (dr.Param is Pack_CallGetFrameDataMixRequest)
      {
        var param = dr.Param as Pack_CallGetFrameDataMixRequest;
        int _bm_relative = BM2Relative(param.bm);
        if (_bm_relative - param.mix < bm_relative
            && _bm_relative >= bm_relative)
          return true;
        else
          return false;
      }
      else if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam)
      {
        // Trend requests are measured from offset -1, where GetTrend begins, so changes at offsets
        // -m..-1 concern them.
        var param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam;
        if (BM2Relative(-1) - param.mix < bm_relative
            && BM2Relative(-1) >= bm_relative )
          return true;
        else
          return false;
      }
      else
        return false;
    }

    /// <summary>
    /// Reacts to Change. It raises Replace for the changed frame, then re-sends to each subscriber
    /// whose window covers that frame. Frame and mix subscribers receive only the changed bolt
    /// range.
    /// </summary>
    private void ChangedEvent(
                                FR_DATA fr_data,
                                int boltIndex,
                                int len
                              )
    {
      int bookmark = fr_data.bookmark;
      int bm_relative = BM2Relative(bookmark);
      // Where is lazy, so IsFit runs again each time the sequence is enumerated, against
      // dataRequestList as it is at that moment.
      var fit_recallist = dataRequestList.Where(
                                                _dr => this.IsFit(_dr, bm_relative)
                                              );
      if (Datas != null
          && DatasChanged != null)
      {
        // The index of the changed frame within Datas goes into NewStartingIndex.
        int newStartingIndex = Datas.FindLastIndex(d => d == fr_data);
        DatasChanged(
          this,
          new NotifyDatasChangedEventArgs
          {
            Action = NotifyDatasChangedAction.Replace,
            Items = new List<FR_DATA> { fr_data },
            NewStartingIndex = newStartingIndex
          });
      }
      if (fit_recallist.Count() > 0)
      {
        foreach (DataRequest dr in fit_recallist)
        {
          if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam)
          {
            var param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam;
            GetFrameData(
                    param,
                    dr.AsyncDelegate,
                    dr.AsyncState,
                    boltIndex,
                    len
                  );
          }
          else if (dr.Param is Pack_CallGetFrameDataMixRequest)
          {
            var param = dr.Param as Pack_CallGetFrameDataMixRequest;
            GetFrameDataMix(
                    param,
                    dr.AsyncDelegate,
                    dr.AsyncState,
                    boltIndex,
                    len
                  );
          }
          else if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam)
          {
            BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam
                param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam;

            // Changes at offsets outside -mix..-1 end the method at one of these two returns.
            if (bm_relative > -1)
              return;
            if (bm_relative < -param.mix)
              return;

            int sBolt = boltIndex;
            int eBolt = boltIndex + len - 1;
            // Bolt numbers become indices and are tested for overlap. With changed indices 10..19,
            // a request starting at index 25 gives rel 15 and rel2 25 - 19 = 6, so it is skipped.
            // A request for indices 5..8 gives rel -5 and rel2 10 - 8 = 2, so it is skipped too.
            int rel = param.fromBoltNo - BoltNo1st - sBolt;
            int rel2;
            if (rel > 0)
              rel2 = param.fromBoltNo - BoltNo1st - eBolt;
            else
              rel2 = sBolt - (param.toBoltNo - BoltNo1st);
            if (rel2 > 0)
              continue;

            TrendDataCell[] result;
            // Recomputes param.mix trend points, not param.len, and sends them with edit_position
            // 0.
            GetTrend(
                        out result,
                        param.mix,
                        param.mix,
                        param.fromBoltNo,
                        param.toBoltNo
                      );

            // An empty recomputation sends nothing to this subscriber.
            if ((result == null)
                || (result.Length == 0))
              continue;

            BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn ret =
                new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn();
            ret.NeedPush = param.NeedPush;
            ret.len = param.len;
            ret.mix = param.mix;
            ret.fromBoltNo = param.fromBoltNo;
            ret.toBoltNo = param.toBoltNo;
            ret.edit_position = 0;
            ret.result = result;
            dr.AsyncDelegate(dr.AsyncState, ret);
          }
        }
      }
    }
    /// <summary>
    /// Chooses who hears about a new frame: frame and mix requests whose bm is zero or negative,
    /// because those offsets now resolve to a different frame, plus every trend and push-new
    /// request. Requests with a positive, absolute bookmark get nothing.
    /// </summary>
    private bool IsFit2(DataRequest dr)
    {
      if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam)
      {
        var param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam;
        if (param.bm <= 0)
          return true;
        else
          return false;
      }
      else if (dr.Param is Pack_CallGetFrameDataMixRequest)
      {
        var param = dr.Param as Pack_CallGetFrameDataMixRequest;
        if (param.bm <= 0)
          return true;
        else
          return false;
      }
      else if (dr.Param is  BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam)      {
        return true;
      }
      else if (dr.Param is  BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam)
      {
        return true;
      }
      else
        return false;
    }
    /// <summary>
    /// Runs after Add has appended a frame, so Datas.Last() is the new frame. It updates Count and
    /// CurrentBookmark, raises Add at the last index, then re-sends to the subscribers IsFit2
    /// selects.
    /// </summary>
    private void AddedEvent()
    {
      Count = Datas.Count();
      CurrentBookmark = Datas.Last().bookmark;
      if (Datas != null
          && DatasChanged != null)
      {
        DatasChanged(
            this,
            new NotifyDatasChangedEventArgs
            {
              Action = NotifyDatasChangedAction.Add,
              Items = new List<FR_DATA> { Datas.Last() },
              NewStartingIndex = Datas.Count() - 1
            });
      }

      var fit_recallist = dataRequestList.Where(_dr => this.IsFit2(_dr));
      if (fit_recallist.Count() > 0)
      {
        foreach (DataRequest dr in fit_recallist)
        {
          if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam)
          {
            GetNewFrameData(
                    dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam,
                    dr.AsyncDelegate,
                    dr.AsyncState
                  );
          }
          else if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam)
          {
            var param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam;
            // Frame and mix subscribers get the whole frame again, because a new frame shifts what
            // their relative bm points at.
            GetFrameData(
                    param,
                    dr.AsyncDelegate,
                    dr.AsyncState,
                    0,
                    NBolts
                  );
          }
          else if (dr.Param is Pack_CallGetFrameDataMixRequest)
          {
            var param = dr.Param as Pack_CallGetFrameDataMixRequest;
            GetFrameDataMix(
                    param,
                    dr.AsyncDelegate,
                    dr.AsyncState,
                    0,
                    NBolts
                  );
          }
          else if (dr.Param is BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam)
          {
            BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam
                param = dr.Param as BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam;

            TrendDataCell[] result;
            // Computes only one trend point, starting at offset -1, and sends it with
            // edit_position 1.
            GetTrend(
                        out result,
                        1,
                        param.mix,
                        param.fromBoltNo,
                        param.toBoltNo
                      );

            if (result == null)
              continue;
            if (result.Length == 0)
              continue;

            BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn ret =
                new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn();
            ret.NeedPush = param.NeedPush;
            ret.len = param.len;
            ret.mix = param.mix;
            ret.fromBoltNo = param.fromBoltNo;
            ret.toBoltNo = param.toBoltNo;
            ret.edit_position = 1;
            ret.result = result;
            dr.AsyncDelegate(dr.AsyncState, ret);
          }
        }
      }
    }
    #endregion
    #region IBulkData Internal Utilities


    /// <summary>
    /// 最大bookmarkを返す．
    /// </summary>
    /// <returns>-1：無測定（レコード空）．それ以外：最大bookmark．</returns>
    private int GetCurrentBookmark()
    {
      // The last element is the newest because Add always appends and Save writes the list in
      // order.
      FR_DATA last = m_fr_data.Last();
      if (last == null)
        return -1;
      else
        return last.bookmark;
    }
    /// <summary>
    /// Bookmarks run from MinBookmark to MaxBookmark and then wrap, giving a ring of 4000 values.
    /// </summary>
    int MaxBookmark
    {
      get { return 4000; }
    }
    int MinBookmark
    {
      get { return 1; }
    }
    /// <summary>
    /// 指定したbookmarkの次に来るbookmarkを返す．
    /// "最大bookmark"指定の場合は，次は"最小bookmark"となる．
    /// </summary>
    /// <param name="bookmark">負値：1を返す．</param>
    /// <returns></returns>
    private int GetNextBookmark(int bookmark)
    {
      // A negative input starts the sequence at 1. Otherwise 4000 is followed by 1.
      if (bookmark < 0)
        return 1;

      bookmark++;
      if (bookmark > MaxBookmark)
        bookmark = MinBookmark;
      return bookmark;
    }
    private int GetPreBookmark(int bookmark)
    {
      // Steps back with wrap, so 1 is preceded by 4000. A negative input also returns 1.
      if (bookmark < 0)
        return 1;

      bookmark--;
      if (bookmark < MinBookmark)
        bookmark = MaxBookmark;
      return bookmark;
    }

    /// <summary>
    /// 指定したbmの測定のbookmarkを返す．
    /// </summary>
    /// <param name="bm"></param>
    /// <returns></returns>
    private int GetBulkBookmark(int bm)
    {
      // Returns -1 when bm matches no stored frame.
      FR_DATA get_data = GetBulkFrame(bm);
      if (get_data == null)
      {
        return -1;
      }
      return get_data.bookmark;
    }

    /// <summary>
    /// 指定したbmの測定を取得する．
    /// </summary>
    /// <param name="bm"></param>
    /// <returns></returns>
    private FR_DATA GetBulkFrame(int bm)
    {
      // Checked first because BM2Bookmark reads the last element of the list.
      if (m_fr_data.Count == 0)
        return null;

      int bookmark = BM2Bookmark(bm);

      FR_DATA get_data;
      try
      {
        // Find scans linearly and yields null when no frame carries that bookmark, for example
        // when an offset reaches back past the oldest frame kept.
        get_data = m_fr_data.Find(dat => dat.bookmark == bookmark);
      }
      catch
      {
        get_data = null;
      }
      return get_data;
    }

    /// <summary>
    /// 現在からの相対編みなぼくまーくから絶対編みなぼくまーくをもとめる．
    /// </summary>
    /// <param name="bm"></param>
    /// <returns></returns>
    private int BM2Bookmark(int bm)
    {
      // Positive values are already bookmarks and pass through. Zero is the newest frame and -1
      // the one before it. Results below 1 wrap: with newest 3 and bm -5 the sum is -2, and 4000 -
      // (1 + 2 - 1) gives 3998, which is 3 stepped back five times.
      if (bm > 0)
      {
        return bm;
      }
      else
      {
        int bookmark = GetCurrentBookmark();
        bookmark += bm;
        if (bookmark < MinBookmark)
        {
          bookmark = MaxBookmark - (MinBookmark - bookmark - 1);
        }
        return bookmark;
      }
    }
    private int BM2Relative(int bm)
    {
      // Offsets pass through unchanged, while an absolute bookmark becomes its distance back from
      // the newest. With newest 5 and bookmark 3998, 3998 - 5 = 3993 is positive, so 4000 is
      // subtracted to give -7.
      if (bm <= 0)
        return bm;
      int bookmark = bm;
      int cur_bm = GetCurrentBookmark();
      int rel_bm = bookmark - cur_bm;
      if (rel_bm > 0)
      {//Overflow
        rel_bm -= MaxBookmark - MinBookmark + 1;
      }
      return rel_bm;
    }

    /// <summary>
    /// 平均トレンドデータを求める．
    /// </summary>
    /// <param name="len"></param>
    /// <param name="mix"></param>
    /// <param name="avg_from"></param>
    /// <param name="avg_to"></param>
    /// <returns></returns>
    private bool GetTrend(out TrendDataCell[] result,
                            int len, int mix,
                            int avg_from, int avg_to)
    {
      // Unlike GetFrame and GetFrameMix, zero is also raised to 1 here.
      if (mix <= 0)
        mix = 1;  //混合数= 1 = 平均化しない．

      int bm = -1;  //bm : 最新データ
      FR_DATA_TYPE _type;
      DateTime _time;

      // avg_from and avg_to arrive as bolt numbers and become indices. An invalid or negative one
      // selects the whole range, and a reversed pair is swapped, so with BoltNo1st 100 the numbers
      // 104 and 101 become indices 1..4.
      if (!MyBase.ISVALIDATA(avg_from)
          || !MyBase.ISVALIDATA(avg_to))
      {
        avg_from = 0;
        avg_to = NBolts;
      }
      else
      {
        avg_from -= BoltNo1st;
        avg_to -= BoltNo1st;
        if (avg_from < 0 || avg_to < 0)
        {
          avg_from = 0;
          avg_to = NBolts;
        }
        else if (avg_to < avg_from)
        {
          int temp = avg_to;
          avg_to = avg_from;
          avg_from = temp;
        }
      }
      var answer = new List<TrendDataCell>();
      // Each pass makes one point. It averages up to mix frames of the current frame's type going
      // back, then moves bm one bookmark back, so the windows overlap. With len 3 and mix 2 the
      // points cover {n, n-1}, {n-1, n-2} and {n-2, n-3}, where n is the frame at offset -1.
      for (int i = 0; i < len; i++)
      {
        // The first pass resolves offset -1 through BM2Bookmark, and later passes use absolute
        // bookmarks. Running out of frames ends the trend early with fewer points.
        FR_DATA cur = GetBulkFrame(bm);
        if (cur == null)
        {
          //No Data
          break;
        }
        bm = cur.bookmark;            //次回用に保存しておく
        _type = cur.type;
        _time = cur.timemark;
        int this_bm = bm;
        var _values = new List<int>();
        for (int j = 0; j < mix; j++)
        {
          if (j > 0)
          {
            cur = GetBulkFrame(this_bm);
            if (cur == null)
            {
              break;
            }
            // A frame of another type ends the window, so a point near a type change averages
            // fewer frames.
            if (cur.type != _type)
            {
              break/*以失為当長*/;
            }
          }

          // Values from all frames and bolts in the window are pooled into one list before Avg and
          // Sigma. Take(avg_to - avg_from + 1) includes both ends of the index range.
          _values.AddRange(
                              cur.m_data.Skip(avg_from)
                                        .Take(avg_to - avg_from + 1)
                          );

          this_bm = GetPreBookmark(this_bm);
        }
        int avg = Misc.MyMath.Avg(_values.ToArray()); 
        int sigma  = Misc.MyMath.Sigma(_values.ToArray()); 

        answer.Add(
                    new TrendDataCell
                    {
                      Avg = avg,
                      Sigma = sigma,
                      Time = _time,
                      Type = _type
                    }
                  );
        bm = this.GetPreBookmark(bm);
      }
      // When no point was produced, result is null and the method returns false.
      if(answer.Count == 0)
      {
        result = null;
        return false;
      }
      result = answer.ToArray();
      return true;
    }

    /// <summary>
    /// 測定を取得する．．
    /// </summary>
    /// <param name="result"></param>
    /// <param name="bm"></param>
    /// <param name="mix"></param>
    /// <param name="start_boltIndex"></param>
    /// <param name="len"></param>
    /// <returns></returns>
    private bool GetFrame(
                            out int[] result,
                            int bm,
                            int mix,
                            int start_boltIndex,
                            int len
                          )
    {
      // Only a negative mix becomes 1. A mix of 0 collects no frames, so every cell in the range
      // becomes NULL_VALUE.
      if (mix < 0)
        mix = 1;  //混合数= 1 = 平均化しない．


      result = null;
      FR_DATA cur = GetBulkFrame(bm);
      if (cur == null)
        return false;

      int bookmark = cur.bookmark;            //次回用に保存しておく
      FR_DATA_TYPE _type = cur.type;

      List<FR_DATA> _datas = new List<FR_DATA>();
      result = new int[len];
      int j = 0;
      // Walks back from the found frame and stops early at a missing frame or a type change.
      // Afterwards mix holds the number of frames actually collected.
      for (; j < mix; j++)
      {
        if (j > 0)
        {
          cur = GetBulkFrame(bookmark);
          if (cur == null)
          {
            mix = j;
            break;
          }
          if (cur.type != _type)
          {
            mix = j;
            break/*以失為当長*/ ;
          }
        }
        _datas.Add(cur);
        bookmark = this.GetPreBookmark(bookmark);
      }
      mix = j;

      // When start_boltIndex + len exceeds m_nbolts, the cells past it keep their default 0.
      for (int i = start_boltIndex; i < start_boltIndex + len && i < m_nbolts; i++)
      {
        int accum = 0;
        int count = 0;
        for (j = 0; j < mix; j++)
        {
          int data = _datas[j].m_data[i];
          if (MyBase.ISVALIDATA(data))
          {
            accum += data;
            count++;
          }
        }
        // Integer average over valid values only: 10, NULL_VALUE and 13 give 23 / 2 = 11. A bolt
        // with no valid value stays NULL_VALUE.
        if (count > 0)
        {
          result[i - start_boltIndex] = accum / count;
        }
        else
        {
          result[i - start_boltIndex] = MyBase.NULL_VALUE;
        }
      }
      return true;
    }
    /// <summary>
    /// Like GetFrame, but it also stops at frames older than start_dt and fills FrameDataCell
    /// values with Avg and Sigma. start_bookmark ends as the oldest bookmark used, or -1 when bm
    /// matches no frame.
    /// </summary>
    private bool GetFrameMix(
                              out FrameDataCell[] result,
                              out int start_bookmark,
                              int bm,
                              int mix,
                              int start_boltIndex,
                              int len,
                              DateTime start_dt
                            )
    {
      if (mix < 0)
        mix = 1;  //混合数= 1 = 平均化しない．

      result = null;
      start_bookmark = -1;
      FR_DATA cur = GetBulkFrame(bm);
      if (cur == null)
        return false;

      // If the starting frame is itself older than start_dt, start_dt moves back to that frame's
      // time, so the frame is still used.
      if (cur.timemark < start_dt)
        start_dt = cur.timemark;
      int bookmark = cur.bookmark;            //次回用に保存しておく
      FR_DATA_TYPE _type = cur.type;
      List<FR_DATA> _datas = new List<FR_DATA>();
      result = new FrameDataCell[len];

      int j = 0;
      for (; j < mix; j++)
      {
        if (j > 0)
        {
          cur = GetBulkFrame(bookmark);
          if (cur == null)
          {
            break;
          }
          if (cur.type != _type)
          {
            break/*以失為当長*/ ;
          }
          if(cur.timemark < start_dt)
          {
            break;
          }
        }
        _datas.Add(cur);
        start_bookmark = bookmark;
        bookmark = this.GetPreBookmark(bookmark);
      }
      mix = j;
      List<int> _values = new List<int>();
      for (int i = start_boltIndex; i < start_boltIndex + len && i < m_nbolts; i++)
      {
        j = 0;
        for (; j < mix; j++)
        {
          // Every value of this bolt across the collected frames, including NULL_VALUE cells, goes
          // to MyMath. _values is cleared after each bolt.
          int data = _datas[j].m_data[i];
          _values.Add(data);
        }
        FrameDataCell cell = new FrameDataCell()
                                  {
                                    Avg = Misc.MyMath.Avg(_values),
                                    Sigma = Misc.MyMath.Sigma(_values)
                                  };
        _values.Clear();
        result[i - start_boltIndex] = cell;
      }
      return true;
    }

    public int NBolts
    {
      get { return m_nbolts; }
      // Changing the bolt count clears all frames first, since the stored arrays have the old
      // length.
      set {
        if (m_nbolts != value)
        {
          Clear();
          m_nbolts = value;
          NotifyPropertyChanged("NBolts");
        }
      }
    }

    public int BoltNo1st
    {
      get { return m_boltno1st; }
      // Clears before renumbering, which is why Load's assignment empties the list when the file's
      // first bolt number differs.
      set {
        if (m_boltno1st != value)
        {
          Clear();
          m_boltno1st = value;
          NotifyPropertyChanged("BoltNo1st");
        }
      }
    }

    #endregion
    #region IBulkDataServiceAdd Members
    /// <summary>
    /// Restarts the count that holds back GetNewFrameData.
    /// </summary>
    public void InitPush()
    {
      pushmix_max = -1;
    }
    public int Add(
                    int[] buf,
                    FR_DATA_TYPE type,
                    DateTime dt
                  )
    {
      // Drops one oldest frame only when the count already exceeds m_size, so the list returns to
      // m_size + 1 after the append.
      if (m_fr_data.Count > m_size)
        m_fr_data.RemoveAt(0);
      int bookmark;
      if (m_fr_data.Count > 0)
      {
        // Bookmarks continue from the last frame with wrap, and an empty list starts at 1.
        bookmark = GetNextBookmark(m_fr_data.Last().bookmark);
      }
      else
      {
        bookmark = GetNextBookmark(-1);
      }
      FR_DATA new_data = new FR_DATA(
                                        bookmark,
                                        buf,
                                        type
                                      );
      new_data.timemark = dt;
      m_fr_data.Add(new_data);
      // Grows by one per Add until it reaches Count - 1.
      if(pushmix_max < m_fr_data.Count() - 1)
          pushmix_max++;
      // Must follow the append, because AddedEvent reads the new frame as Datas.Last().
      AddedEvent();
      // Returns the new frame's bookmark, found through offset 0.
      return GetBulkBookmark(0);
    }
    public int Add(
                    int[] buf,
                    FR_DATA_TYPE type
                  )
    {
      // Stamps the frame with the local time.
      return Add(
                  buf,
                  type,
                  DateTime.Now
                );
    }

    /// <summary>
    /// 空update
    /// </summary>
    /// <returns></returns>
    public int AddEmply()
    {
      // A full frame of NULL_VALUE tagged INVALID, added and announced like any other measurement.
      int[] value = new int[NBolts];
      for (int i = 0; i < NBolts; i++)
      {
        value[i] = MyBase.NULL_VALUE;
      }
      return Add(value, FR_DATA_TYPE.INVALID);
    }
    /// <summary>
    /// Overwrites buf.Length values of the frame for bm starting at start_boltIndex, sets its type,
    /// and replaces its time unless time is DateTime.MinValue. Returns false when bm matches no
    /// frame; otherwise ChangedEvent notifies subscribers with the same range.
    /// </summary>
    public bool Change(
                        int bm,
                        int start_boltIndex,
                        int[] buf,
                        FR_DATA_TYPE type,
                        DateTime time
                      )
    {
      FR_DATA fr_data = GetBulkFrame(bm);
      if (fr_data == null)
        return false;
      fr_data.type = type;
      if(time != DateTime.MinValue)
        fr_data.timemark = time;
      Array.Copy(
                    buf,
                    0,
                    fr_data.m_data,
                    start_boltIndex,
                    buf.Length
                  );
      ChangedEvent(fr_data, start_boltIndex, buf.Length);
      return true;
    }
    public bool Change(
                        int bm,
                        int start_boltIndex,
                        int[] buf,
                        FR_DATA_TYPE type
                      )
    {
      // Passes DateTime.MinValue so the frame keeps its existing time.
      return Change(bm, start_boltIndex, buf, type, DateTime.MinValue);
    }

    /// <summary>
    /// bm測定の空update
    /// </summary>
    /// <param name="bm"></param>
    /// <returns></returns>
    public bool ChangeEmply(int bm)
    {
      // Blanks every bolt of the frame for bm and marks it INVALID, keeping its time.
      int[] value = new int[NBolts];
      for (int i = 0; i < NBolts; i++)
      {
        value[i] = MyBase.NULL_VALUE;
      }
      return Change(bm, 0, value, FR_DATA_TYPE.INVALID);
    }

    /// <summary>
    /// 最新測定の空update
    /// </summary>
    /// <returns></returns>
    public bool ChangeEmply()
    {
      // bm 0 resolves to the newest frame, whose time is set to now.
      int[] value = new int[NBolts];
      for (int i = 0; i < NBolts; i++)
      {
        value[i] = MyBase.NULL_VALUE;
      }
      return Change(0, 0, value, FR_DATA_TYPE.INVALID, DateTime.Now);
    }
    #endregion
    /// <summary>
    /// Raises PropertyChanged for Count, CurrentBookmark, NBolts and BoltNo1st when their setters
    /// see a new value.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

  }
}
