/*
 * Entry object for one named gauge. It creates or enters a folder with that name so that relative
 * XML files are stored there, loads the listening port, builds IBCSystem and its proxies, and then
 * starts the connection server. The order matters: the working directory must be set before
 * anything loads, and the proxies must exist before the server starts.
 */
using System;
using System.Linq;
using FObjBase;
using System.Net;
using System.IO;
using LANROTEC.IBC.Server.OBJProxy;

namespace LANROTEC.IBC.Server
{
    public class TDGage : Misc.ISaveToXml
    {
        public int OBJ_Port { get; set; }

        public string mParamDirectory;
        public string mName;
        public IBCSystem mData;
        IBCSystem_OBJProxy mServerOBJProxy;
        OBJComponents.Server.OBJProxy.WarningSystem_OBJProxy mWarnSystemOBJProxy;

        public TDGage(string nam)
        {
            mName = nam;

            //读取参数
            mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            // This changes the working directory for the whole process. All later relative paths,
            // such as system.xml, ibcsystem.xml and WS.xml, resolve inside this folder.
            Environment.CurrentDirectory = mParamDirectory;

            Init1();
        }

        public void Init1()
        {
            // The default is set before Load, so a port saved in system.xml overrides it.
            this.OBJ_Port = 20003;
            this.Load();

            mData = new IBCSystem();
            mServerOBJProxy = new IBCSystem_OBJProxy(0, mData);
            mWarnSystemOBJProxy = new OBJComponents.Server.OBJProxy.WarningSystem_OBJProxy(0, OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID, this.mData.mWarning);

            Init2();
        }
        private void Init2()
        {
            // Listens on every local interface, and the IBC proxy's ID is passed as the object
            // that connections start from.
            FObjSys.Current.Start_Conn_Server(new IPEndPoint(IPAddress.Any, OBJ_Port),
                mServerOBJProxy.ID);
        }

        #region Save
        public void Save()
        {
            Misc.SaveToXmlHepler.Save("system.xml", this);
        }
        public void Load()
        {
            Misc.SaveToXmlHepler.Load("system.xml", this);
        }
        public string[] GetSavePropertyNames()
        {
            return new string[]{
                "OBJ_Port",
            };
        }
        #endregion

    }
}
