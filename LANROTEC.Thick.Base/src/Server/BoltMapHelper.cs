/*
 * Converts between bolt coordinates and scan positions, and turns a row of grid samples into one
 * value per bolt. It keeps one offset/scale pair for each scan direction. Map reads the bolt list,
 * NBolts, Smooth and FirstBoltNo from the owning map, and uses BoltExchange so each bolt's range
 * is looked up at its shifted location in the scan data. Owners set the pairs through mExChange
 * before mapping.
 */
using LANROTEC.Thick.Base.IService;
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Base.Server {
  public class BoltMapHelper {
    /// <summary>
    /// A linear map: scan position = bolt position * Amp + Offset. Init restores identity with
    /// Offset 0 and Amp 1.
    /// </summary>
    public class ExChange {
      public int Offset { get { return _offset; } set { _offset = value; } }
      public double Amp { get { return _amp; } set { _amp = value; } }

      public void Init() {
        Offset = 0;
        Amp = 1;
      }
      int _offset = 0;
      double _amp = 1.0;
    }
    private IBoltMapBase boltmap;
    /// <summary>
    /// Slot 1 holds the RIGHT direction, and slot 0 holds every other direction.
    /// </summary>
    public ExChange[] mExChange = new ExChange[2] { new ExChange(), new ExChange() };

    public BoltMapHelper(IBoltMapBase boltmap) {
      this.boltmap = boltmap;
    }

    public int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat) {
      int boltno_1st;
      int nbolts;
      IEnumerable<Range> bolts;
      boltmap.GetBolts(out boltno_1st, out bolts);
      nbolts = boltmap.NBolts;

      int nbolts_sub = bolts.Count();
      int[] boltAD_raw = new int[nbolts_sub];
      // Grid index of the first sample in dat. Bolt ranges are converted to grid indices the same
      // way and then made relative to it.
      int posBegin_index = posBegin / posOfGrid;
      int nbolts_raw = dat.Length;

      for (int i = 0; i < nbolts_sub; i++) {
        int sum;
        int sum_cnt;
        int nPOGrids;
        int posOfBoltIndex_0;
        int posOfBoltIndex_1;
        int boltindex_0;
        int boltindex_1;
        boltindex_0 = bolts.ElementAt(i).Begin;
        boltindex_1 = bolts.ElementAt(i).End;

        boltindex_0 = boltmap.BoltExchange(direction, boltindex_0);
        boltindex_1 = boltmap.BoltExchange(direction, boltindex_1);
        posOfBoltIndex_0 = boltindex_0 / posOfGrid;
        posOfBoltIndex_1 = boltindex_1 / posOfGrid;


        sum = 0;
        sum_cnt = 0;
        nPOGrids = 0;
        // Visits every grid cell the shifted bolt touches, counting only cells that exist in dat.
        // Cells outside dat raise neither the valid count nor the cell count.
        for (int j = posOfBoltIndex_0; j <= posOfBoltIndex_1; j++) {
          int posOfGridIndex = j - posBegin_index;
          if (posOfGridIndex >= 0 && posOfGridIndex < nbolts_raw) {
            if (MyBase.ISVALIDATA(dat[posOfGridIndex])) {
              sum += dat[posOfGridIndex];
              sum_cnt++;
            }
            nPOGrids++;
          }
        }

        // A bolt gets a value only if more than a third of its in-range cells are valid. For
        // example, with 11 cells, 4 valid cells pass (4 > 3) and 3 do not. A bolt with no in-range
        // cells gives NULL_VALUE.
        if (sum_cnt > (nPOGrids / 3)) {
          boltAD_raw[i] = sum / sum_cnt;
        }
        else {
          boltAD_raw[i] = MyBase.NULL_VALUE;
        }
      }//for i
      // Smooth is clamped to 0..10. Each output is the mean of the valid raw values within smooth
      // bolts on either side, so smooth 2 averages up to 5 neighbours.
      int smooth = boltmap.Smooth;
      if (smooth < 0) smooth = 0;
      else if (smooth > 10) smooth = 10;
      int[] boltAD;
      if (smooth > 0) {
        boltAD = new int[nbolts_sub];
        for (int i = 0; i < nbolts_sub; i++) {
          int temp_sum = 0;
          int temp_sum_cnt = 0;
          for (int j = i - smooth; j <= i + smooth; j++) {
            if (j >= 0 && j < nbolts_sub) {
              if (MyBase.ISVALIDATA(boltAD_raw[j])) {
                temp_sum += boltAD_raw[j];
                temp_sum_cnt++;
              }
            }
          }//for j
          if (temp_sum_cnt > 0) {
            boltAD[i] = temp_sum / temp_sum_cnt;
          }
          else {
            boltAD[i] = MyBase.NULL_VALUE;
          }
        }//for i
      }
      else {
        boltAD = boltAD_raw;
      }

      //输出总的BOLTS数据
      int[] boltAD_OUT = new int[nbolts];
      // Count of leading bolts without data. In both bolt maps here, GetBolts returns FirstBoltNo,
      // so it is 0 and output index i is bolt i.
      int NOTUSED = boltno_1st - boltmap.FirstBoltNo;
      for (int i = 0; i < nbolts; i++) {
        if (i < NOTUSED) {
          boltAD_OUT[i] = MyBase.NULL_VALUE;
        }
        else if (i < NOTUSED + nbolts_sub) {
          boltAD_OUT[i] = boltAD[i - NOTUSED];
        }
        else {
          boltAD_OUT[i] = MyBase.NULL_VALUE;
        }
      }
      return boltAD_OUT;
    }

    public void InitExChange() {
      for (int i = 0; i < 2; i++) {
        mExChange[i].Init();
      }
    }

    /// <summary>
    /// Inverse of BoltExchange. With Amp 1.2 and Offset 40, position 160 maps back to bolt position
    /// 100. The cast truncates toward zero.
    /// </summary>
    public int PositionExchange(DIRECTION direction, int position) {
      int k = 0; //LEFT=0 RIGHT=1
      if (direction == DIRECTION.RIGHT) k = 1;
      ExChange ex = mExChange[k];
      return (int)((position - ex.Offset) / ex.Amp);
    }

    /// <summary>
    /// With Amp 1.2 and Offset 40, bolt position 100 maps to scan position 160. Amp is applied
    /// before the offset is added.
    /// </summary>
    public int BoltExchange(DIRECTION direction, int bolt_pos) {
      int k = 0; //LEFT=0 RIGHT=1
      if (direction == DIRECTION.RIGHT) k = 1;
      ExChange ex = mExChange[k];
      return (int)(bolt_pos * ex.Amp) + ex.Offset;
    }

  }
}
