/*
 * Names two analysis modes with fixed values, zero and one.
 */
namespace ValvoDex.HiS.Extend.DtMedicalRiskAnalysis {
    #region DT_医保风控分析
    public enum AnalysisType {
        OnlyShowMessage = 0,
        OnlySaveData = 1
    } 
    #endregion
}
