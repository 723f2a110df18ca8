/*
 * Describes a bolt layout as an explicit list of position ranges, numbered from FirstBoltNo. It
 * can generate the list evenly (EasyCreate, EasyCreate2) or load it from XML. apply2 derives
 * summary values (last bolt number, span, mean width, mean spacing) and pulls the border bolt
 * numbers back into range. CalExChange fits the helper's per-direction offset and scale so chosen
 * border bolts line up with a measured border. Scan averaging and mapping are passed to DynBoltAD
 * and BoltMapHelper, which read the bolts back through IBoltMapBase.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;

namespace LANROTEC.Thick.Base.Server {
  public class BoltMapImg : IBoltMapService, INotifyPropertyChanged, ISaveToXml,IBoltMapBase {
    #region "properties"
    private int _firstBoltNo;
    /// <summary>
    /// Unlike the other setters, this one raises PropertyChanged even when the value does not
    /// change.
    /// </summary>
    public int FirstBoltNo { get { return _firstBoltNo; } set { _firstBoltNo = value; NotifyPropertyChanged("FirstBoltNo"); } }

    private BORDER_TYPE bordertype;
    public BORDER_TYPE BorderType {
      get { return bordertype; }
      set {
        if (bordertype != value) {
          bordertype = value;
          NotifyPropertyChanged("BorderType");
        }
      }
    }

    private int borderboltno_b;
    public int BorderBoltNo_B {
      get { return borderboltno_b; }
      set {
        if (borderboltno_b != value) {
          borderboltno_b = value;
          NotifyPropertyChanged("BorderBoltNo_B");
        }
      }
    }

    private int borderboltno_e;
    public int BorderBoltNo_E {
      get { return borderboltno_e; }
      set {
        if (borderboltno_e != value) {
          borderboltno_e = value;
          NotifyPropertyChanged("BorderBoltNo_E");
        }
      }
    }

    /// <summary>
    /// Each Range holds inclusive positions. Index 0 is bolt number FirstBoltNo.
    /// </summary>
    public ObservableCollection<Range> _bolts = new ObservableCollection<Range>();
    public ObservableCollection<Range> Bolts {
      get { return _bolts; }
    }

    private int smooth;
    public int Smooth {
      get { return smooth; }
      set {
        if (smooth != value) {
          smooth = value;
          NotifyPropertyChanged("Smooth");
        }
      }
    }

    private int lastboltno;
    public int LastBoltNo {//计算项，不需要存储
      get { return lastboltno; }
      protected set {
        if (lastboltno != value) {
          lastboltno = value;
          NotifyPropertyChanged("LastBoltNo");
        }
      }
    }

    private int boltinterval;
    public int BoltInterval {//计算项，不需要存储
      get { return boltinterval; }
      set {
        if (boltinterval != value) {
          boltinterval = value;
          NotifyPropertyChanged("BoltInterval");
        }
      }
    }

    private int boltwidth;
    public int BoltWidth {//计算项，不需要存储
      get { return boltwidth; }
      protected set {
        if (boltwidth != value) {
          boltwidth = value;
          NotifyPropertyChanged("BoltWidth");
        }
      }
    }

    private int posbegin;
    public int PosBegin {
      get { return posbegin; }
      protected set {
        if (posbegin != value) {
          posbegin = value;
          NotifyPropertyChanged("PosBegin");
        }
      }
    }

    private int posend;
    public int PosEnd {
      get { return posend; }
      protected set {
        if (posend != value) {
          posend = value;
          NotifyPropertyChanged("PosEnd");
        }
      }
    }


    #endregion

    #region "Construct"
    DynBoltAD dyn;
    BoltMapHelper helper;
    public BoltMapImg() {
      dyn = new DynBoltAD(this);
      helper = new BoltMapHelper(this);
    }

    /// <summary>
    /// Defaults come first: a 50-bolt layout over 9000 positions. Load then overwrites whatever the
    /// file holds, and apply2 derives the computed properties from the result. A null or empty path
    /// uses boltmap.xml.
    /// </summary>
    public BoltMapImg(string param_path) {
      dyn = new DynBoltAD(this);
      helper = new BoltMapHelper(this);
      if (!String.IsNullOrEmpty(param_path))
        Path = param_path;
      else
        Path = "boltmap.xml";
      EasyCreate(1, 50, 9000);
      Load(null);

      apply2();
    }

    /// <summary>
    /// Runs once before the type is first used, so SaveToXmlHepler knows the type before any Load
    /// or Save.
    /// </summary>
    static BoltMapImg() {
      SaveToXmlHepler.Regist(typeof(BoltMapImg));
    }
    /// <summary>
    /// Needs at least two bolts: First, Last and both Average calls throw on an empty sequence, and
    /// the spacing list is empty with one bolt. Border numbers are clamped into
    /// FirstBoltNo..LastBoltNo, and a reversed pair resets to the full span. With bolts 1..50, B=0
    /// becomes 1 and E=60 becomes 50.
    /// </summary>
    void apply2() {
      LastBoltNo = FirstBoltNo + Bolts.Count() - 1;
      PosBegin = Bolts.First().Begin;
      PosEnd = Bolts.Last().End;
      BoltWidth = (int)Bolts.Average(r => r.Width);

      List<int> widths = new List<int>();
      for (int i = 1; i < Bolts.Count(); i++) {
        int w = Bolts[i].Mid - Bolts[i - 1].Mid;
        widths.Add(w);
      }
      BoltInterval = (int)widths.Average();
      if (BorderBoltNo_B < FirstBoltNo) BorderBoltNo_B = FirstBoltNo;
      if (BorderBoltNo_E > LastBoltNo) BorderBoltNo_E = LastBoltNo;
      if (BorderBoltNo_B > BorderBoltNo_E) {
        BorderBoltNo_B = FirstBoltNo;
        BorderBoltNo_E = LastBoltNo;
      }
    }
    /// <summary>
    /// Recomputes, persists, then notifies. ApplyWithoutSave skips the file write, and ApplyBorder
    /// only writes the file.
    /// </summary>
    public void Apply() {
      apply2();
      Save(null);
      if (ActiveEvent != null)
        ActiveEvent(this);
    }

    public void ApplyWithoutSave() {
      apply2();

      if (ActiveEvent != null)
        ActiveEvent(this);
    }

    public void ApplyBorder() {
      Save(null);
    }

    public void Clear() {
      Bolts.Clear();
    }

    #endregion

    #region "IBoltMapService implements"

    public int NBolts {
      get { return Bolts.Count; }
    }

    /// <summary>
    /// Splits poslen into boltcnt equal inclusive ranges, dropping the remainder.
    /// EasyCreate(1,50,9000) gives 180-wide bolts 0..179, 180..359 and so on up to 8820..8999.
    /// boltcnt must be nonzero. The border resets to type Null and the full span.
    /// </summary>
    public void EasyCreate(int boltno1st, int boltcnt, int poslen) {
      Bolts.Clear();
      int p = 0;
      for (int i = 0; i < boltcnt; i++) {
        Bolts.Add(new Range { Begin = p, End = p + poslen / boltcnt - 1 });
        p = Bolts.Last().End + 1;
      }
      FirstBoltNo = boltno1st;
      BorderType = BORDER_TYPE.Null;
      BorderBoltNo_B = boltno1st;
      BorderBoltNo_E = boltno1st + boltcnt - 1;
    }

    /// <summary>
    /// Adds fixed-width bolts while the next End stays below poslen. With width 100 and poslen 250
    /// it gives 0..99 and 100..199, because the third bolt would end at 299.
    /// </summary>
    public void EasyCreate2(int boltno1st, int boltwidth, int poslen) {
      Bolts.Clear();
      int p = 0;
      int pp = p + boltwidth - 1;
      while (pp < poslen) {
        Bolts.Add(new Range { Begin = p, End = pp });
        p = pp + 1;
        pp = p + boltwidth - 1;
      }
      FirstBoltNo = boltno1st;
      BorderType = BORDER_TYPE.Null;
      BorderBoltNo_B = boltno1st;
      BorderBoltNo_E = boltno1st + Bolts.Count - 1;
    }

    #endregion


    #region "INotifyPropertyChanged Members"

    protected void NotifyPropertyChanged(String propertyName) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

    }

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region "ISerToXml Members"

    /// <summary>
    /// Only these names are persisted. The derived properties (LastBoltNo, BoltWidth, BoltInterval,
    /// PosBegin, PosEnd) come from apply2 instead.
    /// </summary>
    public string[] GetSavePropertyNames() {
      return new string[] { "FirstBoltNo", "Bolts", "BorderType", "BorderBoltNo_B", "BorderBoltNo_E", "BorderBoltNo_M", "Smooth" };
    }

    public string FileName { get; set; }
    public string DirectoryName { get; set; }
    /// <summary>
    /// The getter joins the two parts with a backslash, and the setter splits a full path back into
    /// them.
    /// </summary>
    public string Path {
      get {
        if (String.IsNullOrEmpty(DirectoryName))
          return FileName;
        else
          return DirectoryName + "\\" + FileName;
      }
      set {
        DirectoryName = System.IO.Path.GetDirectoryName(value);
        FileName = System.IO.Path.GetFileName(value);
      }
    }
    /// <summary>
    /// A non-null name replaces only the file name and keeps the current directory. Save uses the
    /// same rule.
    /// </summary>
    public bool Load(string name) {
      if (name != null) FileName = name;
      return SaveToXmlHepler.Load(Path, this);
    }
    public bool Save(string name) {
      if (name != null) FileName = name;
      return SaveToXmlHepler.Save(Path, this);
    }
    #endregion

    #region "IActiveable Members"

    public event ActiveEventHandler ActiveEvent;

    #endregion

    #region "implements IBoltMapBase"
    public void GetBolts(out int boltno1st, out IEnumerable<Range> bolts) {
      boltno1st = FirstBoltNo;
      bolts = Bolts;
    }

    /// <summary>
    /// Takes bolt numbers, not indices. Subtracts FirstBoltNo and clamps to the list. With
    /// FirstBoltNo 1 and 180-wide bolts, bolts 3..4 give positions 360..719.
    /// </summary>
    public void GetScanRange(Range boltno, out int posBegin, out int posEnd) {
      int b = boltno.Begin - FirstBoltNo;
      if (b < 0) b = 0;
      else if (b >= NBolts) b = NBolts - 1;
      posBegin = Bolts[b].Begin;

      b = boltno.End - FirstBoltNo;
      if (b < 0) b = 0;
      else if (b >= NBolts) b = NBolts - 1;
      posEnd = Bolts[b].End;
    }

    /// <summary>
    /// Uses the mean width, so for uneven bolts the result is only an estimate, and positions are
    /// not offset by FirstBoltNo.
    /// </summary>
    public int GetBoltIndex_fromPos(int pos) {
      return pos / BoltWidth;
    }

    public void InitBoltAD() {
      dyn.Init();
    }
    public bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD) {
      return dyn.UpdateBoltAD(data, start_pos, posOfGrid, direction, out start_boltIndex, out boltAD);
    }

    public void InitExChange() {
      helper.InitExChange();
    }



    public void CalExChange(DIRECTION direction, Range bolt_r) {
      CalExChange(direction, bolt_r.Begin, bolt_r.End);
    }
    public void CalExChange(DIRECTION direction, int borderPosBegin, int borderPosEnd) {
      int k = 0;
      if (direction == DIRECTION.RIGHT)
        k = 1;
      BoltMapHelper.ExChange ex = helper.mExChange[k];
      ex.Init();
      // Midpoint of the measured border, used only by the Mid type.
      int border_posm = (borderPosBegin + borderPosEnd) / 2;

      int pb, pe;
      // Converts border bolt numbers to indices. A bad begin falls back to the first bolt, and an
      // end below it or past the list falls back to the last bolt.
      int n = BorderBoltNo_B - FirstBoltNo;
      int m = BorderBoltNo_E - FirstBoltNo;
      if (n < 0) n = 0;
      else if (n >= NBolts) n = 0;

      if (m < n) m = NBolts - 1;
      else if (m >= NBolts) m = NBolts - 1;

      switch (BorderType) {
        case BORDER_TYPE.Null: break;
        case BORDER_TYPE.BeginEnd:
          pb = Bolts[n].Begin;
          pe = Bolts[m].End;
          // Scales the bolt span onto the measured span. With bolts spanning 100..1100 and a
          // border at 200..2200, Amp is 2 and Offset is 0, so BoltExchange(100)=200 and
          // BoltExchange(1100)=2200.
          ex.Amp = (double)(borderPosEnd - borderPosBegin) / (pe - pb);
          ex.Offset = (int)(borderPosBegin - pb * ex.Amp);
          break;
        // Begin, End and Mid keep Amp at 1 from Init and only shift, aligning one reference point.
        // Null leaves the identity map.
        case BORDER_TYPE.Begin:
          pb = Bolts[n].Begin;
          ex.Offset = (int)(borderPosBegin - pb * ex.Amp);
          break;
        case BORDER_TYPE.End:
          pe = Bolts[m].End;
          ex.Offset = (int)(borderPosEnd - pe * ex.Amp);
          break;
        case BORDER_TYPE.Mid:
          // Centre of the span from bolt n's start to bolt m's end, aligned with the measured
          // border centre.
          int midbolt = (Bolts[n].Begin + Bolts[m].End) / 2;
          ex.Offset = (int)(border_posm - midbolt * ex.Amp);
          break;
      }
    }

    public int PositionExchange(DIRECTION direction, int position) {
      return helper.PositionExchange(direction, position);
    }

    public int BoltExchange(DIRECTION direction, int bolt_pos) {
      return helper.BoltExchange(direction, bolt_pos);
    }

    public int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat) {
      return helper.Map(direction, posBegin, posOfGrid, dat);
    }

    #endregion


  }
}
