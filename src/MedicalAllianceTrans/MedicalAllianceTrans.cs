/*
 * Enumerations of coded values for medical alliance transactions, each member carrying an
 * EnumRemark attribute with a Chinese label or a code string; numeric values and remarks vary
 * independently.
 */
namespace ValvoDex.HiS.Extend.MedicalAllianceTrans {
    #region 对象类型代码
    /// <summary>
    /// 对象类型
    /// </summary>
    public enum CategoryType {
        [ValvoDex.ORM.EnumRemark("本市干保")]
        LocalCadresHealthCare,
        [ValvoDex.ORM.EnumRemark("本市各类参保人员")]
        LocalAllKindsOfInsured,
        [ValvoDex.ORM.EnumRemark("本市自费")]
        LocalAtOnesOwnExpenses,
        [ValvoDex.ORM.EnumRemark("外地自费")]
        NonLocalAtOnesOwnExpenses,
        [ValvoDex.ORM.EnumRemark("境外自费")]
        AboardAtOnesOwnExpenses,
        [ValvoDex.ORM.EnumRemark("部队就医")]
        TroopsHospitalization,
        [ValvoDex.ORM.EnumRemark("农保")]
        FarmersInsurance,
        [ValvoDex.ORM.EnumRemark("儿保")]
        ChildrenInsurance,
        /// <summary>
        /// The members above take implicit values 0 through 7, so Others jumps to 9 and 8 is
        /// unused.
        /// </summary>
        [ValvoDex.ORM.EnumRemark("其它")]
        Others = 9,
    } 
    #endregion

    #region 补卡失败原因类型代码
    /// <summary>
    /// 补卡失败原因类型
    /// </summary>
    public enum CauseForFailureType {
        /// <summary>
        /// ReissueSuccess is implicitly 0, so an unset value of this type reads as success.
        /// </summary>
        [ValvoDex.ORM.EnumRemark("补卡成功")]
        ReissueSuccess,
        [ValvoDex.ORM.EnumRemark("原卡未存在于中心")]
        OldCardIsInCenter,
        [ValvoDex.ORM.EnumRemark("新卡已存在于中心")]
        NewCardAlreadyExistInCenter
    } 
    #endregion
    #region 证件类型代码
    /// <summary>
    /// 证件类型
    /// </summary>
    public enum CertificateType {

        /// <summary>
        /// Members count on from IDCard = 1 (ForcesIDCard = 2 up to MTPS = 8), so no member is 0;
        /// most share the remark 910029, which therefore does not identify a single member.
        /// </summary>
        [ValvoDex.ORM.EnumRemark("910020")]
        IDCard = 1,
        [ValvoDex.ORM.EnumRemark("910029")]
        ForcesIDCard,
        [ValvoDex.ORM.EnumRemark("910021")]
        Passport,
        [ValvoDex.ORM.EnumRemark("910029")]
        StudentIDCard,
        [ValvoDex.ORM.EnumRemark("910029")]
        HomeReturnPermit,
        [ValvoDex.ORM.EnumRemark("910029")]
        DrivingLicense,
        [ValvoDex.ORM.EnumRemark("910029")]
        MTPS,
        [ValvoDex.ORM.EnumRemark("910029")]
        Others = 9
    } 
    #endregion
    #region 性别类型代码
    /// <summary>
    /// 性别类型
    /// </summary>
    public enum GenderType {

        [ValvoDex.ORM.EnumRemark("其他")]
        Unidentified = 0,
        [ValvoDex.ORM.EnumRemark("男")]
        Male = 1,
        [ValvoDex.ORM.EnumRemark("女")]
        Female = 2,
        /// <summary>
        /// FemaleToMale and MaleToFemale reuse the remarks of Male and Female, and Unidentified and
        /// Unspecified share one remark, so a remark maps back to more than one value.
        /// </summary>
        [ValvoDex.ORM.EnumRemark("男")]
        FemaleToMale = 5,
        [ValvoDex.ORM.EnumRemark("女")]
        MaleToFemale = 6,
        [ValvoDex.ORM.EnumRemark("其他")]
        Unspecified = 9
    } 
    #endregion

    #region 医保地区类型代码
    /// <summary>
    /// 医保地区类型
    /// </summary>
    public enum HealthCareRegionType {
        /// <summary>
        /// Implicit values: HongKongMacaoTaiwan 0, Others 1, Local 2.
        /// </summary>
        [ValvoDex.ORM.EnumRemark("港澳台")]
        HongKongMacaoTaiwan,
        [ValvoDex.ORM.EnumRemark("其它")]
        Others,
        [ValvoDex.ORM.EnumRemark("本市")]
        Local
    }
    #endregion

    #region 医保中心返回值
    public enum TransactionResultType {
        [ValvoDex.ORM.EnumRemark("成功")]
        Success = 0,
        [ValvoDex.ORM.EnumRemark("失败")]
        Failure = 1
    } 
    #endregion
}
