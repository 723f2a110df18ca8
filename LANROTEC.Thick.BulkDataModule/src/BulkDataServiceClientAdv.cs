/*
 * Keeps a list of graph objects that want pushed bulk data from an IBulkDataService, and lets
 * graphs with equal keys share one server subscription. Add stores a graph and, if no equal graph
 * is listed yet and the service is ready, sends a request with NeedPush set. Each reply callback
 * finds every listed graph whose IsEquals matches the reply and updates it, or closes the push
 * when none match. When the service's IsReady becomes true, each distinct key is registered once.
 * Changing a key property raises RegistEvent, which makes the client remove and re-add the graph,
 * and Remove closes the push when the last graph with that key leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Misc;
using static LANROTEC.Thick.BulkDataModule.BULKDATA_OBJ_INTERFACE;
using FObjBase;

namespace LANROTEC.Thick.BulkDataModule
{
    public class BulkDataServiceClientAdv
    {
        /// <summary>
        /// Service that receives every request and close call; the constructor subscribes to its
        /// PropertyChanged through this field.
        /// </summary>
        public IBulkDataService bulkdata;
        /// <summary>
        /// All graphs added by callers, possibly several with equal keys. Graphs that share a key
        /// share one push, and reply callbacks search this list to decide which graphs receive the
        /// data.
        /// </summary>
        private ObservableCollection<BulkDataGraph> mGraphs=new ObservableCollection<BulkDataGraph>();

        public BulkDataServiceClientAdv(IBulkDataService bulkdata)
        {
            this.bulkdata = bulkdata;
            // Subscribing here lets the client re-register every stored graph when the service
            // reports IsReady, including graphs added while it was not ready.
            bulkdata.PropertyChanged += new PropertyChangedEventHandler(BulkdataClient_PropertyChanged);
            bulkdata = new BulkDataServiceClient();
        }

        /// <summary>
        /// Reacts only to IsReady turning true; other property changes and a change to false are
        /// ignored, and nothing is closed on the way down.
        /// </summary>
        private void BulkdataClient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReady")
            {
                if (bulkdata.IsReady)
                {
                    // Holds one graph per key already registered in this pass.
                    // found.Exists(g.IsEquals) tests whether any of them matches g, so three
                    // graphs where two share BM and Mix lead to two requests, not three.
                    List<BulkDataGraph> found = new List<BulkDataGraph>();
                    foreach (BulkDataGraph g in mGraphs)
                    {
                        if (!found.Exists(g.IsEquals))
                        {
                            Regist(g);
                            found.Add(g);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the request that matches the graph's runtime type, built from its key properties
        /// with NeedPush true and this client as async state. Graph types other than the four
        /// handled here send nothing. The delegate handles each reply the service hands back.
        /// </summary>
        private void Regist(BulkDataGraph graph)
        {
            if (graph is BulkDataGraphFrame)
            {
                BulkDataGraphFrame f = graph as BulkDataGraphFrame;
                bulkdata.GetFrameData(new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam()
                {
                    bm=f.BM,
                    mix=f.Mix,
                    NeedPush=true
                }, delegate(object AsyncState, object retData)
                {
                    BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn r = retData as BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn;
                    // The query is lazy, so Count and the foreach below each read mGraphs as it is
                    // when the reply is handled, not when the request was sent.
                    var exsits = from g in mGraphs
                                 where g.IsEquals(r)
                                 select g;
                    // No listed graph has this reply's key, for example after its last graph was
                    // removed or moved to another key, so the push is closed using a throwaway
                    // graph built from the reply's own key fields.
                    if (exsits.Count() == 0)
                    {
                        UnRegist(new BulkDataGraphFrame()
                        {
                            BM = r.bm,
                            Mix = r.mix
                        });
                    }
                    else
                    {
                        // Every graph sharing the key gets the same reply, so duplicates added
                        // later stay in step with the first.
                        foreach (BulkDataGraphFrame o in exsits)
                        {
                            o.Update(r);
                        }
                    }
                }, this);
            }
            else if (graph is BulkDataGraphFrameMix)
            {
                BulkDataGraphFrameMix f = graph as BulkDataGraphFrameMix;
                // The mixed-frame key also includes the start time, so two graphs with equal BM
                // and Mix but different StartDT get separate subscriptions.
                bulkdata.GetFrameDataMix(new Pack_CallGetFrameDataMixRequest()
                {
                    bm = f.BM,
                    mix = f.Mix,
                    start_dt = f.StartDT,
                    NeedPush = true
                }, delegate(object AsyncState, object retData)
                {
                    Pack_CallGetFrameDataMixReponse r = retData as Pack_CallGetFrameDataMixReponse;
                    var exsits = from g in mGraphs
                                 where g.IsEquals(r)
                                 select g;
                    if (exsits.Count() == 0)
                    {
                        UnRegist(new BulkDataGraphFrameMix()
                        {
                            BM = r.bm,
                            Mix = r.mix,
                            StartDT=r.start_dt
                        });
                    }
                    else
                    {
                        foreach (BulkDataGraphFrameMix o in exsits)
                        {
                            o.Update(r);
                        }
                    }
                }, this);
            }
            else if (graph is BulkDataGraphTrend)
            {
                BulkDataGraphTrend f = graph as BulkDataGraphTrend;
                // Len goes into the request and is part of the trend key in IsEquals, while the
                // close request below carries only mix and the bolt range.
                bulkdata.GetTrendData(new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam()
                {
                    mix=f.Mix,
                    len=f.Len,
                    fromBoltNo=f.FromBoltNo,
                    toBoltNo=f.ToBoltNo,
                    NeedPush=true
                }, delegate(object AsyncState, object retData)
                {
                    Pack_CallGetTrendDataReturn r = retData as Pack_CallGetTrendDataReturn;
                    var exsits = from g in mGraphs
                                 where g.IsEquals(r)
                                 select g;
                    if (exsits.Count() == 0)
                    {
                        UnRegist(new BulkDataGraphTrend()
                        {
                            Mix=r.mix,
                            Len=r.len,
                            FromBoltNo=r.fromBoltNo,
                            ToBoltNo=r.toBoltNo
                        });
                    }
                    else
                    {
                        foreach (BulkDataGraphTrend o in exsits)
                        {
                            o.Update(r);
                        }
                    }
                },this);
            }
            else if (graph is BulkDataGraphNewFrame)
            {
                BulkDataGraphNewFrame f = graph as BulkDataGraphNewFrame;
                // The new-frame push is keyed by Mix alone, so all new-frame graphs with the same
                // Mix share one subscription.
                bulkdata.PushNewFrameData(new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam()
                {
                    mix=f.Mix
                }, delegate(object AsyncState, object retData)
                {
                    Pack_CallPushNewFrameDataReturn r = retData as Pack_CallPushNewFrameDataReturn;
                    var exsits = from g in mGraphs
                                 where g.IsEquals(r)
                                 select g;
                    if (exsits.Count() == 0)
                    {
                        UnRegist(new BulkDataGraphNewFrame()
                        {
                            Mix = r.mix,
                        });
                    }
                    else
                    {
                        foreach (BulkDataGraphNewFrame o in exsits)
                        {
                            o.Update(r);
                        }
                    }
                }, this);
            }
        }

        /// <summary>
        /// Sends the close request for the graph's type from its key properties, with this client
        /// as state and no callback; other graph types are ignored.
        /// </summary>
        private void UnRegist(BulkDataGraph graph)
        {
            if (graph is BulkDataGraphFrame)
            {
                BulkDataGraphFrame f = graph as BulkDataGraphFrame;
                bulkdata.ClosePushFrameData(new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData()
                {
                    bm = f.BM,
                    mix = f.Mix
                },this);
            }
            else if (graph is BulkDataGraphFrameMix)
            {
                BulkDataGraphFrameMix f = graph as BulkDataGraphFrameMix;
                bulkdata.ClosePushFrameDataMix(new Pack_CallClosePushFrameDataMixRequest()
                {
                    bm=f.BM,
                    mix=f.Mix,
                    start_dt=f.StartDT
                },this);
            }
            else if (graph is BulkDataGraphTrend)
            {
                BulkDataGraphTrend f = graph as BulkDataGraphTrend;
                bulkdata.ClosePushTrendData(new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData()
                {
                    mix = f.Mix,
                    fromBoltNo = f.FromBoltNo,
                    toBoltNo = f.ToBoltNo
                },this);
            }
            else if (graph is BulkDataGraphNewFrame)
            {
                BulkDataGraphNewFrame f = graph as BulkDataGraphNewFrame;
                bulkdata.ClosePushNewFrameData(new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData()
                {
                    mix = f.Mix
                },this);
            }
        }

        /// <summary>
        /// Stores a graph and subscribes it unless an equal graph is already listed.
        /// </summary>
        private void _Add(BulkDataGraph graph)
        {
            var existsGraph = from g in mGraphs
                         where g.IsEquals(graph)
                         select g;
            if (existsGraph.Count() > 0)
            {
                // The new graph takes the current data of the first equal graph right away, so it
                // need not wait for the next push. It then receives later replies through the key
                // match in the callback, so no second request is sent.
                existsGraph.ElementAt(0).CopyTo(graph);
                mGraphs.Add(graph);
            }
            else
            {
                mGraphs.Add(graph);
                // When the service is not ready, registration waits for the IsReady handler, which
                // walks mGraphs.
                if (bulkdata.IsReady)
                {
                    Regist(graph);
                }
            }
        }

        /// <summary>
        /// Public entry point; unlike _Add it also hooks RegistEvent so later key changes move the
        /// graph to its new key.
        /// </summary>
        public void Add(BulkDataGraph graph)
        {
            _Add(graph);
            graph.RegistEvent += new Action<BulkDataGraph>(graph_RegistEvent);
        }

        /// <summary>
        /// RegistEvent fires after a key property has already changed. Removing and re-adding makes
        /// _Add treat the graph as new under its new key, joining an equal graph or sending a new
        /// request. The old key is not closed here; the callback's no-match branch closes it when
        /// the next reply for that key arrives.
        /// </summary>
        void graph_RegistEvent(BulkDataGraph obj)
        {
            mGraphs.Remove(obj);
            _Add(obj);
        }

        public void Remove(BulkDataGraph graph)
        {
            // The query runs before the removal, so a listed graph counts itself. A count of 1
            // means no other graph shares its key, and only then is the push closed.
            var existsGraph=from g in mGraphs
                        where g.IsEquals(graph)
                        select g;
            if (existsGraph.Count() == 1)
            {
                if (bulkdata.IsReady)
                {
                    UnRegist(graph);
                }
            }
            mGraphs.Remove(graph);
            // Removing with a freshly built delegate works because delegates compare equal by
            // target and method.
            graph.RegistEvent -= new Action<BulkDataGraph>(graph_RegistEvent);
        }

        /// <summary>
        /// Only the service is cleared; mGraphs and the event hooks stay as they are.
        /// </summary>
        public void Clear()
        {
            bulkdata.Clear();
        }

        /// <summary>
        /// Base for all graphs the client manages. Key properties raise RegistEvent when they
        /// change, data properties raise only PropertyChanged, and each subclass decides what
        /// Update, CopyTo and IsEquals compare and copy.
        /// </summary>
        public abstract class BulkDataGraph:INotifyPropertyChanged
        {
            /// <summary>
            /// Raised when a key property changes; the client uses it to move the graph to its new
            /// key.
            /// </summary>
            public event Action<BulkDataGraph> RegistEvent;
            /// <summary>
            /// Raised after new data has been applied by Update or CopyTo.
            /// </summary>
            public event Action<BulkDataGraph> UpdateEvent;

            private int mix = 0;
            /// <summary>
            /// Part of every subclass key; setting the same value raises nothing.
            /// </summary>
            public int Mix
            {
                get { return mix; }
                set
                {
                    if (mix != value)
                    {
                        mix = value;
                        NotifyPropertyChanged("Mix");
                        NotifyRegistEvent();
                    }
                }
            }

            protected void NotifyRegistEvent()
            {
                if (RegistEvent != null) RegistEvent(this);
            }

            protected void NotifyUpdateEvent()
            {
                if (UpdateEvent != null) UpdateEvent(this);
            }

            /// <summary>
            /// update this with param obj
            /// </summary>
            /// <param name="obj"></param>
            public abstract void Update(object obj);

            /// <summary>
            /// copy this to param g
            /// </summary>
            /// <param name="g"></param>
            public abstract void CopyTo(BulkDataGraph g);

            /// <summary>
            /// judge if two bulkdata graph is exists
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public abstract bool IsEquals(object obj);

            protected void NotifyPropertyChanged(string PropertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }

            #region INotifyPropertyChanged 成员

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion
        }

        /// <summary>
        /// Frame graph keyed by BM and Mix, holding one int per bolt plus bookmark, time and type.
        /// </summary>
        public class BulkDataGraphFrame:BulkDataGraph
        {
            private int bm = 0;
            public int BM
            {
                get { return bm; }
                set
                {
                    if (bm != value)
                    {
                        bm = value;
                        NotifyPropertyChanged("BM");
                        NotifyRegistEvent();
                    }
                }
            }

            private FR_DATA_TYPE type;
            public FR_DATA_TYPE Type { get { return type; } set { type = value; NotifyPropertyChanged("Type"); } }
            private int bookmark;
            /// <summary>
            /// BookMark and TimeMark also raise Info, since Info is built from both.
            /// </summary>
            public int BookMark { get { return bookmark; } set { bookmark = value; NotifyPropertyChanged("BookMark");NotifyPropertyChanged("Info"); } }

            private DateTime dt;
            public DateTime TimeMark { get { return dt; } set { dt = value; NotifyPropertyChanged("TimeMark"); NotifyPropertyChanged("Info"); } }

            /// <summary>
            /// With BookMark 5 this gives "&lt;5&gt; " followed by TimeMark's short time in the
            /// current culture.
            /// </summary>
            public string Info
            {
                get { return "<" + BookMark.ToString() + "> " + TimeMark.ToShortTimeString(); }
            }

            public override string ToString()
            {
                return "BM = " + this.BM.ToString() + "(" + BookMark.ToString() + ")";
            }

            private ObservableCollection<int> frame = new ObservableCollection<int>();
            public ObservableCollection<int> Frame { get { return frame; } }

            /// <summary>
            /// Copies the data fields and cells from this graph into g, keeping g's key. The cast
            /// uses as, so a graph of another type gives null and the first assignment throws.
            /// </summary>
            public override void CopyTo(BulkDataGraph g)
            {
                BulkDataGraphFrame t=g as BulkDataGraphFrame;
                t.BookMark = this.BookMark;
                t.TimeMark = this.TimeMark;
                t.Type = this.Type;
                t.Frame.Clear();
                foreach (int v in Frame)
                {
                    t.Frame.Add(v);
                }
                NotifyUpdateEvent();
            }

            /// <summary>
            /// Matches either another frame graph or a frame reply on BM and Mix; anything else,
            /// including null, is not equal.
            /// </summary>
            public override bool IsEquals(object obj)
            {
                if (obj is BulkDataGraphFrame)
                {
                    BulkDataGraphFrame g = obj as BulkDataGraphFrame;
                    if (g.BM == this.BM && g.Mix == this.Mix)
                    {
                        return true;
                    }
                    else return false;
                }
                else if(obj is Pack_CallGetFrameDataReturn)
                {
                    Pack_CallGetFrameDataReturn ret = obj as Pack_CallGetFrameDataReturn;
                    if (ret.bm == this.BM && ret.mix == this.Mix)
                    {
                        return true;
                    }
                    else return false;
                }
                else return false;
            }

            /// <summary>
            /// Ignores objects that are not frame replies. A reply fills in bookmark, time and
            /// type, then writes its slice of bolt values into Frame.
            /// </summary>
            public override void Update(object obj)
            {
                if (obj is Pack_CallGetFrameDataReturn)
                {
                    Pack_CallGetFrameDataReturn r = obj as Pack_CallGetFrameDataReturn;
                    this.BookMark = r.bookmark;
                    this.TimeMark = r.dt;
                    this.Type = r.type;

                    // A bookmark of -1 is treated as no frame, and the cells are cleared.
                    if (BookMark != -1)
                    {
                        // Grows Frame to toBoltIndex + 1 cells padded with NULL_VALUE, because i
                        // starts at Count - 1. With Count 0 and toBoltIndex 3, i runs -1 to 2 and
                        // adds four cells. A longer Frame is not shrunk.
                        for (int i = Frame.Count - 1; i < r.toBoltIndex; i++)
                        {
                            Frame.Add(MyBase.NULL_VALUE);
                        }
                        for (int i = 0; i < r.result.Length; i++)
                        {
                            // Needs fromBoltIndex + result.Length - 1 to be at most toBoltIndex,
                            // or the index goes past the padded end.
                            Frame[r.fromBoltIndex + i] = r.result[i];
                        }
                    }
                    else
                    {
                        Frame.Clear();
                    }
                    
                    NotifyUpdateEvent();
                }
            }
        }

        /// <summary>
        /// Mixed frame graph keyed by BM, Mix and StartDT, with one FrameDataCell of Avg and Sigma
        /// per bolt.
        /// </summary>
        public class BulkDataGraphFrameMix : BulkDataGraph
        {
            private int bm = 0;
            public int BM
            {
                get { return bm; }
                set
                {
                    if (bm != value)
                    {
                        bm = value;
                        NotifyPropertyChanged("BM");
                        NotifyRegistEvent();
                    }
                }
            }

            /// <summary>
            /// Starts at DateTime.MinValue. Unlike the other key setters it has no equality check,
            /// so any assignment raises RegistEvent.
            /// </summary>
            private DateTime start_dt = DateTime.MinValue;
            public DateTime StartDT
            {
                get { return start_dt; }
                set
                {
                    start_dt = value;
                    NotifyPropertyChanged("StartDT");
                    NotifyRegistEvent();
                }
            }

            private FR_DATA_TYPE type;
            public FR_DATA_TYPE Type { get { return type; } set { type = value; NotifyPropertyChanged("Type"); } }
            private int bookmark;
            public int BookMark { get { return bookmark; } set { bookmark = value; NotifyPropertyChanged("BookMark"); NotifyPropertyChanged("Info"); } }

            private DateTime dt;
            public DateTime TimeMark { get { return dt; } set { dt = value; NotifyPropertyChanged("TimeMark"); NotifyPropertyChanged("Info"); } }

            private DateTime act_start_dt;
            /// <summary>
            /// Actual start time reported by the reply, which may differ from the requested
            /// StartDT.
            /// </summary>
            public DateTime ActStartDT { get { return act_start_dt; } set { act_start_dt = value; NotifyPropertyChanged("ActStartDT"); NotifyPropertyChanged("Info"); } }

            /// <summary>
            /// Shows a time range when the actual start and the frame time differ, otherwise a
            /// single time like the plain frame graph.
            /// </summary>
            public string Info
            {
                get
                {
                    if (ActStartDT != TimeMark)
                    {
                        return "<" + BookMark.ToString() + "> " + ActStartDT.ToShortTimeString() + "-" + TimeMark.ToShortTimeString();
                    }
                    else
                    {
                        return "<" + BookMark.ToString() + "> " + TimeMark.ToShortTimeString();
                    }
                }
            }

            public override string ToString()
            {
                return "BM = " + this.BM.ToString() + "(" + BookMark.ToString() + ")";
            }

            private ObservableCollection<FrameDataCell> frame = new ObservableCollection<FrameDataCell>();
            public ObservableCollection<FrameDataCell> Frame { get { return frame; } }

            public override void CopyTo(BulkDataGraph g)
            {
                BulkDataGraphFrameMix t = g as BulkDataGraphFrameMix;
                t.BookMark = this.BookMark;
                t.TimeMark = this.TimeMark;
                // The StartDT setter raises RegistEvent on the target even when the value is the
                // same, so it is assigned only when it differs.
                if (t.StartDT != this.StartDT)
                    t.StartDT = this.StartDT;
                t.ActStartDT = this.ActStartDT;
                t.Type = this.Type;
                t.Frame.Clear();
                foreach (FrameDataCell v in Frame)
                {
                    t.Frame.Add(v);
                }
                NotifyUpdateEvent();
            }

            /// <summary>
            /// StartDT is compared exactly, so start times that differ by a tick give separate
            /// keys.
            /// </summary>
            public override bool IsEquals(object obj)
            {
                if (obj is BulkDataGraphFrameMix)
                {
                    BulkDataGraphFrameMix g = obj as BulkDataGraphFrameMix;
                    if (g.BM == this.BM && g.Mix == this.Mix && g.StartDT==this.StartDT)
                    {
                        return true;
                    }
                    else return false;
                }
                else if (obj is Pack_CallGetFrameDataMixReponse)
                {
                    Pack_CallGetFrameDataMixReponse ret = obj as Pack_CallGetFrameDataMixReponse;
                    if (ret.bm == this.BM && ret.mix == this.Mix && ret.start_dt == this.StartDT)
                    {
                        return true;
                    }
                    else return false;
                }
                else return false;
            }

            /// <summary>
            /// Same flow as the frame graph's Update, with ActStartDT also set and padding cells
            /// whose Avg and Sigma are NULL_VALUE.
            /// </summary>
            public override void Update(object obj)
            {
                if (obj is Pack_CallGetFrameDataMixReponse)
                {
                    Pack_CallGetFrameDataMixReponse r = obj as Pack_CallGetFrameDataMixReponse;
                    this.BookMark = r.bookmark;
                    this.TimeMark = r.dt;
                    this.ActStartDT = r.act_startDt;
                    this.Type = r.type;

                    if (BookMark != -1)
                    {
                        // Pads Frame to toBoltIndex + 1 cells; as in the frame graph, i starts at
                        // Count - 1.
                        for (int i = Frame.Count - 1; i < r.toBoltIndex; i++)
                        {
                            Frame.Add(new FrameDataCell()
                            {
                                Avg = MyBase.NULL_VALUE,
                                Sigma = MyBase.NULL_VALUE,
                            });
                        }
                        for (int i = 0; i < r.result.Length; i++)
                        {
                            Frame[r.fromBoltIndex + i] = r.result[i];
                        }
                    }
                    else
                    {
                        Frame.Clear();
                    }

                    NotifyUpdateEvent();
                }
            }
        }

        /// <summary>
        /// Trend graph keyed by Mix, Len and the bolt range, holding up to Len trend cells with the
        /// oldest first.
        /// </summary>
        public class BulkDataGraphTrend:BulkDataGraph
        {
            private int  fromBoltNo;
            public int  FromBoltNo 
            {
                get { return fromBoltNo; }
                set
                {
                    if (fromBoltNo != value)
                    {
                        fromBoltNo = value;
                        NotifyPropertyChanged("FromBoltNo");
                        NotifyRegistEvent();
                    }
                }
            }

            private int toBoltNo;
            public int ToBoltNo
            {
                get { return toBoltNo; }
                set
                {
                    if (toBoltNo != value)
                    {
                        toBoltNo = value;
                        // ToBoltNo is part of the key, so a change raises RegistEvent like the
                        // other key setters.
                        NotifyPropertyChanged("ToBoltIndex");
                        NotifyRegistEvent();
                    }
                }
            }

            /// <summary>
            /// Defaults to 120. Len is part of the key and is also the most cells Update keeps.
            /// </summary>
            private int len = 120;
            public int Len { get { return len; } set { len = value; NotifyPropertyChanged("Len"); NotifyRegistEvent(); } }

            public override string ToString()
            {
                return "["+ FromBoltNo.ToString()+","+ToBoltNo.ToString()+"]";
            }

            private ObservableCollection<TrendDataCell> frame = new ObservableCollection<TrendDataCell>();
            public ObservableCollection<TrendDataCell> Frame { get { return frame; } }

            /// <summary>
            /// Any key change drops the old trend. This handler is added in the constructor, before
            /// the client's, and multicast handlers run in order, so the cells are cleared before
            /// the client re-adds the graph.
            /// </summary>
            public BulkDataGraphTrend()
            {
                this.RegistEvent += delegate(BulkDataGraph obj)
                {
                    this.Frame.Clear();
                };
            }

            /// <summary>
            /// Mix and Len must match. Then a range with an unset bolt (NULL_VALUE in either end)
            /// on both sides counts as equal whatever the other end holds; otherwise both ends must
            /// match exactly.
            /// </summary>
            public override bool IsEquals(object obj)
            {
                if (obj is BulkDataGraphTrend)
                {
                    BulkDataGraphTrend g = obj as BulkDataGraphTrend;
                    if (g.Mix == this.Mix && g.Len==this.Len)
                    {
                        if ((g.FromBoltNo == MyBase.NULL_VALUE || g.ToBoltNo == MyBase.NULL_VALUE) &&
                            (FromBoltNo == MyBase.NULL_VALUE || ToBoltNo == MyBase.NULL_VALUE))
                        {
                            return true;
                        }
                        else if (g.FromBoltNo == FromBoltNo && g.ToBoltNo == ToBoltNo)
                        {
                            return true;
                        }
                        else return false;
                    }
                    else return false;
                }
                else if (obj is Pack_CallGetTrendDataReturn)
                {
                    Pack_CallGetTrendDataReturn ret = obj as Pack_CallGetTrendDataReturn;
                    if (ret.mix == this.Mix && ret.len == this.Len)
                    {
                        if ((ret.fromBoltNo == MyBase.NULL_VALUE || ret.toBoltNo == MyBase.NULL_VALUE) &&
                            (FromBoltNo == MyBase.NULL_VALUE || ToBoltNo == MyBase.NULL_VALUE))
                        {
                            return true;
                        }
                        else if (ret.fromBoltNo == FromBoltNo && ret.toBoltNo == ToBoltNo)
                        {
                            return true;
                        }
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }

            /// <summary>
            /// result arrives newest first and is written in reverse, so result[0] ends up last in
            /// Frame. Entries from edit_position upward replace the tail of Frame, and lower
            /// entries are appended.
            /// </summary>
            public override void Update(object obj)
            {
                if (obj is Pack_CallGetTrendDataReturn)
                {
                    Pack_CallGetTrendDataReturn r = obj as Pack_CallGetTrendDataReturn;
                    if (r.result != null)
                    {
                        // With Count 10, Length 3 and edit_position 1, part is 9 - 1 = 8. Frame[8]
                        // gets result[2], Frame[9] gets result[1], and result[0] is appended,
                        // giving 11 cells. Part is clamped to 0 when Frame is shorter than the
                        // overlap.
                        int part = Frame.Count - 1 - (r.result.Length - 1 - r.edit_position);
                        if (part < 0) part = 0;

                        int count = Frame.Count;
                        for (int i = part, j = 0; j < r.result.Length; i++, j++)
                        {
                            var p = r.result.Length - 1 - j;
                            if (i < count)
                            {
                                Frame[i] = r.result[p];
                            }
                            else
                            {
                                Frame.Add(r.result[p]);
                            }
                        }
                        // Drops the oldest cells from the front; in the example above, with Len 10
                        // one cell is removed, leaving 10.
                        while (Frame.Count > Len)
                        {
                            Frame.RemoveAt(0);
                        }
                    }
                    else
                    {
                        // A null result clears the trend; an empty array leaves Frame as it is
                        // apart from the Len trim.
                        Frame.Clear();
                    }
                    NotifyUpdateEvent();
                }
            }

            /// <summary>
            /// Copies only the trend cells into g; the key and Len of g stay as they are.
            /// </summary>
            public override void CopyTo(BulkDataGraph g)
            {
                BulkDataGraphTrend t = g as BulkDataGraphTrend;
                t.Frame.Clear();
                foreach (TrendDataCell c in Frame)
                {
                    t.Frame.Add(c);
                }
                NotifyUpdateEvent();
            }
        }

        /// <summary>
        /// Newest-frame graph keyed only by Mix, holding one int per position in the latest pushed
        /// frame.
        /// </summary>
        public class BulkDataGraphNewFrame : BulkDataGraph
        {
            private FR_DATA_TYPE type;
            public FR_DATA_TYPE Type { get { return type; } set { type = value; NotifyPropertyChanged("Type"); } }
            private int bookmark;
            public int BookMark { get { return bookmark; } set { bookmark = value; NotifyPropertyChanged("BookMark"); NotifyPropertyChanged("Info"); } }

            private DateTime dt;
            public DateTime TimeMark { get { return dt; } set { dt = value; NotifyPropertyChanged("TimeMark"); NotifyPropertyChanged("Info"); } }

            public string Info
            {
                get { return "<" + BookMark.ToString() + "> " + TimeMark.ToShortTimeString(); }
            }
            
            public override string ToString()
            {
                return "(" + BookMark.ToString() + ")";
            }
            
            private ObservableCollection<int> frame = new ObservableCollection<int>();
            public ObservableCollection<int> Frame { get { return frame; } }

            public override void CopyTo(BulkDataGraph g)
            {
                BulkDataGraphNewFrame t = g as BulkDataGraphNewFrame;
                t.BookMark = this.BookMark;
                t.TimeMark = this.TimeMark;
                t.Type = this.Type;
                t.Frame.Clear();
                foreach (int v in Frame)
                {
                    t.Frame.Add(v);
                }
                NotifyUpdateEvent();
            }

            /// <summary>
            /// Matches another new-frame graph or a new-frame reply on Mix alone.
            /// </summary>
            public override bool IsEquals(object obj)
            {
                if (obj is BulkDataGraphNewFrame)
                {
                    BulkDataGraphNewFrame g = obj as BulkDataGraphNewFrame;
                    if (g.Mix == this.Mix)
                    {
                        return true;
                    }
                    else return false;
                }
                else if (obj is Pack_CallPushNewFrameDataReturn)
                {
                    Pack_CallPushNewFrameDataReturn ret = obj as Pack_CallPushNewFrameDataReturn;
                    if (ret.mix == this.Mix)
                    {
                        return true;
                    }
                    else return false;
                }
                else return false;
            }

            /// <summary>
            /// Overwrites Frame from index 0 with the reply values. A shorter result leaves the
            /// extra old cells in place, while a null or empty result clears them.
            /// </summary>
            public override void Update(object obj)
            {
                if (obj is Pack_CallPushNewFrameDataReturn)
                {
                    Pack_CallPushNewFrameDataReturn r = obj as Pack_CallPushNewFrameDataReturn;
                    this.BookMark = r.bookmark;
                    this.TimeMark = r.dt;
                    this.Type = r.type;
                    if (r.result != null && r.result.Length != 0)
                    {
                        for (int i = 0; i < r.result.Length; i++)
                        {
                            // Pads with NULL_VALUE until index i exists, so a reply of five values
                            // into an empty Frame first adds five cells.
                            while (i >= Frame.Count())
                                Frame.Add(MyBase.NULL_VALUE);
                            Frame[i] = r.result[i];
                        }
                    }
                    else
                    {
                        Frame.Clear();
                    }
                    
                    NotifyUpdateEvent();
                }
            }
        }
    }
}
