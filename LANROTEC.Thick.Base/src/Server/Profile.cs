/*
 * Holds one product profile's parameters as change-notifying properties, stores them as XML and
 * serves the list of stored profiles. Values start from the field defaults, and the path
 * constructor loads them from a file, using profile.xml when the path is null. Apply writes the
 * current values to profile.xml and to a per-product file under the profile folder. The list
 * service reads that folder to enumerate, delete or read named profiles, answering through the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using LANROTEC.Thick.Base.Common;
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using System.IO;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class Profile : 
        IService.IProfileService , 
        IService.IListParamService ,
        INotifyPropertyChanged ,
        ISaveToXml
    {
        #region<Property>
        public string PName
        {
            get 
            {
                return pname;               
            }
            set
            { 
                if (pname != value)
                {
                    pname = value;
                    NotifyPropertyChanged("PName");
                }                   
            }
        }
        public int Target
        {
            get 
            { 
                return target;         
            }
            set
            {
                if (target != value)
                {
                    target = value;
                    NotifyPropertyChanged("Target");
                }   
                
            }
        }

        public int Alarm
        {
            get
            { 
                return alarm;  
            }
            set
            {
                if (alarm != value)
                {
                    alarm = value;
                    NotifyPropertyChanged("Alarm");
                }     
            }
        }
        /// <summary>
        /// Unlike the other setters, Comp raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public double Comp
        {
            get
            { 
                return comp;     
            }
            set
            {
                comp = value;
                NotifyPropertyChanged("Comp");
            }
        }
        public int Shift
        {
            get 
            { 
                return shift;   
            }
            set
            {
                if (shift != value)
                {
                    shift = value;
                    NotifyPropertyChanged("Shift");
                }      
            } 
        }
        
        public int BeginNo
        {
            get
            { 
                return beginNo;      
            }
            set
            {
                if (beginNo != value)
                {
                    beginNo = value;
                    NotifyPropertyChanged("BeginNo");
                }                 
            }
        }
        public int EndNo
        {
            get 
            {
                return endNo;
            }
            set
            {
                if (endNo != value)
                {
                    endNo = value;
                    NotifyPropertyChanged("EndNo");
                }                   
            }
        }
        public int DataBeginNo
        {
            get 
            { 
                return dataBeginNo;     
            }
            set
            {
                if (dataBeginNo != value)
                {
                    dataBeginNo = value;
                    NotifyPropertyChanged("DataBeginNo");
                }                
            }
        }
        public int DataEndNo
        {
            get 
            { 
                return dataEndNo;
            }
            set
            {
                if (dataEndNo != value)
                {
                    dataEndNo = value;
                    NotifyPropertyChanged("DataEndNo");
                }     
            }
        }
        #endregion

        #region<Fields>
        /// <summary>
        /// These defaults stay until a load replaces them, and the temporary Profile built in Read
        /// starts from them too.
        /// </summary>
        string pname = "test_pname";
        int target = 3000;
        int alarm = 100;
        double comp = 1.0;
        int shift = 0;
        int beginNo = 0;
        int endNo = 40;
        int dataBeginNo = 2;
        int dataEndNo = 30;
        #endregion

        #region<constructor>
        public Profile()
        {
           
        }

        /// <summary>
        /// A null path loads profile.xml, and any other path is loaded as given, with relative
        /// paths resolving against the working directory. The load result is discarded.
        /// </summary>
        public Profile(string path)
        {
            if (path == null)
                Load();
            else
                Load(path);
        }
        #endregion

        #region<INotifyPropertyChanged>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region<ISaveXml>
        /// <summary>
        /// These are the names handed to SaveToXmlHepler as this object's saved properties, so
        /// renaming a property here or on the class changes what is stored.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            // !!!NOTICE!!!
            // 输出的xml要符合FLY.Thick.Models.Product中的数据类型
            return new string[] {
                "PName",
                "Target",
                "Alarm",
                "YRange",
                "Comp",
                "Shift",
                "DataBeginNo",
                "DataEndNo",
                "BeginNo" ,
                "EndNo"
            };
        }
        #endregion

        #region<IProfileService>
        public bool Load()
        {
            return SaveToXmlHepler.Load("profile.xml", this);
            
        }
        bool Load(string path)
        {
            return SaveToXmlHepler.Load(path, this);
        }

         /// <summary>
         /// Both files are written before the results are combined, so a failure on one does not
         /// skip the other. The per-product file name is PName as is, so PName must be usable as a
         /// file name.
         /// </summary>
         bool Save()
        {
            bool b =  SaveToXmlHepler.Save("profile.xml", this);
            bool a = SaveToXmlHepler.Save("profile\\" + PName + ".xml", this);

            return   a && b;
        }

        /// <summary>
        /// Save's result is discarded, so callers get no indication of a failed write.
        /// </summary>
        public void Apply()
        {
            Save();
        }
        #endregion

        #region<IListParamService>
        /// <summary>
        /// Only files whose extension is exactly .xml are listed, by ordinal comparison, and each
        /// is given by name without extension. A missing folder yields an empty list. The callback
        /// runs on the calling thread before GetList returns.
        /// </summary>
        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            DirectoryInfo dirinf = new DirectoryInfo("profile");
            List<string> productnames = new List<string>();
            if (dirinf.Exists)
            {
                FileInfo[] fis = dirinf.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    if (Path.GetExtension(fi.Name) == ".xml")
                    {
                        productnames.Add(Path.GetFileNameWithoutExtension(fi.Name));
                    }
                }
            }
            AsyncDelegate(AsyncState, productnames);
        }

        /// <summary>
        /// Removes profile\&lt;name&gt;.xml relative to the working directory, and a name with no
        /// file is ignored.
        /// </summary>
        public void Del(string productname)
        {
            string filepath = Path.Combine("profile", productname + ".xml");
            if (File.Exists(filepath))
                File.Delete(filepath);
        }

        /// <summary>
        /// Reads through a separate Profile, so this instance's values are not changed. Load's
        /// result is not checked, so the callback gets whatever the new object holds afterwards,
        /// starting from the field defaults.
        /// </summary>
        public void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            Profile profle = new Profile();
            profle.Load(@"profile\" + productname + ".xml");
            Common.ProfileParam profileparam = new Common.ProfileParam()
            {
                pname = profle.PName,
                target = profle.Target,
                alarm = profle.Alarm,
                comp = profle.Comp,
                shift = profle.Shift,
                beginNo = profle.BeginNo,
                endNo = profle.EndNo,
                dataBeginNo = profle.DataBeginNo,
                dataEndNo = profle.DataEndNo
            };
            AsyncDelegate(AsyncState, profileparam);
        }
        #endregion
    }
}
