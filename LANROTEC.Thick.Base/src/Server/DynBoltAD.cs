/*
 * Builds per-bolt averages incrementally while scan samples arrive in position order. It keeps up
 * to 19 open slots, each tracking one bolt index with a running sum and count. Each sample goes
 * into every open bolt it has not yet passed. A bolt that has been passed is closed and its
 * average reported. New slots open for bolts the scan has just entered. Init must be called before
 * a scan, and the public UpdateBoltAD collects closed bolts over a whole data block.
 */
using LANROTEC.Thick.Base.IService;
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Base.Server {
  public class DynBoltAD {
    /// <summary>
    /// Slot 0 is never used: every loop starts at 1, so 19 bolts can be open at once.
    /// </summary>
    private const int NBOLTS_AD = 20;
    private IBoltMapBase boltmap;
    public DynBoltAD(IBoltMapBase boltmap) {
      this.boltmap = boltmap;
    }

    /// <summary>
    /// Slot state shared by every method. An index of -1 marks a free slot.
    /// </summary>
    int[] boltADIndex = new int[NBOLTS_AD];
    int[] boltADSum = new int[NBOLTS_AD];
    int[] boltADCnt = new int[NBOLTS_AD];

    /// <summary>
    /// The arrays start as zeros, which reads as every slot tracking bolt 0, so this must run
    /// before the first update.
    /// </summary>
    public void Init() {
      for (int i = 1; i < NBOLTS_AD; i++) {
        boltADIndex[i] = -1;
        boltADSum[i] = boltADCnt[i] = 0;
      }
    }

    /// <summary>
    /// Handles one sample. The position is first mapped into bolt coordinates with
    /// PositionExchange. If several slots close on the same sample, the outputs keep only the last
    /// one in slot order.
    /// </summary>
    private bool UpdateBoltAD(int ad, int position, DIRECTION direction, out int boltIndex, out int boltAD) {
      boltAD = MyBase.NULL_VALUE;
      boltIndex = -1;
      bool isOk = false;
      int bolt1;
      int bolt_b;
      int boltno_1st;
      IEnumerable<Range> bolts;
      boltmap.GetBolts(out boltno_1st, out bolts);
      int nbolt = bolts.Count();
      position = boltmap.PositionExchange(direction, position);

      switch (direction) {
        // LEFT scans toward higher positions: a bolt closes once the position passes its End, and
        // bolt_b ends as the highest tracked index.
        case DIRECTION.LEFT:
          bolt_b = int.MinValue;
          for (int i = 1; i < NBOLTS_AD; i++) {
            if (boltADIndex[i] < 0) continue;
            if (boltADIndex[i] >= nbolt) continue;
            if (boltADIndex[i] > bolt_b)
              bolt_b = boltADIndex[i];
            int end = bolts.ElementAt(boltADIndex[i]).End;
            if (position > end) {
              int temp_boltAD = MyBase.NULL_VALUE;
              if (boltADCnt[i] > 0)
                temp_boltAD = boltADSum[i] / boltADCnt[i];
              boltAD = temp_boltAD;
              boltIndex = boltADIndex[i];
              isOk = true;
              boltADIndex[i] = -1;
              boltADSum[i] = boltADCnt[i] = 0;
            }
            else {
              if (ad != MyBase.NULL_VALUE) {
                boltADSum[i] += ad;
                boltADCnt[i]++;
              }
            }
          }//for (int i = 1; i < NBOLTS_AD; i++)
          // With nothing open, FindBolt seeds slots from the position. Otherwise, bolts after the
          // highest open one open as soon as the position passes their Begin. A new slot starts
          // with the current sample, and stops opening when no slot is free.
          if (bolt_b == int.MinValue) {
            FindBolt(position);
          }
          else {
            for (int i = 1; bolt_b + i < nbolt; i++) {
              if (position > bolts.ElementAt(bolt_b + i).Begin) {
                int freebolt_i = GetFreeBoltAD();
                if (freebolt_i < 0) break;
                boltADIndex[freebolt_i] = bolt_b + i;
                if (ad != MyBase.NULL_VALUE) {
                  boltADCnt[freebolt_i] = 1;
                  boltADSum[freebolt_i] = ad;
                }
                else {
                  boltADCnt[freebolt_i] = 0;
                  boltADSum[freebolt_i] = 0;
                }
              }
              else {
                break;
              }
            }//for
          }//else
          break;

        // RIGHT mirrors LEFT for decreasing positions: a bolt closes below its Begin or at
        // position 0 or less, and lower-numbered bolts open once the position drops under their
        // End.
        case DIRECTION.RIGHT:
          bolt1 = int.MaxValue;
          for (int i = 1; i < NBOLTS_AD; i++) {
            if (boltADIndex[i] < 0) continue;
            if (boltADIndex[i] >= nbolt) continue;
            if (boltADIndex[i] < bolt1) bolt1 = boltADIndex[i];
            int begin = bolts.ElementAt(boltADIndex[i]).Begin;
            if (position < begin || position <= 0) {
              int temp_boltAD = MyBase.NULL_VALUE;
              if (boltADCnt[i] > 0) {
                temp_boltAD = boltADSum[i] / boltADCnt[i];
              }
              boltAD = temp_boltAD;
              boltIndex = boltADIndex[i];
              isOk = true;
              boltADIndex[i] = -1;
              boltADSum[i] = boltADCnt[i] = 0;
            }
            else {
              if (ad != MyBase.NULL_VALUE) {
                boltADSum[i] += ad;
                boltADCnt[i]++;
              }
            }
          }//for (int i = 1; i < NBOLTS_AD; i++) 
          if (bolt1 == int.MaxValue)
            FindBolt(position);
          else {
            for (int i = 1; bolt1 - i >= 0; i++) {
              if (position < bolts.ElementAt(bolt1 - i).End) {
                int freebolt_i = GetFreeBoltAD();
                if (freebolt_i < 0) break;
                boltADIndex[freebolt_i] = bolt1 - i;
                if (ad != MyBase.NULL_VALUE) {
                  boltADCnt[freebolt_i] = 1;
                  boltADSum[freebolt_i] = ad;
                }
                else {
                  boltADCnt[freebolt_i] = 0;
                  boltADSum[freebolt_i] = 0;
                }
              }
              else {
                break;
              }
            }//for
          }//else
          break;

      }
      return isOk;
    }

    /// <summary>
    /// Opens a slot with an empty sum for every bolt, from the lowest index, whose range contains
    /// the position. It stops at the first bolt that starts beyond it, at a position of 0 or less,
    /// or when slots run out.
    /// </summary>
    private void FindBolt(int position) {
      int boltno_1st;
      IEnumerable<Range> bolts;
      boltmap.GetBolts(out boltno_1st, out bolts);

      int nbolt = bolts.Count();
      int b;
      int msi = 1;   // microscan index
      for (b = 0; b < nbolt; b++) {
        if (position > bolts.ElementAt(b).End) continue;
        if (position < bolts.ElementAt(b).Begin || position <= 0) break;
        boltADIndex[msi] = b;
        boltADSum[msi] = boltADCnt[msi] = 0;
        if (++msi >= NBOLTS_AD) break;
      }
    }

    /// <summary>
    /// Returns the lowest free slot, or -1 when all 19 are busy.
    /// </summary>
    private int GetFreeBoltAD() {
      for (int i = 1; i < NBOLTS_AD; i++) if (boltADIndex[i] < 0) return i;
      return -1;
    }

    public bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD) {
      int nbolt = boltmap.NBolts;
      // Sample i is placed at (start_pos/posOfGrid + i) * posOfGrid, so the start snaps down to
      // the grid. With start_pos 105 and grid 10, samples sit at 100, 110, 120 and so on.
      int begin_posindex = start_pos / posOfGrid;
      start_boltIndex = -1;
      List<int> boltad_temp = new List<int>();

      for (int i = 0; i < data.Length; i++) {
        int temp_boltIndex;
        int temp_boltAD;
        bool isOk = UpdateBoltAD(data[i], (begin_posindex + i) * posOfGrid, direction, out temp_boltIndex, out temp_boltAD);
        if (isOk) {
          // The first closed bolt fixes the start index, and later closed values are appended in
          // the order they close.
          if (start_boltIndex == -1) start_boltIndex = temp_boltIndex;
          boltad_temp.Add(temp_boltAD);
        }
      }

      if (boltad_temp.Count() == 0) {
        boltAD = null;
        return false;
      }

      // Adds boltno_1st minus FirstBoltNo, which is zero for both bolt maps here.
      start_boltIndex = GetInfoBoltIndex(start_boltIndex);

      while (start_boltIndex < 0 && boltad_temp.Count() > 0) {
        boltad_temp.RemoveAt(0);
        start_boltIndex -= 1;
      }

      // Drops trailing values so that start index plus count does not exceed NBolts.
      while (start_boltIndex + boltad_temp.Count() > nbolt && boltad_temp.Count() > 0) {
        boltad_temp.RemoveAt(boltad_temp.Count() - 1);
      }

      boltAD = boltad_temp.ToArray();


      if (boltAD.Count() > 0) return true;
      else return false;

    }
    private int GetInfoBoltIndex(int curr_boltindex) {
      int begin_bolt;
      IEnumerable<Range> bolts;
      boltmap.GetBolts(out begin_bolt, out bolts);

      int k = (begin_bolt - boltmap.FirstBoltNo);
      return curr_boltindex + k;
    }

  }
}
