/*
 * Reads one patient row from a DataTable into read-only strings and maps the row's card type code
 * to a one-character code. All values are taken in the constructor and only exposed through
 * getters afterwards.
 */
using System;
using System.Data;

namespace ValvoDex.HiS.Extend
{
    /// <summary>
    /// 大通处方,病人信息
    /// </summary>
    public class MatchTabuPatient
    {
        #region Fields
        private string _number;
        private string _name;
        private string _gender;
        private string _birthday;
        private string _cardType;
        #endregion

        /// <summary>
        /// 大通处方,病人信息
        /// </summary>
        /// <param name="dtPatient"></param>
        public MatchTabuPatient(DataTable dtPatient)
        {
            if (dtPatient == null)
                throw new ArgumentNullException("dtRecipe");

            // Exactly one row is required; an empty table or several rows throw ArgumentException.
            if (dtPatient.Rows.Count != 1)
                throw new ArgumentException("病人信息不唯一", "dtRecipe");

            // ToString on a DBNull column gives an empty string. A missing column throws
            // ArgumentException.
            this._name = dtPatient.Rows[0]["PATIENT_NAME"].ToString();
            this._gender = dtPatient.Rows[0]["GENDER"].ToString();
            this._birthday = dtPatient.Rows[0]["BIRTHDAY"].ToString();
            this._number = dtPatient.Rows[0]["PATIENT_NO"].ToString();
            
            // A code not listed, including an empty value, falls to "9", the same result as
            // 910032.
            switch (dtPatient.Rows[0]["PATIENT_CARD_TYPE"].ToString())
            {
                case "910030":
                    this._cardType = "0";//医保卡
                    break;
                case "910031":
                    this._cardType = "1";//农合卡
                    break;
                case "910032":
                    this._cardType = "9";//无社保卡
                    break;
                case "910033":
                    this._cardType = "2";//社保卡
                    break;
                default:
                    this._cardType = "9";//无社保卡
                    break;
            }
        }

        /// <summary>
        /// 病人编号(大通处方系统里面的是就诊号)
        /// </summary>
        public string Number
        {
            get { return _number; }
        }

        /// <summary>
        /// 病人姓名
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// 病人性别
        /// </summary>
        public string Gender
        {
            get { return _gender; }
        }

        /// <summary>
        /// 病人生日
        /// </summary>
        public string Birthday
        {
            get { return _birthday; }
        }

        /// <summary>
        /// 病人卡类型
        /// </summary>
        public string PatientCardType
        {
            get { return _cardType; }
        }
    }
}
