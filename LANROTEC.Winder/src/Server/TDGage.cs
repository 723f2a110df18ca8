/*
 * Starts the winder server. The constructor creates and enters a working directory named after the
 * unit, loads the saved port, builds the WinderSystem with its object proxy and warning proxy, and
 * then opens the listening connection. Only OBJ_Port is saved, in system.xml.
 */
namespace LANROTEC.Winder.Server
{
    using System;
    using System.IO;
    using System.Net;

    using LANROTEC.OBJComponents.Server.OBJProxy;
    using LANROTEC.Winder.Server.OBJProxy;
    using FObjBase;
    using Misc;

    public class TDGage : ISaveToXml
    {
        public int OBJ_Port { get; set; }

        #region datas

        public string mParamDirectory; // root directory for all parameters
        public string mName; // uinit name of the device
        public WinderSystem mData;

        #endregion

        #region OBJserver

        WinderSystem_OBJProxy mServerOBJProxy;
        WarningSystem_OBJProxy mWarnSystemOBJProxy;
        #endregion

        #region Init

        public TDGage(string nam) 
        {
            mName = nam;

            mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory)){
                Directory.CreateDirectory(mParamDirectory);
            }

            // Changing the process directory makes the relative names system.xml here and WS.xml
            // in WinderSystem resolve inside the unit's directory.
            Environment.CurrentDirectory = mParamDirectory;

            Init1();
        }

        public void Init1()
        {           
            // The default is set before Load, so a value saved in system.xml replaces 20004.
            OBJ_Port = 20004;
            Load();


            mData = new WinderSystem();

            mServerOBJProxy = new WinderSystem_OBJProxy(0, mData);
            mWarnSystemOBJProxy = new LANROTEC.OBJComponents.Server.OBJProxy.WarningSystem_OBJProxy(0, LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID, mData.mWarning);

            Init2();
        }

        private void Init2()
        {
            // Listens on every local address at OBJ_Port and passes only the winder proxy's ID;
            // the warning proxy is created but is not in this array.
            FObjSys.Current.Start_Conn_Server(new IPEndPoint(IPAddress.Any, OBJ_Port), new uint[] {mServerOBJProxy.ID});
        }


        #endregion

        public void Save()
        {
            SaveToXmlHepler.Save("system.xml", this);
        }

        public void Load()
        {
            SaveToXmlHepler.Load("system.xml", this);
        }

        public string[] GetSavePropertyNames()
        {
            return new[] { "OBJ_Port" };
        }
    } // end class TDGage
}
