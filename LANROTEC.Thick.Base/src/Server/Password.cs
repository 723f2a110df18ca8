/*
 * Keeps a list of password entries, each with a level, and checks a given password against a
 * required level. The constructor that takes a path loads the list from that XML file through
 * SaveToXmlHepler, and adds two default entries when nothing was loaded. Apply removes duplicate
 * passwords, saves the list, then raises a change notice for PWs. GetSavePropertyNames tells the
 * helper which property to write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// ·þÎñÆ÷¶Ë£¬ÐÞ¸ÄÓÃ»§ÃÜÂë£¬¶ÁÈ¡
    /// </summary>
    public class Password : IPasswordService, INotifyPropertyChanged, ISaveToXml
    {
        public List<PasswordCell> PWs { get { return pws; } }
        private List<PasswordCell> pws = new List<PasswordCell>();
        string param_path = "password.xml";

        public Password()
        {

        }

        public Password(string param_path)
        {
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;

            Load();
        }

        // ÃÜÂëÐ£Ñé
        public AUTHORIZE_RESULT Authorize(string pw, int level)
        {
            // With an empty list, any password passes at any level.
            if (PWs.Count() == 0) return AUTHORIZE_RESULT.OK;
            PasswordCell cell = PWs.Find(p => p.Password == pw);
            if (cell == null) return AUTHORIZE_RESULT.ERR_PW;
            // A higher Level grants more. An entry with Level 10 passes a request for level 2,
            // while an entry with Level 2 asked for level 10 gives ERR_LEVEL.
            return cell.Level >= level ? AUTHORIZE_RESULT.OK : AUTHORIZE_RESULT.ERR_LEVEL;
        }


        // »¥³âÃÜÂë
        public void Apply()
        {
            
            for (var i = 0; i < PWs.Count(); ++i)
            {
                var pw = PWs[i].Password;
                // The local pws hides the field. Each pass removes at most one later copy, and the
                // count is read again each time, so the index stays in range. With three copies,
                // the second copy goes at this index and the third goes at the next one.
                var pws = PWs.FindAll((twopw) => twopw.Password == pw);
                if (pws.Count > 1)
                {
                    PWs.Remove(pws[1]);
                }
            }
            Save();
            NotifyPropertyChanged("PWs");
        }

        private void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }

        static Password()
        {
            // Registers PasswordCell with the helper once, before any instance loads or saves.
            SaveToXmlHepler.Regist(typeof(PasswordCell));
        }

        private void Load()
        {
            SaveToXmlHepler.Load(param_path, this);
            // If loading leaves the list empty, two default entries are added and saved.
            if (PWs.Count() == 0)
            {
                PWs.Add(new PasswordCell() { Password = "CHANGE_ME", Level = 10 });
                PWs.Add(new PasswordCell() { Password = "1", Level = 2 });
                Save();
            }
        }

        #region INotifyPropertyChanged

        public string[] GetSavePropertyNames()
        {
            // Only the list is written to and read from the file.
            return new string[] { "PWs" };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }
}
