/*
 * Decodes a fixed-width personal information reply by byte offset, not by character. The string is
 * converted to bytes with Encoding.Default, so a two-byte character fills two positions of a
 * field. The transaction result is read first, and a Failure code stops parsing with an exception.
 * Otherwise, the name, gender, certificate, birth date, patient property, phone numbers and
 * address are sliced from fixed offsets. The getters and the description helpers only read what
 * the constructor stored.
 */
using System;
using System.Text;

namespace ValvoDex.HiS.Extend.MedicalAllianceTrans
{
    /// <summary>
    /// 个人信息
    /// </summary>
    public class PersonalInformation
    {
        #region Fields
        /// <summary>
        /// 交易结果代码 4位
        /// </summary>
        private TransactionResultType transactionResult;
        /// <summary>
        /// 姓名 32位
        /// </summary>
        private string name;
        /// <summary>
        /// 性别代码 1位
        /// </summary>
        private GenderType gender;
        /// <summary>
        /// 证件类别 2位
        /// </summary>
        private CertificateType certificateType;
        /// <summary>
        /// 证件号 32位
        /// </summary>
        private string certificateNumber;
        /// <summary>
        /// 出生日期 8位
        /// </summary>
        private DateTime birthDate;
        /// <summary>
        /// 医疗长生属性 20位
        /// </summary>
        private PatientProperty patientProperty;
        /// <summary>
        /// 家庭电话 24位
        /// </summary>
        private string phoneNumber;
        /// <summary>
        /// 移动电话 20位
        /// </summary>
        private string cellphoneNumber;
        /// <summary>
        /// 联系地址 128位
        /// </summary>
        private string contactAddress;
        #endregion

        /// <summary>
        /// 根据获取的信息字符串初始化个人信息
        /// </summary>
        /// <param name="personInfoString"></param>
        public PersonalInformation(string personInfoString)
        {
            //按byte读取,中文两个字节为单位
            byte[] bytePersonInfo = Encoding.Default.GetBytes(personInfoString);

            // The fields run end to end: result 0–3, name 4–35, gender 36, certificate type 37–38,
            // certificate number 39–70, birth date 71–78, property 79–98, phone 99–122, mobile
            // 123–142 and address 143–270. Input shorter than 271 bytes makes GetString throw
            // ArgumentOutOfRangeException.
            this.transactionResult = (TransactionResultType)int.Parse(Encoding.Default.GetString(bytePersonInfo, 0, 4));

            // Parsing stops here on Failure, so none of the later fields need to be present or
            // valid in a failed reply.
            if (this.transactionResult == TransactionResultType.Failure)
            {
                throw new FormatException("医联信息中心无此病人信息");
            }

            // Trim removes the space padding that fills each fixed-width text field.
            this.name = Encoding.Default.GetString(bytePersonInfo, 4, 32).Trim();
            this.gender = (GenderType)int.Parse(Encoding.Default.GetString(bytePersonInfo, 36, 1));
            this.certificateType = (CertificateType)int.Parse(Encoding.Default.GetString(bytePersonInfo, 37, 2));
            this.certificateNumber = Encoding.Default.GetString(bytePersonInfo, 39, 32).Trim();
            // The date must be exactly eight digits; for example, "19800102" is read as 2 January
            // 1980. Any other form throws FormatException.
            this.birthDate = DateTime.ParseExact(Encoding.Default.GetString(bytePersonInfo, 71, 8), "yyyyMMdd", null);
            // The raw 20-byte slice is passed untrimmed to PatientProperty for its own parsing.
            this.patientProperty = new PatientProperty(Encoding.Default.GetString(bytePersonInfo, 79, 20));
            this.phoneNumber = Encoding.Default.GetString(bytePersonInfo, 99, 24).Trim();
            this.cellphoneNumber = Encoding.Default.GetString(bytePersonInfo, 123, 20).Trim();
            this.contactAddress = Encoding.Default.GetString(bytePersonInfo, 143, 128).Trim();
        }

        #region Properties
        /// <summary>
        /// 交易结果码，<see cref="TransactionResultType"/>
        /// </summary>
        public TransactionResultType TransactionResult
        {
            get { return transactionResult; }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 性别代码，<see cref="GenderType"/>
        /// </summary>
        public GenderType Gender
        {
            get { return gender; }
        }

        /// <summary>
        /// 证件类别，<see cref="CertificateType"/>
        /// </summary>
        public CertificateType CertificateType
        {
            get { return certificateType; }
        }

        /// <summary>
        /// 证件号
        /// </summary>
        public string CertificateNumber
        {
            get { return certificateNumber; }
        }

        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime BirthDate
        {
            get { return birthDate; }
        }

        /// <summary>
        /// 医疗属性，<see cref="PatientProperty"/>
        /// </summary>
        public PatientProperty PatientProperty
        {
            get { return patientProperty; }
        }

        /// <summary>
        /// 家庭电话
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
        }

        /// <summary>
        /// 移动手机
        /// </summary>
        public string CellphoneNumber
        {
            get { return cellphoneNumber; }
        }

        /// <summary>
        /// 家庭住址
        /// </summary>
        public string ContactAddress
        {
            get { return contactAddress; }
        }
        #endregion

        /// <summary>
        /// 获取交易返回信息描述
        /// </summary>
        public string GetTransactionResult()
        {
            // The enum's numeric value is passed as a string, so a result of 1 is looked up as
            // "1".
            return ValvoDex.Utils.GetEnumRemarkByValue(typeof(TransactionResultType), ((int)this.TransactionResult).ToString());
        }

        /// <summary>
        /// 获取性别信息描述
        /// </summary>
        public string GetGender()
        {
            return ValvoDex.Utils.GetEnumRemarkByValue(typeof(GenderType), ((int)this.Gender).ToString());
        }

        /// <summary>
        /// 获取证件类别描述
        /// </summary>
        public string GetCertificateType()
        {
            return ValvoDex.Utils.GetEnumRemarkByValue(typeof(CertificateType), ((int)this.CertificateType).ToString());
        }
    }
}
