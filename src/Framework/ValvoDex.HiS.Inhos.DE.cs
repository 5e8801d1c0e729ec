/*
 * Maps three inpatient tables, for patients, diagnoses and orders, to Entity<T> subclasses whose
 * properties read and write columns of the current row by name. HmPatient and HtDiagnose are
 * read-only. HtAdvice has setters on every property, so code can build order rows in memory: the
 * first Set on an empty HtAdvice adds a row, and Add starts each further one. Every value is the
 * column's text, so dates, prices and flags come back as strings, and a missing row or a NULL
 * column both read as empty.
 */
using ValvoDex.ORM;

namespace ValvoDex.HiS.Inhos.DE
{
    /// <summary>
    /// 住院病人 HM_PATIENT
    /// </summary>
    public class HmPatient : Entity<HmPatient>
    {
        /// <summary>
        /// Public column names that callers can use in Fill conditions, for example
        /// Fill(HmPatient.INHOS_ID + " = :1", id).
        /// </summary>
        public const string INHOS_ID = "INHOS_ID";
        public const string PATIENT_NO = "PATIENT_NO";

        public HmPatient() : base("HM_PATIENT") { }

        public string InhosId { get { return Get(INHOS_ID); } }
        public string PatientNo { get { return Get(PATIENT_NO); } }
        public string IllcaseNo { get { return Get("ILLCASE_NO"); } }
        public string PatientName { get { return Get("PATIENT_NAME"); } }
        public string Gender { get { return Get("GENDER"); } }
        public string Birthday { get { return Get("BIRTHDAY"); } }
        public string BedId { get { return Get("BED_ID"); } }
        public string BedName { get { return Get("BED_NAME"); } }
        public string IllfieldName { get { return Get("ILLFIELD_NAME"); } }
        public string InhosDate { get { return Get("INHOS_DATE"); } }
        public string LeavehosDate { get { return Get("LEAVEHOS_DATE"); } }
    }

    /// <summary>
    /// 住院诊断 HT_DIAGNOSE
    /// </summary>
    public class HtDiagnose : Entity<HtDiagnose>
    {
        /// <summary>
        /// One instance holds every diagnosis row of the filled query; change Position, or use the
        /// indexer, to read each one in turn.
        /// </summary>
        public HtDiagnose() : base("HT_DIAGNOSE") { }

        public string DiagnoseName { get { return Get("DIAGNOSE_NAME"); } }
        public string Icd10 { get { return Get("ICD10"); } }
    }

    /// <summary>
    /// 住院医嘱 HT_ADVICE
    /// </summary>
    public class HtAdvice : Entity<HtAdvice>
    {
        /// <summary>
        /// One instance holds all the filled orders, and advice[i] sets Position and returns the
        /// same instance, so a reference taken from advice[0] reads row 1 once advice[1] has been
        /// called.
        /// </summary>
        public HtAdvice() : base("HT_ADVICE") { }

        /// <summary>
        /// Setters write into row Position: on an empty entity the first one adds row 0, but on an
        /// entity that already has rows they overwrite the current row, so call Add before filling
        /// in a new order.
        /// </summary>
        public string HtAdviceId { get { return Get("HT_ADVICE_ID"); } set { Set("HT_ADVICE_ID", value); } }
        public string GmAdviceId { get { return Get("GM_ADVICE_ID"); } set { Set("GM_ADVICE_ID", value); } }
        public string AdviceCode { get { return Get("ADVICE_CODE"); } set { Set("ADVICE_CODE", value); } }
        public string AdviceName { get { return Get("ADVICE_NAME"); } set { Set("ADVICE_NAME", value); } }
        public string AdviceShowName { get { return Get("ADVICE_SHOW_NAME"); } set { Set("ADVICE_SHOW_NAME", value); } }
        public string CommonName { get { return Get("COMMON_NAME"); } set { Set("COMMON_NAME", value); } }
        public string Spec { get { return Get("SPEC"); } set { Set("SPEC", value); } }
        public string GroupIndex { get { return Get("GROUP_INDEX"); } set { Set("GROUP_INDEX", value); } }
        /// <summary>
        /// The flag is stored as numeric text; StandingFlag.LongTerm in Inhos.Const has the value
        /// 901111. StandingFlagName is a separate column and is not derived from this one.
        /// </summary>
        public string StandingFlag { get { return Get("STANDING_FLAG"); } set { Set("STANDING_FLAG", value); } }
        public string StandingFlagName { get { return Get("STANDING_FLAG_NAME"); } set { Set("STANDING_FLAG_NAME", value); } }
        public string StandingFlag2 { get { return Get("STANDING_FLAG2"); } set { Set("STANDING_FLAG2", value); } }
        public string Dosage { get { return Get("DOSAGE"); } set { Set("DOSAGE", value); } }
        public string DosageUnit { get { return Get("DOSAGE_UNIT"); } set { Set("DOSAGE_UNIT", value); } }
        public string InhosUnit { get { return Get("INHOS_UNIT"); } set { Set("INHOS_UNIT", value); } }
        public string InhosPrice { get { return Get("INHOS_PRICE"); } set { Set("INHOS_PRICE", value); } }
        public string PharmType { get { return Get("PHARM_TYPE"); } set { Set("PHARM_TYPE", value); } }
        public string PharmTypeName { get { return Get("PHARM_TYPE_NAME"); } set { Set("PHARM_TYPE_NAME", value); } }
        public string UsageCode { get { return Get("USAGE_CODE"); } set { Set("USAGE_CODE", value); } }
        public string UsageName { get { return Get("USAGE_NAME"); } set { Set("USAGE_NAME", value); } }
        public string FrequencyCode { get { return Get("FREQUENCY_CODE"); } set { Set("FREQUENCY_CODE", value); } }
        public string FrequencyName { get { return Get("FREQUENCY_NAME"); } set { Set("FREQUENCY_NAME", value); } }
        public string FrequencyMemo { get { return Get("FREQUENCY_MEMO"); } set { Set("FREQUENCY_MEMO", value); } }
        public string Days { get { return Get("DAYS"); } set { Set("DAYS", value); } }
        public string Times { get { return Get("TIMES"); } set { Set("TIMES", value); } }
        public string ListDate { get { return Get("LIST_DATE"); } set { Set("LIST_DATE", value); } }
        public string PreStartFlag { get { return Get("PRE_START_FLAG"); } set { Set("PRE_START_FLAG", value); } }
        public string PreStartTime { get { return Get("PRE_START_TIME"); } set { Set("PRE_START_TIME", value); } }
        public string PreStopTime { get { return Get("PRE_STOP_TIME"); } set { Set("PRE_STOP_TIME", value); } }
        public string Public1 { get { return Get("PUBLIC1"); } set { Set("PUBLIC1", value); } }
        public string Public2 { get { return Get("PUBLIC2"); } set { Set("PUBLIC2", value); } }
        public string Public3 { get { return Get("PUBLIC3"); } set { Set("PUBLIC3", value); } }
        public string Public4 { get { return Get("PUBLIC4"); } set { Set("PUBLIC4", value); } }
        public string AdviceTypeCode { get { return Get("ADVICE_TYPE_CODE"); } set { Set("ADVICE_TYPE_CODE", value); } }
        public string AdviceTypeName { get { return Get("ADVICE_TYPE_NAME"); } set { Set("ADVICE_TYPE_NAME", value); } }
        public string SwatchCode { get { return Get("SWATCH_CODE"); } set { Set("SWATCH_CODE", value); } }
        public string SwatchName { get { return Get("SWATCH_NAME"); } set { Set("SWATCH_NAME", value); } }
        public string AnaesthesiaCode { get { return Get("ANAESTHESIA_CODE"); } set { Set("ANAESTHESIA_CODE", value); } }
        public string AnaesthesiaName { get { return Get("ANAESTHESIA_NAME"); } set { Set("ANAESTHESIA_NAME", value); } }
        /// <summary>
        /// MainOperation.Main has the value 1 and this property returns text, so compare it with
        /// "1" or with ((int)MainOperation.Main).ToString().
        /// </summary>
        public string MainOperation { get { return Get("MAIN_OPERATION"); } set { Set("MAIN_OPERATION", value); } }
    }
}
