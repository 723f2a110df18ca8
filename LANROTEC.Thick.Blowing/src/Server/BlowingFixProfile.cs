/*
 * Holds one set of blowing profile parameters in Param and keeps it in an XML working file,
 * "profile.xml", plus one copy per product under the "profile" folder, named after Param.PName.
 * Apply writes both files. GetList, Del and Read use the product folder. Read loads into a
 * separate instance, so the current Param stays as it is. Results go back through the supplied
 * callback before the method returns.
 */
using FObjBase;
using System.Collections.Generic;
using System.IO;

namespace LANROTEC.Thick.Blowing.Server
{
    public class BlowingFixProfile : LANROTEC.Thick.Blowing.IService.IBlowingFixProfileService, LANROTEC.Thick.Base.IService.IListParamService
    {
        public Common.BlowingFixProfileParam Param { get; } = new Common.BlowingFixProfileParam();
        public BlowingFixProfile()
        {
        }
        /// <summary>
        /// A null path loads the working file; any other path loads that file.
        /// </summary>
        public BlowingFixProfile(string path) 
        {
            if (path == null)
                Load();
            else
                Load(path);
        }
        public bool Load()
        {
            return Misc.SaveToXmlHepler.Load("profile.xml", Param);
        }

        private bool Load(string path)
        {
            return Misc.SaveToXmlHepler.Load(path, Param);
        }
        /// <summary>
        /// Returns null when the name has a character not allowed in a file name, and callers then
        /// skip the file. A null name becomes "", which gives a file named ".xml" in the profile
        /// folder.
        /// </summary>
        private static string ProductPath(string productname)
        {
            string name = productname ?? "";
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            return Path.Combine("profile", name + ".xml");
        }

        private bool Save()
        {    
            bool currentSaved = Misc.SaveToXmlHepler.Save("profile.xml", Param);
            string productPath = ProductPath(Param.PName);
            bool productSaved = productPath != null && Misc.SaveToXmlHepler.Save(productPath, Param);
            
            // Both saves have already run, so the working file is written even when PName is
            // invalid; the result is true only when both succeed.
            return productSaved & currentSaved;
        }

        public void Apply()
        {
            Save();
        }

        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            DirectoryInfo DInfo = new DirectoryInfo("profile");
            List<string > ret = new List<string>();
            if(DInfo.Exists)
            {                
                foreach(FileInfo info in DInfo.GetFiles())
                {
                    // The comparison is case-sensitive, so a file ending in ".XML" is not listed.
                    if(Path.GetExtension(info.Name) == ".xml")
                    {
                        ret.Add(Path.GetFileNameWithoutExtension(info.Name));
                    }
                }
            }
            AsyncDelegate(AsyncState, ret);
        }

        public void Del(string productname)
        {
            string path = ProductPath(productname);
            if(path != null && File.Exists(path))
                File.Delete(path);
        }

        public void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // An invalid product name skips loading, and the callback then gets the fresh
            // instance's default Param.
            BlowingFixProfile trans = new BlowingFixProfile();
            string path = ProductPath(productname);
            if (path != null)
                trans.Load(path);

            AsyncDelegate(AsyncState, trans.Param);
        }
    }
}
