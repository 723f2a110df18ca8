/*
 * Builds the client's shared service objects once, on first access to Current. It creates the
 * winder-system and warning clients and connects both to the endpoint read from SysParam.Current,
 * which loads that setting first. It then wraps the warning client's reason list in a
 * BufferWindow.
 */
using FObjBase;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.Winder.Client;

namespace LANROTEC.Winder.UI.Client
{
    /// <summary>
    /// The winder client's services, connected to SysParam.ServerEP; the pages of this module
    /// share them.
    /// </summary>
    public class TDGage
    {
        public WinderSystemServiceClient mWinderSystem;
        public WarningServiceClient mWarningService;
        public BufferWindow<LanrotecData_WarningHistory> mWarningReasonWindow;

        public TDGage()
        {
            mWinderSystem = new WinderSystemServiceClient();
            mWarningService = new WarningServiceClient(LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID);

            // Each client's object IDs are connected to the same server endpoint. The endpoint is
            // read only here, when the instance is first built.
            FObjSys.Current.Connect_to_Another_OBJSys(SysParam.Current.ServerEP, mWinderSystem.GetIDs());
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
