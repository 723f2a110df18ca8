/*
 * Builds and wires up the server instance. The constructor creates a directory named after the
 * instance and makes it the process's current directory, so every relative file opened later
 * (system.xml, the backed-up XML files) resolves there. Init1 registers and checks the XML files,
 * sets default endpoints, and loads system.xml over them. It then creates the service clients and
 * FeedbackHeat, and finally Init2 links to the other object system. Save and Load persist only the
 * properties named by GetSavePropertyNames.
 */
using System;
using System.IO;
using System.Net;
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base;
using FObjBase;
using System.Collections.Concurrent;
using OBJ_FileBus;
using LANROTEC.OBJComponents;
using Misc;
using LANROTEC.Thick.Blowing.Client;
namespace LANROTEC.FeedbackRenZiJia.Server
{
    public class TDGage : ISaveToXml
    {
        public string mParamDirectory;
        public string mName;
        //服务器
        public OBJ_FileBus.Server mServer;
        public FeedbackHeat mfeedback;
        //实时数据服务器
        public DynAreaService mDynAreaService;
        public BlowingServiceClient mRenZiJia;
        public BlowingDetectServiceClient mBDetect;

        public int OBJ_Port { get; set; } = 20007;
        public IPEndPoint ServerIPEP { get; set; }
        // The heater panel's Modbus TCP port (HMI); below 1024 only root may listen on Linux.
        public ushort HMI_Port { get; set; } = 502;
        public TDGage(string nam)
        {
            mName = nam;
            mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            // This changes the working directory for the whole process, not just this object.
            Environment.CurrentDirectory = mParamDirectory;
            Init1();
        }
        public void Init1()
        {
            BackupFile.Add("feedback.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("heatbuf.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("heatcell.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("system.xml", BackupFile.xml_isFileOK);
            // The check runs before any of these files is read below.
            var checkResult = BackupFile.Check();
            // These defaults are assigned before Load, so any values read from system.xml replace
            // them.
            OBJ_Port = 20007;
            ServerIPEP = StringConverter.ToIPEndPoint("127.0.0.1:20006");
            Load();
            //实时数据服务器
            mDynAreaService = new DynAreaService();
            mRenZiJia = new BlowingServiceClient();
            mBDetect = new BlowingDetectServiceClient();
            // HMI_Port is read after Load, so a port saved in system.xml takes effect.
            mfeedback = new FeedbackHeat(HMI_Port);
            // The services are created first because Init takes these instances.
            mfeedback.Init(mDynAreaService.mDynArea,mRenZiJia,mBDetect);
            mServer = new OBJ_FileBus.Server("");
            Init2();
        }

        private void Init2()
        {
            {
                // ServerIPEP may come from system.xml. The array lists the IDs of the three local
                // client objects to link on that system.
                FObjSys.Current.Connect_to_Another_OBJSys(ServerIPEP,//连接服务器
                    new uint[] { mDynAreaService.ID, 
                        mRenZiJia.ID,
                        mBDetect.ID
                        });
            }
        }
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
            // Only these properties are persisted in system.xml.
            return new string[] { "OBJ_Port", "ServerIPEP", "HMI_Port" };
        }
    }
}
