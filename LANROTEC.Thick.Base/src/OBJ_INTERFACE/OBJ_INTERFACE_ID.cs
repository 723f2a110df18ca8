/*
 * Lists the UInt32 IDs that tag each object interface's serialized data. Several entries repeat
 * the ID constants declared inside the interface classes, for example GET_SAMPLE_ID, INITPARAM_ID,
 * REJECT_ID, PROFILE_ID and PASSWORD_ID. A change to either copy has to be made in both places.
 */
using System;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class OBJ_INTERFACE_ID
    {
        public const UInt32 BORDERSEARCH_ID = 805371905;

        public const UInt32 CURVE_ID = 805437441;

        /// <summary>
        /// Must equal GETSAMPLE_OBJ_INTERFACE.ID.
        /// </summary>
        public const UInt32 GET_SAMPLE_ID = 805502977;

        public const UInt32 REJECT_ID = 805568513;

        public const UInt32 BOLTCREATEINFO_ID = 805634049;

        public const UInt32 BOLTMAP_ID = 805699585;

        /// <summary>
        /// Must equal INITPARAM_OBJ_INTERFACE.ID.
        /// </summary>
        public const UInt32 INITPARAM_ID = 805765121;

        public const UInt32 WARNING_ID = 805830657;

        public const UInt32 SCANWARNING_ID = 805896193;

        public const UInt32 REMOTEHISTORY_ID = 806027265;

        public const UInt32 COATINGSEGMENT_ID = 806092801;

        public const UInt32 CS_HISTORY_ID = 806158337;

        public const UInt32 GAGEINFO_ID = 806223873;

        public const UInt32 QUAVIVO_ID = 806289409;

        public const UInt32 FIX_ID = 806354945;

        public const UInt32 PROFILE_ID = 806420481;

        public const UInt32 PASSWORD_ID = 806486017;

        public const UInt32 BPROFILE_ID = 806551553;

        public const UInt32 PROFILESAMPLE_ID = 806617089;

        /// <summary>
        /// 模拟扫描调节器通讯
        /// </summary>
        public const UInt32 SCANCORR_ID = 2228225;

        /// <summary>
        /// TDGage通讯
        /// </summary>
        public const UInt32 TDGAGE_ID = 1310721;

        /// <summary>
        /// 动态区域
        /// </summary>
        public const UInt32 DYNAREA_ID = 3866625;
    }
}
