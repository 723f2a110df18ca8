/*
 * Builds a fixed set of five sample weighers, lettered A to E, and fills the shared accessory with
 * sample machine figures. Totals and percentages are worked out from those figures rather than
 * typed in, so they agree with the per-weigher values. Colours come from WeighterColorDB, so its
 * resource dictionary must be loadable when this constructor runs.
 */
using LANROTEC.Weight.Common;
using LANROTEC.Weight.UI.Client;
using System;
using System.Linq;

namespace LANROTEC.Weight.UI.Client.UnitTests
{
    public class UnitTests_Weights : WeighterCsService
    {
        public UnitTests_Weights()
            : base()
        {
            // D and E leave FlowSetting unset, unlike A to C.
            Items.Add(new WeighterC("A", 5) { CurrentFlow = 150, FlowSetting = 140, CumulativeProduction = 1000, BinWeight = 15, MixBucketWeight = 4 });
            Items.Add(new WeighterC("B", 3) { CurrentFlow = 100, FlowSetting = 100, CumulativeProduction = 1200, BinWeight = 10, MixBucketWeight = 4 });
            Items.Add(new WeighterC("C", 4) { CurrentFlow = 50, FlowSetting = 50, CumulativeProduction = 500, BinWeight = 5, MixBucketWeight = 4 });
            Items.Add(new WeighterC("D", 3) { CurrentFlow = 10,  CumulativeProduction = 200, BinWeight = 1, MixBucketWeight = 4 });
            Items.Add(new WeighterC("E", 5) { CurrentFlow = 10,  CumulativeProduction = 100, BinWeight = 1, MixBucketWeight = 4 });

            // GetSelf finds a colour only for the numbers A to E and returns null for any other
            // number.
            foreach (WeighterC weight in Items)
            {
                weight.Color = WeighterColorDB.GetSelf(weight.Number);
            }

            // The totals here are 150+100+50+10+10 = 320 for flow and 3000 for production. Each
            // fits in a ushort.
            Accessory.TotalFlow = (ushort)Items.Sum((WeighterC w) => w.CurrentFlow);
            Accessory.TotalProduction = (ushort)Items.Sum((WeighterC w) => w.CumulativeProduction);

            Accessory.TotalFlowSetting = Accessory.TotalFlow;
            foreach (WeighterC w in Items)
            {
                // The ushort cast truncates, giving A 46, B 31, C 15, D 3 and E 3. These add up to
                // 98, not 100. TotalFlow is 320 here, so the divisor is never zero.
                w.ScrewPDisp = (ushort)(w.CurrentFlow * 100 / Accessory.TotalFlow);
                // The set ratio is made equal to the displayed one, as the total setting was just
                // above.
                w.ScrewPSet = w.ScrewPDisp;
            }

            Accessory.WheelPerimeter = 378f;
            Accessory.WheelPulse = 3000f;

            Accessory.Density = 1.0f;

            Accessory.RimCharge = 30;
            Accessory.Thickness = 80;

            Accessory.CurrentVelocity = 50.3f;
            Accessory.TotalFilmWidth = 2134f;
            Accessory.RimWidth = 20;
            // Both rims are taken off the total width: 2134 - 20*2 = 2094.
            Accessory.ActFilmWidth = Accessory.TotalFilmWidth - Accessory.RimWidth * 2;

            Accessory.SetThickness = 80 - 1;
            Accessory.TargetVelocity = 50.3f - 0.2f;
            Accessory.ACurrentLen = 200;
            Accessory.ACurrent = 200;
            Accessory.ALast = 200 + 30;
            Accessory.BCurrentLen = 200 + 100;
            Accessory.BLast = 200 + 90;

            foreach (WeighterC w in Items)
            {
                for (int i = 0; i < w.Ingredients.Count; ++i)
                {
                    w.Ingredients[i].Color = WeighterColorDB.GetItem(w.Number, i);
                    w.Ingredients[i].MixDisp = 0.3f * (i + 1);
                    w.Ingredients[i].MixSet = 0.3f * (i + 1);
                    // MixCum grows with the square of the position. With three ingredients this
                    // gives 10, 40 and 90, so the cumulative percents are about 7.1, 28.6 and
                    // 64.3.
                    w.Ingredients[i].MixCum = (float)(10 * Math.Pow((double)i + 1,2));
                }
                float sumMixDisp = w.Ingredients.Sum((IngredientCell i) => i.MixDisp);
                float sumMixSet = w.Ingredients.Sum((IngredientCell i) => i.MixSet);
                float sumMixCum = w.Ingredients.Sum((IngredientCell i) => i.MixCum);
                for (int i = 0; i < w.Ingredients.Count; ++i)
                {
                    // Each share is divided by the weigher's own sum, so each set of percents adds
                    // up to 100. With three ingredients, MixDisp of 0.3, 0.6 and 0.9 gives about
                    // 16.7, 33.3 and 50.
                    w.Ingredients[i].MixPDisp = 100 * w.Ingredients[i].MixDisp / sumMixDisp;
                    w.Ingredients[i].MixPSet = 100 * w.Ingredients[i].MixSet / sumMixSet;
                    w.Ingredients[i].MixCumPercent = 100 * w.Ingredients[i].MixCum / sumMixCum;
                }

                Random r = new Random();
                // Next(Count - 1) returns 0 to Count-2, so the last ingredient is never the one
                // that is lit.
                w.Ingredients[r.Next(w.Ingredients.Count - 1)].MixLight = true;
            }


            foreach (WeighterC w in Items)
            {
                for (int i = 0; i < w.IngredientParams.Count; ++i)
                {
                    w.IngredientParams[i].FeedingDeviation = 0.3f * (i + 1);
                    w.IngredientParams[i].FeedSet = 0.3f * (i + 1);
                    w.IngredientParams[i].InitTime = 0;
                    w.IngredientParams[i].MinTime = 10;
                    w.IngredientParams[i].StableTime = 20;
                }
            }
        }
    }
}
