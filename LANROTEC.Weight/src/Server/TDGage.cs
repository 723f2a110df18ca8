/*
 * Sets up one gage instance. The constructor creates a directory named after the given name and
 * makes it the process working directory, so every relative file name used afterwards (WS.xml,
 * system.xml and the files the weight system writes) resolves there. Init1 registers backup checks
 * for the two XML files, sets default endpoints and loads system.xml. It then builds the
 * WeightSystem model and its two object proxies. Init2 serves the weight proxy on OBJ_Port and
 * connects to the remote blowing service at BlowingEP. Film velocity reported by that remote
 * client is copied, truncated to one decimal, into the model's accessory.
 */
using System;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.IO;

using FObjBase;

using LANROTEC.Modbus;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.OBJProxy;
using LANROTEC.Thick.Blowing.Client;
using LANROTEC.Weight.Common;
using LANROTEC.Weight.Server.OBJProxy;

using Misc;

namespace LANROTEC.Weight.Server
{
    using IService = LANROTEC.Weight.IService.IWeightSystemService;
    using OBJComponents.IService;

    public class TDGage : ISaveToXml
    {
        // 参数文件根目录
        public string mParamDirectory;
        // 配方名称
        public string mName;

        public WeightSystem mData;
        WeightSystem_OBJProxy mServerOBJProxy;
        WarningSystem_OBJProxy mWarnSystemOBJProxy;

        // 对外服务类
        BlowingDetectServiceClient mBDetect;

        // 服务端口
        public int OBJ_Port
        {
            get;
            set;
        }
        //mDetect服务器端地址
        public IPEndPoint BlowingEP { get; set; }
        //-----------------------------------------------------
                
        public TDGage(string nam)
        {
            this.mName = nam;
            this.mParamDirectory = this.mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            Environment.CurrentDirectory = this.mParamDirectory;

            Init1();
        }

        public void Init1()
        {
            BackupFile.Add("WS.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("system.xml", BackupFile.xml_isFileOK); 
            BackupFile.CheckResult result = BackupFile.Check();
            // Defaults are set before Load so that saved values for the two properties named by
            // GetSavePropertyNames can replace them.
            OBJ_Port = 20005;

            BlowingEP = "127.0.0.1:20006".ToIPEndPoint();

            Load();

            // 对外服务类
            mBDetect = new BlowingDetectServiceClient();
            mData = new WeightSystem();            
            mServerOBJProxy = new WeightSystem_OBJProxy(0, mData);
            mWarnSystemOBJProxy = new WarningSystem_OBJProxy(0, LANROTEC.Weight.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID, mData.mWarning);

            // Runs only after mServerOBJProxy and mBDetect exist, because Init2 passes their IDs.
            Init2();

            // 对内服务类    
            mBDetect.PropertyChanged += BDetect_PropertyChanged;
        }
        void BDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FObjPropertyAttribute.GetPropertyName<BlowingDetectServiceClient>(x => x.FilmVelocity))
            {
                // Truncates to one decimal: a velocity of 12.37 becomes 123 after scaling and the
                // int cast, then 12.3 after dividing by 10f.
                mData.Accessory.CurrentVelocitySet = (int)(mBDetect.FilmVelocity * 10) / 10f;
            }
        }
        private void Init2()
        {
            FObjSys.Current.Start_Conn_Server(
                new IPEndPoint(IPAddress.Any, OBJ_Port),
                new uint[] { 
                    mServerOBJProxy.ID,
                });

            FObjSys.Current.Connect_to_Another_OBJSys(
                BlowingEP,
                new uint[] {
                    mBDetect.ID,
                }
            );            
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
            return new string[] {
                FObjPropertyAttribute.GetPropertyName<TDGage>(w=>w.OBJ_Port),
                FObjPropertyAttribute.GetPropertyName<TDGage>(w=>w.BlowingEP),
            };
        }
    }
}
