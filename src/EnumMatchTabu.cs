namespace ValvoDex.HiS.Extend
{
    /// <summary>
    /// tabu提示过程中,每个函数所对应的类型
    /// </summary>
    public enum TabuFunctionType : int
    {
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 的第二步-载入HIS或指定的处方数据
        /// </summary>
        Start = 0x0000,
        /// <summary>
        /// 用于SaveXMLConfig 的第二步-组装信息
        /// </summary>
        UserOnline = 0x0300,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 的第六步-显示提示信息
        /// </summary>
        Closing = 0x0001,
        /// <summary>
        /// 用于DiagnosePatient
        /// </summary>
        DiagnosePatient = 0x1324,
        /// <summary>
        /// 用于StartNewMedicinePrescription 函数类型
        /// </summary>
        StartNewRecipe = 0x0003,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 且不保存
        /// </summary>
        AnalyzeRecipeWithoutSave = 0x0004,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 且保存
        /// </summary>
        AnalyzeRecipeWithSave = 0x000D,
        /// <summary>
        /// 用于SaveXMLConfig 的第三步-导出XML文件
        /// </summary>
        SaveXML = 0x100D,
        /// <summary>
        /// 用于ExplainMedicineKeyPoint
        /// </summary>
        ShowMedicineKeyPointHint = 0x000C,
    }

    /// <summary>
    /// tabu提示过程中,每个函数所对应的类型
    /// </summary>
    public enum InhosTabuFunctionType : int
    {
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 的第二步-载入HIS或指定的处方数据
        /// </summary>
        Start = 0x0000,
        /// <summary>
        /// 用于SaveXMLConfig 的第二步-组装信息
        /// </summary>
        UserOnline = 0x0300,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 的第六步-显示提示信息
        /// </summary>
        Closing = 0x0001,
        /// <summary>
        /// 用于StartNewMedicinePrescription 函数类型
        /// </summary>
        StartNew = 0x0003,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 且不保存
        /// </summary>
        AnalyzeWithoutSave = 0x7004,
        /// <summary>
        /// 用于AnalyzeMedicinePrescription 且保存
        /// </summary>
        AnalyzeWithSave = 0x700D,
        /// <summary>
        /// 用于SaveXMLConfig 的第三步-导出XML文件
        /// </summary>
        SaveXML = 0x100D,
        /// <summary>
        /// 用于显示处方重点注意提示
        /// </summary>
        ShowKeyPointHint = 0x000C,
        /// <summary>
        /// 用于重新显示处方重点注意提示
        /// </summary>
        ReShowKeyPointHint = 0x100C,
    }

    /// <summary>
    /// 一张处方的分析结果
    /// </summary>
    public enum RecipeAnalyzeResult : int
    {
        /// <summary>
        /// 正常
        /// </summary>
        NoProblem = 0,
        /// <summary>
        /// 一般问题
        /// </summary>
        CommonProblem = 1,
        /// <summary>
        /// 严重问题
        /// </summary>
        SeriousProblem = 2
    }

    /// <summary>
    /// 一张医嘱单的分析结果
    /// </summary>
    public enum AdviceAnalyzeResult : int
    {
        /// <summary>
        /// 正常
        /// </summary>
        NoProblem = 0,
        /// <summary>
        /// 一般问题
        /// </summary>
        CommonProblem = 1,
        /// <summary>
        /// 严重问题
        /// </summary>
        SeriousProblem = 2
    }

    /// <summary>
    /// 在初始化Tabu用于表示传入的DataTable的描述
    /// </summary>
    public enum RecipeType : int
    {
        /// <summary>
        /// 门诊处方
        /// </summary>
        OutPatient = 0x0000,
        /// <summary>
        /// 住院处方
        /// </summary>
        InHospital = 0x0001,
    }

}
