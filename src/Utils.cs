/*
 * Static helpers for fixed-width number formatting, byte-counted cutting and padding of strings in
 * the system default encoding, byte array slicing, enum conversion from numeric text, and two
 * entity lookups by SQL. Substring and BtToStr pass their decoded text through ReplaceNullChar,
 * and ybString uses Substring for over-long input.
 */
using System;
using System.Text;
using ValvoDex.HiS.DE;
using System.Data;
using ValvoDex.HiS.Inhos.DE;
using ValvoDex.HiS.Inhos.Const;


namespace ValvoDex.HiS.Extend
{
    public class Utils
    {
        public static string ToStringA(string Num)
        {
            // "12.5" becomes "0000012.50"; non-numeric text throws FormatException.
            return Convert.ToDecimal(Num).ToString("0000000.00");
        }

        public static string ToStringB(string Num)
        {
            // Both branches give 16 characters: 5 becomes "0000000000005.00" and -5 becomes
            // "-000000000005.00", with the sign taking one digit's place.
            if (Convert.ToDecimal(Num) >= 0)
                return Convert.ToDecimal(Num).ToString("0000000000000.00");
            else
                return Convert.ToDecimal(Num).ToString("000000000000.00");
        }

        public static string ToStringC(string Num)
        {
            // "3.14" becomes "0003.1", rounded to the single decimal place.
            return Convert.ToDecimal(Num).ToString("0000.0");
        }

        private static string ReplaceNullChar(string Temp)
        {
            String rString;
            // Expects a non-empty string. A trailing '?' is swapped for a space so the length
            // stays the same: "ab?" becomes "ab ".
            if (Temp[Temp.Length - 1].ToString() == "?")
            {
                rString = "";
                for (int i = 0; i <= Temp.Length - 2; i++)
                {
                    rString = rString + Temp[i].ToString();
                }
                return rString + " ";
            }
            else
                return Temp;
        }

        /// <summary>
        /// 字符串截取
        /// </summary>
        /// <param name="Str"></param>
        /// <param name="PosStart"></param>
        /// <param name="SubLength"></param>
        /// <returns></returns>
        public static string Substring(string Str, int PosStart, int SubLength)
        {
            // PosStart and SubLength count bytes of Str in Encoding.Default, not characters, and
            // must lie within that byte array.
            string tString = System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(Str), PosStart, SubLength);
            return ReplaceNullChar(tString);
        }

        /// <summary>
        /// 取得并拆分字符串
        /// </summary>
        /// <param name="Str"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string ybString(string Str, int Length)
        {
            // With Length 6, "AB" (2 bytes) becomes "AB" followed by four spaces; text longer than
            // 6 bytes is cut to its first 6 bytes through Substring.
            int lengthGB2312 = System.Text.Encoding.Default.GetByteCount(Str);
            if (lengthGB2312 > Length)
            {
                return Substring(Str, 0, Length);
            }
            else
            {
                return Str + new string(' ', Length - lengthGB2312);
            }
        }

        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="btAry"></param>
        /// <returns></returns>
        public static string BtToStr(Byte[] btAry, int startIndex, int btLength)
        {
            string returnvalue = System.Text.Encoding.Default.GetString(btAry, startIndex, btLength);
            // Trim also strips the space that ReplaceNullChar may leave at the end.
            return ReplaceNullChar(returnvalue).Trim();
        }

        /// <summary>
        /// 取指定字节数组
        /// </summary>
        /// <param name="btAry"></param>
        /// <param name="startIndex"></param>
        /// <param name="btLength"></param>
        /// <returns></returns>
        public static Byte[] GetSubBt(Byte[] btAry, int startIndex, int btLength)
        {
            Byte[] returnvalue = new Byte[btLength];
            // Copies btLength bytes starting at startIndex; a range past the end of the source
            // throws IndexOutOfRangeException.
            for (int i = startIndex; i < startIndex + btLength; i++)
            {
                returnvalue[i - startIndex] = btAry[i];
            }
            return returnvalue;
        }

        public static object ToEnum(Type enumType, string strValue)
        {
            int nValue = int.Parse(strValue);
            // Enum.GetName returns null for a number with no member, and Enum.Parse then throws;
            // "1" with RecipeType gives InHospital.
            return Enum.Parse(enumType, Enum.GetName(enumType, nValue));
        }

        #region 根据床台ID获取责任医师
        /// <summary>
        /// 根据床台ID获取责任医师
        /// </summary>
        /// <param name="bedId"></param>
        /// <returns></returns>
        public static GmUser GetBedDoctor(string bedId)
        {
            GmUser user = new GmUser();

            // The returned GmUser holds whatever rows the query finds for bedId, possibly none, so
            // callers must check it.
            user.Query(Sqls.SqlGetBedDoctor, bedId);

            return user;
        }
        #endregion

        #region 获取病人诊断
        public static GmDiagnose GetPatientInhosDiagnose(HmPatient hmPatient)
        {
            GmDiagnose gmDiag = new GmDiagnose();
            // Queried by the patient's InhosId; the result may hold several diagnoses or none.
            gmDiag.Query(Sqls.SqlGetInhosDiagnose, hmPatient.InhosId);
            return gmDiag;
        }
        #endregion
    }
}
