/*
 * Wraps the native skComm.dll query interface for medical-alliance lookups. Each public query
 * opens the connection with StartCommand, builds a fixed-width request string, makes one
 * QuerySKInfo call into a StringBuilder buffer, closes the connection with StopCommand, and then
 * parses the reply text into a result object. A failed start, a -1 query return or a failed close
 * is shown as a warning dialog and gives a null result.
 */
using System;

namespace ValvoDex.HiS.Extend.MedicalAllianceTrans
{
    /// <summary>
    /// 第三方医联体交易接口
    /// </summary>
    public static class MedicalAllianceTransaction
    {
        /// <summary>
        /// The native start and stop calls report success as 0; the wrappers below treat any other
        /// value as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("skComm.dll", EntryPoint = "startSKComm")]
        private static extern int StartSKCommand();

        [System.Runtime.InteropServices.DllImport("skComm.dll", EntryPoint = "stopSKComm")]
        private static extern int StopSKCommand();

        /// <summary>
        /// Input and output travel as StringBuilder buffers with explicit lengths; on a -1 return
        /// the callers show the output buffer as an error message.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("skComm.dll", EntryPoint = "QuerySKInfo")]
        private static extern int QuerySKInfo(
            System.Text.StringBuilder pDataInput, int iDataInputLen,
            System.Text.StringBuilder pDataOutput, int iDataOutputLen);

        /// <summary>
        /// 启动通信命令。这个方法在其它方法里面自动完成，无需调用。
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        private static bool StartCommand()
        {
            bool result = false;

            try
            {
                // An exception from loading or calling the native library lands in the catch below
                // and also yields false.
                result = StartSKCommand() == 0;
                if (!result)
                {
                    ValvoDex.Message.ShowWarning("通讯连接初始化失败！");
                }
            }
            catch (Exception ex)
            {
                ValvoDex.Message.ShowWarning(ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 关闭通信命令。这个方法在其它方法里面自动完成，无需调用。
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        private static bool StopCommand()
        {
            bool result = false;

            try
            {
                result = StopSKCommand() == 0;
                if (!result)
                {
                    ValvoDex.Message.ShowWarning("通讯连接关闭失败！");
                }
            }
            catch (Exception ex)
            {
                ValvoDex.Message.ShowWarning(ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 查询居民个人健康信息
        /// </summary>
        public static PersonalInformation QueryPersonalInformation(string patientNo)
        {
            bool succ = StartCommand();
            if (!succ)
                return null;

            // Request layout is a 4-character function code, a card number padded to 64 characters
            // and a card type padded to 16; e.g. "0001" + 64 + 16 = 84 characters, and that length
            // is sent as the input length.
            System.Text.StringBuilder dataInput 
                = new System.Text.StringBuilder("0001" + GetFormattedPatientNo(patientNo) + GetCardType());

            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(1024);

            // The output length passed in is 271 although the buffer holds 1024. On -1 the buffer
            // holds the error text, which is shown before the connection is closed.
            int nRet = QuerySKInfo(dataInput, dataInput.Length, dataOutput, 271);
            // Only -1 counts as an error; any other return value goes on to parsing.
            if(nRet == -1)
            {
                ValvoDex.Message.ShowWarning(dataOutput.ToString());
                StopCommand();
                return null;
            }

            // A failed close discards a reply that was read successfully.
            succ = StopCommand();
            if (!succ)
                return null;

            try
            {
                // A reply the PersonalInformation parser rejects with FormatException becomes a
                // warning and null; other exception types propagate.
                return new PersonalInformation(dataOutput.ToString());
            }
            catch(FormatException ex)
            {
                ValvoDex.Message.ShowWarning(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 查询社保卡补换卡信息
        /// </summary>
        public static MACardReissue QueryMACardReissueInfo(string oldPatientNo, string newPatientNo)
        {
            bool succ = StartCommand();
            if (!succ)
                return null;

            // The number-and-type pair is repeated for the old and the new card: 4 + (64 + 16) × 2
            // = 164 characters.
            System.Text.StringBuilder dataInput
                = new System.Text.StringBuilder("0002" + GetFormattedPatientNo(oldPatientNo) + GetCardType() 
                + GetFormattedPatientNo(newPatientNo) + GetCardType());

            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(1024);

            int nRet = QuerySKInfo(dataInput, dataInput.Length, dataOutput, 1024);
            if (nRet == -1)
            {
                ValvoDex.Message.ShowWarning(dataOutput.ToString());
                StopCommand();
                return null;
            }

            succ = StopCommand();
            if (!succ)
                return null;

            // Exceptions from the MACardReissue parser are not caught here and reach the caller.
            return new MACardReissue(dataOutput.ToString());
        }

        /// <summary>
        /// 格式化就诊卡/社保卡号
        /// </summary>
        public static string GetFormattedPatientNo(string patientNo)
        {
            // PadRight only adds spaces, so a number longer than 64 characters is sent whole and
            // moves every later field.
            return patientNo.PadRight(64, ' ');
        }

        /// <summary>
        /// 添加就诊卡类型
        /// </summary>
        public static string GetCardType()
        {
            // The card type is always "2" padded to 16 characters.
            return "2".PadRight(16, ' ');
        }
    }
}
