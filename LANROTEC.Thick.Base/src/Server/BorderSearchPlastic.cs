/*
 * Finds the film edges in one scan of grid readings and turns them into a position-based border
 * for the given direction. The readings are padded into Datas at offset gridBegin. The base
 * threshold search then gives a rough span inside Valid. A wide enough span has its edges moved
 * outward to the outermost readings below a level midway between the film and its surroundings.
 * Width and Mid are then combined from whichever border slots are valid.
 */
using System;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class BorderSearchPlastic : BorderSearch
    {
        #region<constructor>
        public BorderSearchPlastic()
        {
        }
        public BorderSearchPlastic(string param_path) : base(param_path) { }
        #endregion

        public override bool FindFilm(DIRECTION direction, int posOfGrid, int gridBegin, int[] dat)
        {
            /**
                * @param
                * posOfGrid 区域判断的横向尺寸
                * dat       用于界限寻边的数据
                * 
                * @modifiedParam
                * border       输出界限区间
                * 
                * @return
                * 是否找到合格界限
                * 
                * @description
                * 界限寻边算法流程
                * 1.判断界限区域内的数据段:
                *   1.1 通过阈值找到数据段
                *   1.2 数据段比判断边界条件
                *   1.3 满足条件则认为找到了界限                  
                * 2.通过阈值矫正的方式来确定界限
                *   2.1 获取比较阈值
                *   2.2 从中心向外进行比较确定实际界限 
                */
            int start;
            int end;
            int filmBegin;
            int filmEnd;
            Range test;
            int sensor_grid;

            Range surr;
            int filmAvg;
            int leftAvg;
            int val;

            int by;
            // Datas only grows. It is reallocated when it is missing or shorter than gridBegin
            // plus the readings, and otherwise reused, so any longer tail is refilled with
            // NULL_VALUE by the next loop.
            if (this.Datas == null || this.Datas.Length < dat.Length + gridBegin)
            {
                int length = dat.Length + gridBegin;
                this.Datas = new int[length];
            }

            for (int i = 0; i < this.Datas.Length; i++)
            {
                if (i < gridBegin)
                    this.Datas[i] = MyBase.NULL_VALUE;
                else if (i < gridBegin + dat.Length)
                    this.Datas[i] = dat[i - gridBegin];
                else
                    this.Datas[i] = MyBase.NULL_VALUE;
            }
            NotifyPropertyChanged("Datas");

            // Valid is in position units, and dividing by posOfGrid and subtracting gridBegin
            // gives indices into dat. For example, Valid.Begin 500 with posOfGrid 10 and gridBegin
            // 5 gives 45.
            start = this.Valid.Begin / posOfGrid - gridBegin;
            end = this.Valid.End / posOfGrid - gridBegin;

            if (!FindFilm_Threshold(dat, start, end, this.TempAD, this.TempRange, out filmBegin, out filmEnd))
                return false;

            /*1._判断是否符合基本的条件 */
            sensor_grid = (N2 * 3 + SensorWidth) / posOfGrid;//判断边界范围大小
            // A span narrower than (N2 * 3 + SensorWidth) / posOfGrid grids returns false before
            // border is written.
            if (filmEnd - filmBegin >= sensor_grid)//寻找到的边界范围有效
            {
                /* 2. 先求取标准边界，内外侧值 */
                test = new Range();
                // The inner range drops (SensorWidth + N2) / posOfGrid grids from each side, so
                // filmAvg is taken away from the edges.
                test.Begin = filmBegin + (SensorWidth + N2) / posOfGrid;
                test.End = filmEnd - (SensorWidth + N2) / posOfGrid;
                filmAvg = MyMath.Avg(dat, test.Begin, test.End) ;
                    
                /* 3. 矫正边界，分割和找到真正的边界*/
                surr = new Range();
                surr.Begin = filmBegin - SensorWidth/ posOfGrid;
                surr.End = filmEnd + SensorWidth/ posOfGrid;
                if (surr.Begin < 0) surr.Begin = 0;
                if (surr.End > dat.Length - 1) surr.End = dat.Length - 1;
                
                leftAvg = MyMath.Avg(dat, 0, test.Begin);
                val = MyMath.Avg(dat, test.End, dat.Length - 1);

                                    
                // The threshold lies halfway between filmAvg and the average of the valid outside
                // averages. For example, filmAvg 1000 with sides 200 and 400 gives (1000 + 300) /
                // 2 = 650, and with no valid side it is half of filmAvg.
                if (MyBase.ISVALIDATA(leftAvg ) && 
                    MyBase.ISVALIDATA(val)) {
                    val = (filmAvg + (leftAvg + val) / 2) / 2;
                }
                else if (MyBase.ISVALIDATA(leftAvg)) {
                    val = (filmAvg + leftAvg) / 2;
                }
                else
                    if (MyBase.ISVALIDATA(val)) {
                    val = (filmAvg + val) / 2;
                }
                else {
                    val = filmAvg / 2;
                }
                // Walking outward, each valid reading below the threshold overwrites filmBegin, so
                // the edge settles on the outermost one. If none qualifies, the threshold result
                // stays.
                for (int i = test.Begin; i >= surr.Begin; i--)
                {
                    if (MyBase.ISVALIDATA(dat[i]))
                    {
                        if (dat[i] < val)
                        {
                            filmBegin = i;
                        }
                    }
                }

                // This is the same outward scan for the right edge; the bound is exclusive, so
                // surr.End itself is not visited.
                for (int i = test.End; i < surr.End; i++)
                {
                    if (MyBase.ISVALIDATA(dat[i]))
                    {
                        if (dat[i] < val)
                        {
                            filmEnd = i;
                        }
                    }
                }
                                   
                by = 0;
                // Any direction other than RIGHT2LEFT writes slot 0.
                if (direction == DIRECTION.RIGHT2LEFT)
                    by = 1;
                // Grid indices convert back to positions, widened by half a sensor on each side.
                // For example, filmBegin 10, gridBegin 5, posOfGrid 10 and SensorWidth 20 give 150
                // - 10 = 140.
                border[by].Begin = (filmBegin + gridBegin) * posOfGrid - SensorWidth / 2;
                border[by].End = (filmEnd + gridBegin) * posOfGrid + SensorWidth / 2;

                // With both slots valid, their widths and midpoints are averaged; otherwise the
                // single valid slot is used. If neither is valid, Width and Mid keep their earlier
                // values.
                if (MyBase.ISVALIDATA(border[0].Begin) && MyBase.ISVALIDATA(border[1].Begin))
                {
                    this.Width = (border[0].Width + border[1].Width) / 2 - SensorWidth + 1;
                    this.Mid = (border[0].Mid + border[1].Mid) / 2;
                }
                else if(MyBase.ISVALIDATA(border[0].Begin))
                {
                    this.Width = (border[0].Width)  - SensorWidth + 1;
                    this.Mid = border[0].Mid;
                }
                else if(MyBase.ISVALIDATA(border[1].Begin))
                {
                    this.Width = (border[1].Width)  - SensorWidth + 1;
                    this.Mid = border[1].Mid;
                }
                return true;
            }
            return false;
        }
    }

}
