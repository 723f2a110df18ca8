/*
 * Builds one shared set of client services on the first use of Current. It creates the IBC system
 * and warning clients, connects both to the endpoint in SysParam.Current, and exposes the warning
 * reasons through a BufferWindow.
 */
using FObjBase;
using LANROTEC.IBC.Client;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    /// <summary>
    /// The IBC client's services, connected to SysParam.ServerEP; the pages of this module share
    /// them.
    /// </summary>
    public class TDGage
    {
        public IBCSystemClient mIBCSystemService;
        public WarningServiceClient mWarningService;
        public BufferWindow<LanrotecData_WarningHistory> mWarningReasonWindow;

        public TDGage()
        {
            mIBCSystemService = new IBCSystemClient();
            mWarningService = new WarningServiceClient(LANROTEC.IBC.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID);

            // ServerEP is read only here, when the instance is built. The first access of
            // SysParam.Current also loads its settings from ibcparam.xml.
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ServerEP, mIBCSystemService.GetIDs());
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ServerEP, mWarningService.GetIDs());

            mWarningReasonWindow = new BufferWindow<LanrotecData_WarningHistory>(mWarningService.ReasonList, 100);
        }

        #region singleton
        private static TDGage current;
        public static TDGage Current
        {
            get
            {
                if (current == null)
                {
                    current = new TDGage();
                }
                return current;
            }
        }
        #endregion
    }
}
