/*
 * Numeric IDs for this module's remote objects: five consecutive IDs starting at 0x1F0002, and a
 * warning object at 0x1F0300 followed by its two list IDs.
 */
namespace LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const uint FEEDBACK_ID = 0x1F0002;
        public const uint SNAPSHOT_ID = 0x1F0003;
        public const uint HEATBUF_ID = 0x1F0004;
        public const uint HEATCELL_ID = 0x1F0005;
        public const uint REMOTEHISTORY_ID = 0x1F0006;

        public const uint WARNING_OBJ_ID = 0x1F0300;
        public const uint WARNING_OBJ_REASONLIST_ID = 0x1F0301;
        public const uint WARNING_OBJ_NEWESTLIST_ID = 0x1F0302;
    }
}
