/*
 * Holds SQL text as read-only static properties for callers to bind and run. Each query uses the
 * positional placeholder :1 for its single parameter.
 */
using ValvoDex.HiS.Inhos.DE;

namespace ValvoDex.HiS.Extend
{
    /// <summary>
    /// Each property builds and returns the same fixed string on every access.
    /// </summary>
    public static class Sqls
    {
        #region 获取床位医生
        /// <summary>
        /// 获取床位医生 Bind(param[]=bedID) param[0] bedID:床位编码
        /// </summary>
        public static string SqlGetBedDoctor
        {
            get
            {
                // Returns every column of the user recorded as the doctor on the bed whose ID is
                // bound to :1. No row comes back if the bed has no matching user.
                return @"
                    SELECT T.*
                    FROM   GM_USER T,
                           GM_BED  B
                    WHERE  B.DOCTOR = T.USER_ID
                    AND    B.ID = :1
                ";
            }
        }
        #endregion

        #region 获取住院病人诊断结果
        /// <summary>
        /// 获取住院病人诊断结果 Bind(param[]=inhosId) param[0] inhosId:累计住院次数
        /// </summary>
        public static string SqlGetInhosDiagnose
        {
            get
            {
                // DISTINCT returns each diagnosis definition once even when the inpatient stay
                // bound to :1 records it several times. Only rows with the given type and status
                // '1' are included.
                return @"
                    SELECT DISTINCT GD.*
                    FROM   HT_DIAGNOSE HD,
                           GM_DIAGNOSE GD
                    WHERE  HD.GM_DIAGNOSE_ID = GD.DIAGNOSE_ID
                    AND    HD.INHOS_ID = :1
                    AND    HD.DIAGNOSE_TYPE = 600051
                    AND    HD.STATUS = '1'
                ";
            }
        }
        #endregion
    }
}
