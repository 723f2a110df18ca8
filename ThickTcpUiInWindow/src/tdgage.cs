/*
 * Abstract holder for a set of client service objects and a SysParam instance. It declares public
 * fields only, so a subclass or caller must create and assign each one before use.
 */
using LANROTEC.Thick.Base;
using LANROTEC.Thick.BulkDataModule;
using LANROTEC.Thick.Base.Client;

namespace ThickTcpUiInWindow
{
    public abstract class TDGage
    {
        public BulkDataServiceClientAdv mBulkDataClient;
        public FixService mFixService;        
        public WarningServiceSimple  mWarningService;
        public ScanWarningService mScanWarningService;
        public DynAreaService mDynAreaService;
        public TDGageService mTDGageService;
        public InitParamService mInitParamService;

        
        public SysParam mSysParam;
        
    }
}
