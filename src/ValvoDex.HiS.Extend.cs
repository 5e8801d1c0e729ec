/*
 * Connects outpatient prescriptions to a drug-incompatibility checker reached through the native
 * dtywzxUI entry point and the local Windows service CaeMain. Static calls (Start, UserOnline,
 * Reset, Close, ShowMedicineKeyPointHint) and instance calls (BeginDiagnose and the two analyze
 * methods) all pass through UseService first. UseService skips the native call when parameter
 * 900017 turns the feature off or when the service is missing or not running. An instance holds
 * the department, doctor, patient, recipe rows, optional advice-fee rows and diagnosis rows, which
 * the analyze methods render as an XML document sent with a TabuFunctionType code.
 * MatchTabuDepartment and MatchTabuPatientInhos are small read-only holders.
 */
using System;
using System.Data;
using ValvoDex;
namespace ValvoDex.HiS.Extend
{
    /// <summary>
    /// 药物配伍禁忌服务调用类
    /// </summary>
    public class MatchTabu : IDisposable
    {
        /// <summary>
        /// Name that IsServiceExisted and IsServiceStarted look up on the local machine.
        /// </summary>
        private static readonly string DaTongServiceName = "CaeMain";
        /// <summary>
        /// Set once by the static constructor; when true every guarded call returns without
        /// touching the native library.
        /// </summary>
        private static bool _isShield = false; // 是否屏蔽配伍禁忌功能

        /// <summary>
        /// Passed as the second argument of every native call in this class.
        /// </summary>
        public static readonly int SecondConstParameter = 0;

        /// <summary>
        /// The single native entry point: the first argument selects the operation, and the string
        /// carries an XML fragment, a user code or an empty string depending on it. Only the
        /// analyze methods read its return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("dtywzxUI.dll", EntryPoint = "dtywzxUI")]
        public static extern int DaTongMedicineTabuMatch(int functionCode, int parameter, string xmlRecipeString);

        static MatchTabu()
        {
            GmParams gmParams = new GmParams();
            // Parameter 900017 enables the feature, so the shield flag is its negation. bool.Parse
            // accepts only "True" or "False" (any case); any other value throws, and the type then
            // fails with TypeInitializationException on first use.
            _isShield = !bool.Parse(gmParams[900017].Value);
        }

        public MatchTabu(string deptId, string deptName, string doctorId, string doctorName, DataTable dtPatient)
        {
            // Builds only department, doctor and patient, leaving recipe, fee table and diagnoses
            // null; that is enough for BeginDiagnose, which reads only the patient.
            _department = new MatchTabuDepartment(deptId, deptName);
            _doctor = new MatchTabuDoctor(doctorId, doctorName);
            _patient = new MatchTabuPatient(dtPatient);
        }

        /// <summary>
        /// This overload has no fee table, so GetXmlFormatRecipe2 writes 901004 and 901005 advices
        /// with no medicine node inside them.
        /// </summary>
        public MatchTabu(string deptId, string deptName, string doctorId, string doctorName, DataTable dtPatient, DataTable dtRecipe, DataRow[] dts)
        {
            _department = new MatchTabuDepartment(deptId, deptName);
            _doctor = new MatchTabuDoctor(doctorId, doctorName);
            _patient = new MatchTabuPatient(dtPatient);
            // The recipe type is fixed to OutPatient here and in the next overload, matching the
            // XML's hard-coded 'mz' prescriptions and empty inpatient fields.
            _recipe = new MatchTabuRecipe(dtRecipe, RecipeType.OutPatient);
            _diagnose = dts;
        }

        public MatchTabu(string deptId, string deptName, string doctorId, string doctorName, DataTable dtPatient, DataTable dtRecipe, DataTable dtAdviceFee, DataRow[] dts)
        {
            _department = new MatchTabuDepartment(deptId, deptName);
            _doctor = new MatchTabuDoctor(doctorId, doctorName);
            _patient = new MatchTabuPatient(dtPatient);
            _recipe = new MatchTabuRecipe(dtRecipe, RecipeType.OutPatient);
            // With the fee table, GetXmlFormatRecipe2 expands 901004 and 901005 advices into one
            // medicine node for each matching fee row.
            _dtAdviceFee = dtAdviceFee;
            _diagnose = dts;
        }


        /// <summary>
        /// Marked obsolete with the error flag, so code that calls this overload does not build; it
        /// is the only overload that lets the caller choose the RecipeType and that starts with an
        /// empty diagnosis array.
        /// </summary>
        [Obsolete("", true)]
        public MatchTabu(string deptId, string deptName, string doctorId, string doctorName, DataTable dtPatient, DataTable dtRecipe, RecipeType rt)
        {
            _department = new MatchTabuDepartment(deptId, deptName);
            _doctor = new MatchTabuDoctor(doctorId, doctorName);
            _patient = new MatchTabuPatient(dtPatient);
            _recipe = new MatchTabuRecipe(dtRecipe, rt);
            _diagnose = new DataRow[0];
        }

        /// <summary>
        /// Diagnosis rows, read through the ICD10 and GM_DIAGNOSE_NAME columns when the XML is
        /// built.
        /// </summary>
        private DataRow[] _diagnose;
        /// <summary>
        /// Optional advice-fee rows, filtered by CT_ADVICE_ID; when null, the expanded advice types
        /// get no medicine nodes.
        /// </summary>
        private DataTable _dtAdviceFee;

        private MatchTabuDepartment _department;
        public MatchTabuDepartment Department
        {
            get { return _department; }
        }

        private MatchTabuDoctor _doctor;
        public MatchTabuDoctor Doctor
        {
            get { return _doctor; }
        }

        private MatchTabuPatient _patient;
        public MatchTabuPatient Patient
        {
            get { return _patient; }
        }

        private MatchTabuRecipe _recipe;
        public MatchTabuRecipe Recipe
        {
            get { return _recipe; }
        }

        /// <summary>
        /// 配伍禁忌服务是否可用
        /// </summary>
        public static bool CanUse()
        {
            // The existence check runs first and short-circuits, so the status of a service that
            // is not installed is never read; ServiceController.Status throws
            // InvalidOperationException for a missing service.
            return IsServiceExisted() && IsServiceStarted();
        }

        /// <summary>
        /// 启动配伍禁忌服务
        /// </summary>
        public static void Start()
        {
            // Every public entry repeats this guard, so while shielded or while the service is
            // down these calls quietly do nothing.
            if (!UseService())
                return;

            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.Start), SecondConstParameter, string.Empty);
        }

        public static void UserOnline(string userCode)
        {
            if (!UseService())
                return;

            // The user code is passed raw as the string argument, not wrapped in XML.
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.UserOnline), SecondConstParameter, userCode);
        }

        /// <summary>
        /// 关闭配伍禁忌服务
        /// </summary>
        public static void Close()
        {
            if (!UseService())
                return;

            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.Closing), SecondConstParameter, string.Empty);
        }

        /// <summary>
        /// 登陆病人信息
        /// </summary>
        public void BeginDiagnose()
        {
            if (!UseService())
                return;

            // Sends the patient fragment from GetXmlFormatPatient; the return value is ignored.
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.DiagnosePatient), SecondConstParameter, GetXmlFormatPatient(_patient));
        }

        /// <summary>
        /// 重开始处方
        /// </summary>
        public static void Reset()
        {
            if (!UseService())
                return;

            // Sends an empty string; only the function code matters for this call.
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.StartNewRecipe), SecondConstParameter, string.Empty);
        }

        /// <summary>
        /// 检查药品配伍禁忌，不保存当前分析结果
        /// </summary>
        /// <returns>分析返回状态值</returns>
        public RecipeAnalyzeResult AnalyzeRecipeWithoutSave()
        {
            // When the check is off or unavailable the result is NoProblem, so a caller cannot
            // tell a skipped check from a clean one.
            if (!UseService())
                return RecipeAnalyzeResult.NoProblem;

            // The XML is rebuilt from the current recipe rows on each call, so edits made since
            // the last analysis are included.
            string xml = GetXmlFormatRecipe2(Doctor, Department, Patient, Recipe, _dtAdviceFee, _diagnose);
            int result = DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.AnalyzeRecipeWithoutSave), SecondConstParameter, xml);
            // Zero maps to NoProblem explicitly; any other value is cast straight to the enum,
            // including values the enum does not define.
            if (result == 0)
            {
                return RecipeAnalyzeResult.NoProblem;
            }
            return (RecipeAnalyzeResult)result;
        }

        /// <summary>
        /// 检查药品配伍禁忌，保存当前分析结果
        /// </summary>
        /// <returns>分析返回状态值</returns>
        public RecipeAnalyzeResult AnalyzeRecipeWithSave()
        {
            if (!UseService())
                return RecipeAnalyzeResult.NoProblem;

            string xml = GetXmlFormatRecipe2(Doctor, Department, Patient, Recipe, _dtAdviceFee, _diagnose);
            // Two native calls share the same XML: the analysis first, then SaveXML. Only the
            // first call's return value decides the result.
            int result = DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.AnalyzeRecipeWithSave), SecondConstParameter, xml);
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.SaveXML), SecondConstParameter, xml); // 保存处方
            if (result == 0)
            {
                return RecipeAnalyzeResult.NoProblem;
            }
            return (RecipeAnalyzeResult)result;
        }

        /// <summary>
        /// Static, so a hint can be shown without building a MatchTabu instance; pharmId is
        /// inserted unescaped.
        /// </summary>
        public static void ShowMedicineKeyPointHint(string pharmId, string pharmName)
        {
            if (!UseService())
                return;

            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.ShowMedicineKeyPointHint), SecondConstParameter,
                GetXmlFormatMedHint(pharmId, pharmName));
        }

        /// <summary>
        /// 配伍禁忌服务是否已启动
        /// </summary>
        private static bool IsServiceStarted()
        {
            // The controller is disposed by the using block. Running and StartPending both count
            // as started, so a service that is still coming up is treated as usable.
            using (System.ServiceProcess.ServiceController sc =
                new System.ServiceProcess.ServiceController(DaTongServiceName, Environment.MachineName))
            {
                return sc.Status == System.ServiceProcess.ServiceControllerStatus.Running ||
                       sc.Status == System.ServiceProcess.ServiceControllerStatus.StartPending;
            }
        }

        /// <summary>
        /// 配伍禁忌服务是否存在
        /// </summary>
        private static bool IsServiceExisted()
        {
            // Enumerates every service on each call, and the name match is exact and
            // case-sensitive.
            System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices(Environment.MachineName);
            foreach (System.ServiceProcess.ServiceController service in services)
            {
                if (service.ServiceName == DaTongServiceName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 是否使用配伍禁忌服务
        /// </summary>
        private static bool UseService()
        {
            // The cheap flag is tested first, so a shielded install never queries the service
            // manager.
            return !_isShield && CanUse();
        }

        #region private functions

        /// <summary>
        /// 病人信息的XML格式化字符串
        /// </summary>
        private static string GetXmlFormatPatient(MatchTabuPatient patient)
        {
            // A bare XML fragment with no root element.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Only the name is escaped; the card type and number are inserted as they are.
            sb.AppendFormat("<patient_name>{0}</patient_name>", System.Security.SecurityElement.Escape(patient.Name));
            sb.AppendFormat("<patient_klx>{0}</patient_klx>", patient.PatientCardType);
            sb.AppendFormat("<patient_kh>{0}</patient_kh>", patient.Number);
            return sb.ToString();
        }

        /// <summary>
        /// 药品提示的XML格式化字符串
        /// </summary>
        private static string GetXmlFormatMedHint(string pharmId, string pharmName)
        {
            // Also a fragment with no root element, and the leading spaces stay in the string.
            // Only the drug name is escaped.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("    <license_number>{0}</license_number>", pharmId);
            sb.AppendFormat("    <general_name>{0}</general_name>", System.Security.SecurityElement.Escape(pharmName));
            return sb.ToString();
        }

        /// <summary>
        /// 门急诊处方的XML格式化字符串 v1.0
        /// </summary>
        private static string GetXmlFormatRecipe(MatchTabuDoctor doctor, MatchTabuDepartment department, MatchTabuPatient patient, MatchTabuRecipe recipe, DataRow[] diagnose)
        {
            // Builds the same document as GetXmlFormatRecipe2, except that 901004 and 901005 rows
            // become a single medicine node built from the row's own PharmId and PharmName instead
            // of being expanded from fee rows.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(3000);

            sb.AppendFormat("<safe>\r\n");
            // The date attribute is the local time at the moment the XML is built.
            sb.AppendFormat("    <doctor_information job_number='{0}' date='{1}'/>\r\n", doctor.DoctorCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("    <doctor_name>{0}</doctor_name>\r\n", System.Security.SecurityElement.Escape(doctor.DoctorName));
            sb.AppendFormat("    <doctor_type></doctor_type>\r\n"); // 医生类型，预留字段
            sb.AppendFormat("    <department_code>{0}</department_code>\r\n", department.DeptId);
            sb.AppendFormat("    <department_name>{0}</department_name>\r\n", department.DeptName);
            sb.AppendFormat("    <case_id>{0}</case_id>\r\n", patient.Number);
            sb.AppendFormat("    <inhos_code></inhos_code>\r\n"); // 住院号（门诊处方节点为空值）
            sb.AppendFormat("    <bed_no></bed_no>\r\n"); // 床位号（门诊处方节点为空值）
            // DateTime.Parse uses the current culture; a null birthday throws
            // ArgumentNullException and an unparsable one throws FormatException, and either ends
            // the whole build.
            sb.AppendFormat("    <patient_information weight='' height='' birth='{0}'>\r\n", DateTime.Parse(patient.Birthday).ToString("yyyy-MM-dd"));
            sb.AppendFormat("        <patient_name>{0}</patient_name>\r\n", System.Security.SecurityElement.Escape(patient.Name));
            sb.AppendFormat("        <patient_sex>{0}</patient_sex>\r\n", patient.Gender);
            sb.AppendFormat("        <physiological_statms></physiological_statms>\r\n"); // 生理状态，预留字段
            sb.AppendFormat("        <boacterioscopy_effect></boacterioscopy_effect>\r\n"); // 细菌镜检效果，预留字段
            sb.AppendFormat("        <bloodpressure></bloodpressure>\r\n"); // 血压，预留字段
            sb.AppendFormat("        <liver_clean></liver_clean>\r\n"); // 肝清能力，预留字段
            sb.AppendFormat("        <allergic_history>\r\n"); // 病人过敏史节点，预留字段
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("        </allergic_history>\r\n");
            sb.AppendFormat("        <diagnoses>\r\n"); // 诊断节点
            // Each diagnosis is sent as its ICD10 code, or as its name when the code is empty;
            // both pass through Escape.
            for (int i = 0; i < diagnose.Length; ++i)
            {
                sb.AppendFormat("            <diagnose>{0}</diagnose>\r\n", System.Security.SecurityElement.Escape(string.IsNullOrEmpty(diagnose[i]["ICD10"].ToString()) ? diagnose[i]["GM_DIAGNOSE_NAME"].ToString() : diagnose[i]["ICD10"].ToString()));
            }
            // Pads up to three diagnose elements, and the next three lines then add three more in
            // every case. E.g. one diagnosis gives 1 + 2 + 3 = 6 elements; four give 4 + 0 + 3 =
            // 7, because the loop bound is negative.
            for (int i = 0; i < 3 - diagnose.Length; ++i)
            {
                sb.AppendFormat("            <diagnose></diagnose>\r\n"); // 空诊断
            }
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("        </diagnoses>\r\n");
            sb.AppendFormat("    </patient_information>\r\n");
            sb.AppendFormat("    <prescriptions>\r\n");
            // 添加处方信息（暂只处理一张处方）
            for (int i = 0; i < recipe.RowCount; ++i)
            {
                // Rows in the Deleted state are skipped so that removed lines are not analysed.
                if (recipe.GetState(i) == DataRowState.Deleted)
                    continue;

                // Each remaining row becomes its own prescription element, and all of them carry
                // id '1'.
                sb.AppendFormat("        <prescription id='1' type='mz' current='1'>\r\n");
                // The type attribute follows the advice code: 901004 gives jy, 901005 gives jc and
                // anything else gives yp.
                if (recipe[i].AdviceTypeCode == "901004")
                {
                    sb.AppendFormat("            <medicine suspension='false' judge='true' type='jy'>\r\n");
                }
                else if (recipe[i].AdviceTypeCode == "901005")
                {
                    sb.AppendFormat("            <medicine suspension='false' judge='true' type='jc'>\r\n");
                }
                else
                {
                    sb.AppendFormat("            <medicine suspension='false' judge='true' type='yp'>\r\n");
                }
                // The group number is written only when it converts to a positive integer: "0"
                // gives an empty element and "2" gives 2. A non-numeric value makes
                // Convert.ToInt32 throw.
                sb.AppendFormat("                <group_number>{0}</group_number>\r\n", Convert.ToInt32(recipe[i].GroupIndex) > 0 ? recipe[i].GroupIndex : string.Empty);
                sb.AppendFormat("                <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].CommonName));
                sb.AppendFormat("                <license_number>{0}</license_number>\r\n", recipe[i].PharmId);
                sb.AppendFormat("                <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].PharmName));
                sb.AppendFormat("                <single_dose coef='1'>{0}</single_dose>\r\n", recipe[i].Dosage);
                sb.AppendFormat("                <times>{0}</times>\r\n", recipe[i].FrequencyId);
                sb.AppendFormat("                <days>{0}</days>\r\n", recipe[i].ExeDays);
                sb.AppendFormat("                <unit>{0}</unit>\r\n", recipe[i].DosageUnit);
                sb.AppendFormat("                <administer_drugs>{0}</administer_drugs>\r\n", recipe[i].UsageId);
                sb.AppendFormat("            </medicine>\r\n");
                sb.AppendFormat("        </prescription>\r\n");
            }
            sb.AppendFormat("    </prescriptions>\r\n");
            sb.AppendFormat("</safe>\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// 门急诊处方的XML格式化字符串 v2.0
        /// </summary>
        private static string GetXmlFormatRecipe2(MatchTabuDoctor doctor, MatchTabuDepartment department, MatchTabuPatient patient, MatchTabuRecipe recipe, DataTable dtAdviceFee, DataRow[] diagnose)
        {
            // Builds the document sent by both analyze methods. It holds the doctor, department
            // and case number, empty inpatient fields, a patient block with reserved empty fields
            // and three empty allergy cases, then the diagnoses and the prescriptions.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(3000);

            sb.AppendFormat("<safe>\r\n");
            sb.AppendFormat("    <doctor_information job_number='{0}' date='{1}'/>\r\n", doctor.DoctorCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("    <doctor_name>{0}</doctor_name>\r\n", System.Security.SecurityElement.Escape(doctor.DoctorName));
            sb.AppendFormat("    <doctor_type></doctor_type>\r\n"); // 医生类型，预留字段
            sb.AppendFormat("    <department_code>{0}</department_code>\r\n", department.DeptId);
            sb.AppendFormat("    <department_name>{0}</department_name>\r\n", department.DeptName);
            sb.AppendFormat("    <case_id>{0}</case_id>\r\n", patient.Number);
            sb.AppendFormat("    <inhos_code></inhos_code>\r\n"); // 住院号（门诊处方节点为空值）
            sb.AppendFormat("    <bed_no></bed_no>\r\n"); // 床位号（门诊处方节点为空值）
            // The same parse rules apply as in the v1 builder: a null or unparsable birthday
            // throws and no XML is produced.
            sb.AppendFormat("    <patient_information weight='' height='' birth='{0}'>\r\n", DateTime.Parse(patient.Birthday).ToString("yyyy-MM-dd"));
            sb.AppendFormat("        <patient_name>{0}</patient_name>\r\n", System.Security.SecurityElement.Escape(patient.Name));
            sb.AppendFormat("        <patient_sex>{0}</patient_sex>\r\n", patient.Gender);
            sb.AppendFormat("        <physiological_statms></physiological_statms>\r\n"); // 生理状态，预留字段
            sb.AppendFormat("        <boacterioscopy_effect></boacterioscopy_effect>\r\n"); // 细菌镜检效果，预留字段
            sb.AppendFormat("        <bloodpressure></bloodpressure>\r\n"); // 血压，预留字段
            sb.AppendFormat("        <liver_clean></liver_clean>\r\n"); // 肝清能力，预留字段
            sb.AppendFormat("        <allergic_history>\r\n"); // 病人过敏史节点，预留字段
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("            <case>\r\n");
            sb.AppendFormat("                <case_code></case_code>\r\n");
            sb.AppendFormat("                <case_name></case_name>\r\n");
            sb.AppendFormat("            </case>\r\n");
            sb.AppendFormat("        </allergic_history>\r\n");
            sb.AppendFormat("        <diagnoses>\r\n"); // 诊断节点
            for (int i = 0; i < diagnose.Length; ++i)
            {
                sb.AppendFormat("            <diagnose>{0}</diagnose>\r\n", System.Security.SecurityElement.Escape(string.IsNullOrEmpty(diagnose[i]["ICD10"].ToString()) ? diagnose[i]["GM_DIAGNOSE_NAME"].ToString() : diagnose[i]["ICD10"].ToString()));
            }
            // E.g. two diagnoses give 2 + 1 padding + 3 fixed = 6 diagnose elements.
            for (int i = 0; i < 3 - diagnose.Length; ++i)
            {
                sb.AppendFormat("            <diagnose></diagnose>\r\n"); // 空诊断
            }
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("            <diagnose></diagnose>\r\n");
            sb.AppendFormat("        </diagnoses>\r\n");
            sb.AppendFormat("    </patient_information>\r\n");
            sb.AppendFormat("    <prescriptions>\r\n");
            // 添加处方信息（暂只处理一张处方）
            for (int i = 0; i < recipe.RowCount; ++i)
            {
                // Deleted rows are skipped before their fields are read.
                if (recipe.GetState(i) == DataRowState.Deleted)
                    continue;

                sb.AppendFormat("        <prescription id='1' type='mz' current='1'>\r\n");
                // A 901004 advice is expanded from the fee table. Fee rows whose CT_ADVICE_ID
                // equals this row's CtAdviceID, or whose CT_ADVICE_ID is null when that id is
                // empty, each become a medicine node typed jy. A null table or no matches adds no
                // medicine node.
                if (recipe[i].AdviceTypeCode == "901004")
                {
                    // 查询草药配方中的项目
                    DataRow[] drs = dtAdviceFee == null ? new DataRow[0] : !string.IsNullOrEmpty(recipe[i].CtAdviceID)
                        ? dtAdviceFee.Select("CT_ADVICE_ID = " + recipe[i].CtAdviceID)
                        : dtAdviceFee.Select("CT_ADVICE_ID is null");

                    foreach (var dr in drs)
                    {
                        sb.AppendFormat("            <medicine suspension='false' judge='true' type='jy'>\r\n");
                        // Uses the same positive-integer rule for the group number as the other
                        // branches.
                        sb.AppendFormat("                <group_number>{0}</group_number>\r\n",
                            Convert.ToInt32(recipe[i].GroupIndex) > 0
                                ? recipe[i].GroupIndex
                                : string.Empty);
                        sb.AppendFormat("                <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].CommonName));
                        // Code and name come from the fee row, while dose, frequency, days, unit
                        // and usage are copied from the parent advice row into every item.
                        sb.AppendFormat("                <license_number>{0}</license_number>\r\n", dr["ITEM_CODE"].ToString());
                        sb.AppendFormat("                <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(dr["ITEM_NAME"].ToString()));
                        sb.AppendFormat("                <single_dose coef='1'>{0}</single_dose>\r\n", recipe[i].Dosage);
                        sb.AppendFormat("                <times>{0}</times>\r\n", recipe[i].FrequencyId);
                        sb.AppendFormat("                <days>{0}</days>\r\n", recipe[i].ExeDays);
                        sb.AppendFormat("                <unit>{0}</unit>\r\n", recipe[i].DosageUnit);
                        sb.AppendFormat("                <administer_drugs>{0}</administer_drugs>\r\n", recipe[i].UsageId);
                        sb.AppendFormat("            </medicine>\r\n");
                    }
                }
                else if (recipe[i].AdviceTypeCode == "901005")
                {
                    // 查询配方中的项目
                    DataRow[] drs = dtAdviceFee == null ? new DataRow[0] : !string.IsNullOrEmpty(recipe[i].CtAdviceID) 
                        ? dtAdviceFee.Select("CT_ADVICE_ID = " + recipe[i].CtAdviceID)
                        : dtAdviceFee.Select("CT_ADVICE_ID is null");

                    // 901005 advices are expanded the same way, with each matching fee row typed
                    // jc.
                    foreach (var dr in drs)
                    {
                        sb.AppendFormat("            <medicine suspension='false' judge='true' type='jc'>\r\n");
                        sb.AppendFormat("                <group_number>{0}</group_number>\r\n", Convert.ToInt32(recipe[i].GroupIndex) > 0 ? recipe[i].GroupIndex : string.Empty);
                        sb.AppendFormat("                <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].CommonName));
                        sb.AppendFormat("                <license_number>{0}</license_number>\r\n", dr["ITEM_CODE"].ToString());
                        sb.AppendFormat("                <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(dr["ITEM_NAME"].ToString()));
                        sb.AppendFormat("                <single_dose coef='1'>{0}</single_dose>\r\n", recipe[i].Dosage);
                        sb.AppendFormat("                <times>{0}</times>\r\n", recipe[i].FrequencyId);
                        sb.AppendFormat("                <days>{0}</days>\r\n", recipe[i].ExeDays);
                        sb.AppendFormat("                <unit>{0}</unit>\r\n", recipe[i].DosageUnit);
                        sb.AppendFormat("                <administer_drugs>{0}</administer_drugs>\r\n", recipe[i].UsageId);
                        sb.AppendFormat("            </medicine>\r\n");
                    }
                }
                else
                {
                    // Any other advice type becomes a single medicine node typed yp, built from
                    // the row's own PharmId and PharmName.
                    sb.AppendFormat("            <medicine suspension='false' judge='true' type='yp'>\r\n");
                    sb.AppendFormat("                <group_number>{0}</group_number>\r\n", Convert.ToInt32(recipe[i].GroupIndex) > 0 ? recipe[i].GroupIndex : string.Empty);
                    sb.AppendFormat("                <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].CommonName));
                    sb.AppendFormat("                <license_number>{0}</license_number>\r\n", recipe[i].PharmId);
                    sb.AppendFormat("                <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(recipe[i].PharmName));
                    sb.AppendFormat("                <single_dose coef='1'>{0}</single_dose>\r\n", recipe[i].Dosage);
                    sb.AppendFormat("                <times>{0}</times>\r\n", recipe[i].FrequencyId);
                    sb.AppendFormat("                <days>{0}</days>\r\n", recipe[i].ExeDays);
                    sb.AppendFormat("                <unit>{0}</unit>\r\n", recipe[i].DosageUnit);
                    sb.AppendFormat("                <administer_drugs>{0}</administer_drugs>\r\n", recipe[i].UsageId);
                    sb.AppendFormat("            </medicine>\r\n");
                }

                // Closed after whatever medicine nodes were written, so an expanded advice with no
                // fee rows still leaves an empty prescription element.
                sb.AppendFormat("        </prescription>\r\n");
            }
            sb.AppendFormat("    </prescriptions>\r\n");
            // The document ends with CRLF after the closing root tag.
            sb.AppendFormat("</safe>\r\n");
            return sb.ToString();
        }

        #endregion private functions

        #region IDispose 成员

        public void Dispose()
        {
            // Only the recipe is released. Instances built by the first constructor have no recipe
            // and skip this step.
            if (!object.ReferenceEquals(Recipe, null))
            {
                Recipe.Dispose();
            }
        }

        #endregion
    }

    /// <summary>
    /// 管理科室信息
    /// </summary>
    public class MatchTabuDepartment
    {
        private string _deptId;
        private string _deptName;
        /// <summary>
        /// Both values are set only here and have no setters, so they stay fixed for the life of
        /// the object.
        /// </summary>
        public MatchTabuDepartment(string deptId, string deptName)
        {
            _deptId = deptId;
            _deptName = deptName;
        }

        public string DeptId
        {
            get { return _deptId; }
        }
        public string DeptName
        {
            get { return _deptName; }
        }
    }

    /// <summary>
    /// Read-only copy of one inpatient's identity fields, taken from an HmPatient when the object
    /// is built.
    /// </summary>
    public class MatchTabuPatientInhos
    {
        private string inhosNo;
        private string bedNo;
        private string patientNo;
        private string patientName;
        private string gender;
        private string birthday;

        /// <summary>
        /// 住院号
        /// </summary>
        public string InhosNo
        {
            get { return inhosNo; }
        }

        /// <summary>
        /// 床号
        /// </summary>
        public string BedNo
        {
            get { return bedNo; }
        }

        /// <summary>
        /// 门诊号
        /// </summary>
        public string PatientNo
        {
            get { return patientNo; }
        }

        /// <summary>
        /// 病人姓名
        /// </summary>
        public string PatientName
        {
            get { return patientName; }
        }

        /// <summary>
        /// 性别
        /// </summary>
        public string Gender
        {
            get { return gender; }
        }

        /// <summary>
        /// 生日
        /// </summary>
        public string Birthday
        {
            get { return birthday; }
        }

        /// <summary>
        /// 构造住院病人信息
        /// </summary>
        public MatchTabuPatientInhos(ValvoDex.HiS.Inhos.DE.HmPatient patient)
        {
            // The source must hold exactly one patient; null, empty or multi-patient input throws
            // ArgumentException naming the patient parameter.
            if (patient == null || patient.Count != 1)
                throw new ArgumentException("病人信息不正确", "patient");

            // IllcaseNo is stored as the inpatient number and BedName as the bed number; the
            // values are read once, so later changes to the HmPatient are not seen.
            this.inhosNo = patient.IllcaseNo;
            this.bedNo = patient.BedName;
            this.patientNo = patient.PatientNo;
            this.patientName = patient.PatientName;
            this.gender = patient.Gender;
            this.birthday = patient.Birthday;
        }
    }
}
