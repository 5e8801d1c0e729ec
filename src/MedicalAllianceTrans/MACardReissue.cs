/*
 * Parses the fixed-width reply to a card reissue request. The whole string must be exactly 164
 * characters, but only the first six are read: four for the transaction result and two for the
 * failure cause, each cast to its enum.
 */
using System;

namespace ValvoDex.HiS.Extend.MedicalAllianceTrans
{
    /// <summary>
    /// 补发医联卡信息
    /// </summary>
    public class MACardReissue
    {
        #region Fields
        /// <summary>
        /// 交易结果代码 4位
        /// </summary>
        private TransactionResultType transResult;
        /// <summary>
        /// 交易失败原因代码 2位
        /// </summary>
        private CauseForFailureType causeForFailure;
        #endregion

        /// <summary>
        /// 根据“补发医联卡”输入字符串对象
        /// </summary>
        /// <param name="reissueString"></param>
        public MACardReissue(string reissueString)
        {
            // A null string throws NullReferenceException here, before the length check can report
            // a format error.
            if (reissueString.Length != 164)
                throw new ArgumentException("输入补发医联卡字符串格式错误");

            // int.Parse reads the four characters as a number, so "0001" gives 1. The cast does
            // not check that 1 is a defined member; non-digits throw FormatException.
            this.transResult = (TransactionResultType)int.Parse(reissueString.Substring(0, 4));
            // The same parsing rule applies to the two characters at positions 4 and 5.
            this.causeForFailure = (CauseForFailureType)int.Parse(reissueString.Substring(4, 2));
        }

        #region Properties
        /// <summary>
        /// 交易结果，<see cref="TransactionResultType"/>
        /// </summary>
        public TransactionResultType TransResult
        {
            get { return transResult; }
        }

        /// <summary>
        /// 交易失败原因，<see cref="CauseForFailureType"/>
        /// </summary>
        public CauseForFailureType CauseForFailure
        {
            get { return causeForFailure; }
        }
        #endregion
    }
}
