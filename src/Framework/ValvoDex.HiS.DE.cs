/*
 * Wraps the user table and five dictionary tables: each of the six classes passes its table name
 * to Entity<T> and maps properties to columns of the current row through Get and Set. Only GmUser
 * has setters; the other classes are read-only views. Get returns an empty string both when there
 * is no current row and when a column is NULL, so callers cannot tell the two apart.
 */
using ValvoDex.ORM;

namespace ValvoDex.HiS.DE
{
    /// <summary>
    /// 用户 GM_USER
    /// </summary>
    public class GmUser : Entity<GmUser>
    {
        /// <summary>
        /// The first setter used on an empty GmUser adds a row, and the later setters fill that
        /// same row.
        /// </summary>
        public GmUser() : base("GM_USER") { }

        public string UserCode { get { return Get("USER_CODE"); } set { Set("USER_CODE", value); } }
        public string UserName { get { return Get("USER_NAME"); } set { Set("USER_NAME", value); } }
        public string JobTitleCode { get { return Get("JOB_TITLE_CODE"); } set { Set("JOB_TITLE_CODE", value); } }
        public string JobTitleName { get { return Get("JOB_TITLE_NAME"); } set { Set("JOB_TITLE_NAME", value); } }
        public string DeptId { get { return Get("DEPT_ID"); } set { Set("DEPT_ID", value); } }
        public string DeptName { get { return Get("DEPT_NAME"); } set { Set("DEPT_NAME", value); } }
    }

    /// <summary>
    /// 诊断字典 GM_DIAGNOSE
    /// </summary>
    public class GmDiagnose : Entity<GmDiagnose>
    {
        /// <summary>
        /// One instance can hold many dictionary rows after Fill; move the current row with the
        /// indexer to read each one.
        /// </summary>
        public GmDiagnose() : base("GM_DIAGNOSE") { }

        public string Icd10 { get { return Get("ICD10"); } }
        public string DiagnoseName { get { return Get("DIAGNOSE_NAME"); } }
    }

    /// <summary>
    /// 医嘱项目字典 GM_ADVICE
    /// </summary>
    public class GmAdvice : Entity<GmAdvice>
    {
        public GmAdvice() : base("GM_ADVICE") { }

        public string AdviceTypeCode { get { return Get("ADVICE_TYPE_CODE"); } }
        public string AdviceTypeName { get { return Get("ADVICE_TYPE_NAME"); } }
        public string SwatchCode { get { return Get("SWATCH_CODE"); } }
        public string SwatchName { get { return Get("SWATCH_NAME"); } }
    }

    /// <summary>
    /// 药品字典 GM_PHARM
    /// </summary>
    public class GmPharm : Entity<GmPharm>
    {
        /// <summary>
        /// Only ADVICE_TYPE_CODE has a property here; Fill selects every column, so the others can
        /// still be read through EntitySet.
        /// </summary>
        public GmPharm() : base("GM_PHARM") { }

        public string AdviceTypeCode { get { return Get("ADVICE_TYPE_CODE"); } }
    }

    /// <summary>
    /// 草药字典 GM_HERBAL
    /// </summary>
    public class GmHerbal : Entity<GmHerbal>
    {
        /// <summary>
        /// As with GmPharm, the remaining columns are reachable only through EntitySet.
        /// </summary>
        public GmHerbal() : base("GM_HERBAL") { }

        public string AdviceTypeCode { get { return Get("ADVICE_TYPE_CODE"); } }
    }

    /// <summary>
    /// 频次字典 GM_FREQUENCY
    /// </summary>
    public class GmFrequency : Entity<GmFrequency>
    {
        public GmFrequency() : base("GM_FREQUENCY") { }

        public string FrequencyName { get { return Get("FREQUENCY_NAME"); } }
        /// <summary>
        /// Days and Times come back as the column's text, so callers must parse them, and an empty
        /// string means no row or NULL.
        /// </summary>
        public string Days { get { return Get("DAYS"); } }
        public string Times { get { return Get("TIMES"); } }
        public string Memo { get { return Get("MEMO"); } }
    }
}
