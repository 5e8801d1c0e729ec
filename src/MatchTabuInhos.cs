/*
 * Wraps the single native entry point DaTongMedicineTabuMatch for inpatient orders. Static methods
 * send the start, user login, new recipe, close and hint commands. An instance is built from
 * department, doctor, patient, advice and diagnosis data; it turns them into a <safe> XML document
 * and passes that to the native call for analysis. Every public operation first asks UseService.
 * UseService combines a switch read once in the static constructor with a live check that the
 * Windows service CaeMain is installed and running or starting. When that check fails, the native
 * call is skipped and analysis returns NoProblem.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.Data;
using System.ServiceProcess;
using ValvoDex.HiS.Inhos.DE;

namespace ValvoDex.HiS.Extend
{
    public class MatchTabuInhos:IDisposable
    {
        #region DLLImport
        /// <summary>
        /// 请求大通服务
        /// </summary>
        /// <param name="functionCode">请求功能类型代码</param>
        /// <param name="parameter">参数</param>
        /// <param name="xmlRecipeString">处方信息，XML配置文件</param>
        [DllImport("dtywzxUI.dll", EntryPoint = "dtywzxUI")]
        public extern static int DaTongMedicineTabuMatch(int functionCode, int parameter, string xmlRecipeString);
        #endregion

        #region Fields
        /// <summary>
        /// 大通服务名
        /// </summary>
        private static readonly string DaTongServiceName = "CaeMain";
        /// <summary>
        /// These five fields are set once by the constructor and read only when XML is built. The
        /// advice wrapper and the diagnosis set are released by Dispose.
        /// </summary>
        private MatchTabuDepartment department;
        private MatchTabuDoctor doctor;
        private MatchTabuPatientInhos patient;
        private MatchTabuAdviceInhos advice;
        private HtDiagnose diagnose;
        
        /// <summary>
        /// 第二个常规参数
        /// </summary>
        public static readonly int SecondConstParameter = 0;

        /// <summary>
        /// 是否屏蔽大通服务 GM_PARAMETER:900117
        /// </summary>
        private static bool isShield = false;
        #endregion

        /// <summary>
        /// Runs once before the first use of the type. If bool.Parse throws here, the type fails to
        /// initialize and every later use of the class throws TypeInitializationException.
        /// </summary>
        static MatchTabuInhos()
        {
            GmParams param = new GmParams();
            // The parameter value is inverted. A stored "True" leaves isShield false and allows
            // native calls; "False" blocks them. Any value other than these two throws
            // FormatException.
            isShield = !bool.Parse(param[900117].Value);
        }

        /// <summary>
        /// The raw HmPatient and HtAdvice are wrapped in their matching MatchTabu types. The
        /// HtDiagnose is kept as given, so it is disposed along with this instance.
        /// </summary>
        public MatchTabuInhos(string deptId, string deptName, string doctorId, string doctorName,
            HmPatient patient, HtAdvice advice, HtDiagnose diagnose)
        {
            this.department = new MatchTabuDepartment(deptId, deptName);
            this.doctor = new MatchTabuDoctor(doctorId, doctorName);
            this.patient = new MatchTabuPatientInhos(patient);
            this.advice = new MatchTabuAdviceInhos(advice);
            this.diagnose = diagnose;
        }

        #region 大通服务可用性检测
        /// <summary>
        /// 是否可用大通服务
        /// </summary>
        public static bool CanUse()
        {
            // The && short-circuit keeps IsServiceStarted from running when the service is not
            // installed. ServiceController.Status throws InvalidOperationException for a service
            // name that does not exist.
            return IsServiceExisted() && IsServiceStarted();
        }

        /// <summary>
        /// 大通服务是否被启动
        /// </summary>
        private static bool IsServiceStarted()
        {
            // StartPending counts as usable, so a service that is still starting passes the check.
            // The controller is disposed as soon as its status has been read.
            using (ServiceController sc = new ServiceController(DaTongServiceName, Environment.MachineName))
            {
                return sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending;
            }
        }

        /// <summary>
        /// 大通服务是否存在
        /// </summary>
        private static bool IsServiceExisted()
        {
            // The installed services are listed again on every call. Because UseService calls this
            // through CanUse, each public operation repeats the lookup.
            ServiceController[] scs = ServiceController.GetServices(Environment.MachineName);
            foreach (ServiceController sc in scs)
            {
                // The comparison is ordinal and case-sensitive on the service name, not the
                // display name.
                if (sc.ServiceName == DaTongServiceName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 使用大通服务
        /// </summary>
        private static bool UseService()
        {
            // isShield is checked first, so a blocked configuration never queries the service
            // controller.
            return !isShield && CanUse();
        }
        #endregion

        #region 格式化配置字符串
        /// <summary>
        /// 格式化药品重复用药配置字符串
        /// </summary>
        private static string GetXmlFormatMedHint(string pharmId, string pharmName)
        {
            /*
             * <safe><general_name>{药物名}</general_name><license_number>{批准文号}</license_number></safe>
             */
            StringBuilder sb = new StringBuilder();
            // Only the name is passed through SecurityElement.Escape. For example, "A&B" is
            // written as "A&amp;B".
            sb.AppendFormat("<safe><general_name>{0}</general_name>", SecurityElement.Escape(pharmName));
            sb.AppendFormat("<license_number>{0}</license_number></safe>", pharmId);
            return sb.ToString();
        }

        /// <summary>
        /// 格式化医生处方配置字符串
        /// </summary>
        private static string GetXmlFormatAdvice(MatchTabuDoctor doctor, MatchTabuDepartment department,
            MatchTabuPatientInhos patient, MatchTabuAdviceInhos advice, HtDiagnose diagnose)
        {
            // The initial capacity of 3000 is only a sizing hint. The builder grows as the
            // diagnosis and prescription loops add elements.
            StringBuilder sb = new StringBuilder(3000);
            sb.AppendFormat("<safe>\r\n");
            // The doctor timestamp is the local time when the XML is built, not when the advice
            // was entered.
            sb.AppendFormat("    <doctor_information job_number='{0}' date='{1}'/>\r\n", doctor.DoctorCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("    <doctor_name>{0}</doctor_name>\r\n", SecurityElement.Escape(doctor.DoctorName));
            sb.AppendFormat("    <doctor_type></doctor_type>\r\n");
            sb.AppendFormat("    <department_code>{0}</department_code>\r\n", department.DeptId);
            sb.AppendFormat("    <department_name>{0}</department_name>\r\n", department.DeptName);
            sb.AppendFormat("    <case_id>{0}</case_id>\r\n", patient.PatientNo);
            sb.AppendFormat("    <inhos_code>{0}</inhos_code>\r\n", patient.InhosNo);
            sb.AppendFormat("    <bed_no>{0}</bed_no>\r\n", patient.BedNo);
            // DateTime.Parse uses the current culture and throws FormatException if Birthday
            // cannot be parsed. A value of "1980-01-02 00:00:00" becomes "1980-01-02".
            sb.AppendFormat("    <patient_information weight='' height='' birth='{0}'>\r\n", DateTime.Parse(patient.Birthday).ToString("yyyy-MM-dd"));
            sb.AppendFormat("        <patient_name>{0}</patient_name>\r\n", SecurityElement.Escape(patient.PatientName));
            sb.AppendFormat("        <patient_sex>{0}</patient_sex>\r\n", patient.Gender);
            sb.AppendFormat("        <physiological_statms></physiological_statms>\r\n");
            sb.AppendFormat("        <boacterioscopy_effect></boacterioscopy_effect>\r\n");
            sb.AppendFormat("        <bloodpressure></bloodpressure>\r\n");
            sb.AppendFormat("        <liver_clean></liver_clean>\r\n");
            sb.AppendFormat("        <pregnant></pregnant>\r\n");
            sb.AppendFormat("        <pdw></pdw>\r\n");
            sb.AppendFormat("        <allergic_history>\r\n");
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
            sb.AppendFormat("        <diagnoses>\r\n");
            // Each diagnosis becomes one diagnose element with type 0: its escaped name goes in
            // the attribute and its Icd10 code is the text. An empty set leaves the diagnoses
            // element with no children.
            for (int i = 0; i < diagnose.Count; i++)
            {
                sb.AppendFormat("            <diagnose type='0' name='{0}'>{1}</diagnose>\r\n", SecurityElement.Escape(diagnose[i].DiagnoseName), diagnose[i].Icd10);
            }
            sb.AppendFormat("        </diagnoses>\r\n");
            sb.AppendFormat("    </patient_information>\r\n");
            sb.AppendFormat("    <prescriptions>\r\n");
            for (int i = 0; i < advice.RowCount; i++)
            {
                // Deleted rows are left out, so the native call sees only current orders. A table
                // in which every row is deleted still passes the RowCount check in the Analyze
                // methods and produces an empty prescriptions element.
                if (advice.GetState(i) == DataRowState.Deleted)
                {
                    continue;
                }
                // The type comes from this row's StandingFlag: L, T or blank.
                sb.AppendFormat("        <prescription id='1' type='{0}'>\r\n", GetStandingFlag(advice[i].StandingFlag));
                sb.AppendFormat("            <medicine suspension='false' judge='true'>\r\n");
                // A group index above zero is written as given; zero or a negative value leaves
                // group_number empty. For example, "2" is written as 2 and "0" is written as
                // nothing.
                sb.AppendFormat("                <group_number>{0}</group_number>\r\n", Convert.ToInt32(advice[i].GroupIndex) > 0 ? advice[i].GroupIndex : string.Empty);
                sb.AppendFormat("                <general_name>{0}</general_name>\r\n", SecurityElement.Escape(advice[i].CommonName));
                sb.AppendFormat("                <license_number>{0}</license_number>\r\n", advice[i].PharmId);
                sb.AppendFormat("                <medicine_name>{0}</medicine_name>\r\n", SecurityElement.Escape(advice[i].PharmName));
                sb.AppendFormat("                <single_dose coef='1'>{0}</single_dose>\r\n", advice[i].Dosage);
                sb.AppendFormat("                <frequency>{0}</frequency>", advice[i].FrequencyId);
                sb.AppendFormat("                <times>{0}</times>\r\n", advice[i].Times);
                sb.AppendFormat("                <unit>{0}</unit>\r\n", advice[i].DosageUnit);
                sb.AppendFormat("                <administer_drugs>{0}</administer_drugs>\r\n", advice[i].UsageId);
                // The begin time comes from the advice as a whole, so every prescription element
                // carries the same value. The timestamp below is the build time.
                sb.AppendFormat("                <begin_time>{0}</begin_time>\r\n", DateTime.Parse(advice.BeginDate).ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendFormat("                <end_time>{0}</end_time>\r\n", advice.EndTime);
                sb.AppendFormat("                <prescription_time>{0}</prescription_time>\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendFormat("            </medicine>\r\n");
                sb.AppendFormat("        </prescription>\r\n");
            }
            sb.AppendFormat("    </prescriptions>\r\n");
            sb.AppendFormat("</safe>\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Maps this row's standing flag code to the letter the prescription type attribute uses.
        /// Any other code, including null, gives an empty type.
        /// </summary>
        private static string GetStandingFlag(string standingFlag)
        {
            switch (standingFlag)
            {
                case "901111":
                    return "L";
                case "901112":
                    return "T";
                default:
                    return "";
            }
        }

        #endregion

        #region 大通功能
        /// <summary>
        /// 启动服务
        /// </summary>
        public static void Start()
        {
            if (!UseService()) return;

            // Convert.ToInt32 sends the enum's underlying value as the function code. An empty
            // string is passed because this command carries no XML.
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.Start), SecondConstParameter, string.Empty);
        }

        /// <summary>
        /// 登陆用户
        /// </summary>
        public static void UserOnline(string userCode)
        {
            if (!UseService()) return;

            // The user code is passed in the string argument where the other commands pass XML.
            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.UserOnline), SecondConstParameter, userCode);
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public static void Close()
        {
            if (!UseService()) return;

            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.Closing), SecondConstParameter, string.Empty);
        }

        /// <summary>
        /// 开始新处方
        /// </summary>
        public static void Reset()
        {
            if (!UseService()) return;

            DaTongMedicineTabuMatch(Convert.ToInt32(TabuFunctionType.StartNewRecipe), SecondConstParameter, string.Empty);
        }

        /// <summary>
        /// 检测医嘱，不保存记录
        /// </summary>
        public AdviceAnalyzeResult AnalyzeWithoutSave()
        {
            // A blocked or unavailable service is reported as NoProblem, so callers cannot tell a
            // skipped check from a clean result.
            if (!UseService()) return AdviceAnalyzeResult.NoProblem;

            // Empty advice returns NoProblem without building XML or calling the native code.
            if (advice.RowCount == 0) return AdviceAnalyzeResult.NoProblem;

            string xmlConfig = GetXmlFormatAdvice(doctor, department, patient, advice, diagnose);
            // These analysis calls pass 1 as the second argument, unlike the static commands,
            // which pass SecondConstParameter.
            int result = DaTongMedicineTabuMatch(Convert.ToInt32(InhosTabuFunctionType.AnalyzeWithoutSave), 1, xmlConfig);
            // The native return code is cast directly to AdviceAnalyzeResult. A value with no
            // named member still produces an enum value, without an error.
            return (AdviceAnalyzeResult)result;
        }

        /// <summary>
        /// 检测医嘱，保存记录
        /// </summary>
        public AdviceAnalyzeResult AnalyzeWithSave()
        {
            if (!UseService()) return AdviceAnalyzeResult.NoProblem;

            if (advice.RowCount == 0) return AdviceAnalyzeResult.NoProblem;

            string xmlConfig = GetXmlFormatAdvice(doctor, department, patient, advice, diagnose);
            int result = DaTongMedicineTabuMatch(Convert.ToInt32(InhosTabuFunctionType.AnalyzeWithSave), 1, xmlConfig);
            // The analysis is then saved with the same XML; only the analysis's return code is
            // reported.
            DaTongMedicineTabuMatch(Convert.ToInt32(InhosTabuFunctionType.SaveXML), 1, xmlConfig);
            return (AdviceAnalyzeResult)result;
        }

        /// <summary>
        /// 显示重复用药提示信息，新提示框
        /// </summary>
        public static void ShowKeyPointHint(string pharmId, string pharmName)
        {
            if (!UseService()) return;

            // The hint XML carries only the drug name and the license number, built by
            // GetXmlFormatMedHint.
            DaTongMedicineTabuMatch(Convert.ToInt32(InhosTabuFunctionType.ShowKeyPointHint), SecondConstParameter, GetXmlFormatMedHint(pharmId,pharmName));
        }

        /// <summary>
        /// 显示重复用药提示信息，刷新提示信息
        /// </summary>
        public static void ReShowKeyPointHint(string pharmId, string pharmName)
        {
            if (!UseService()) return;

            // Builds the same payload as ShowKeyPointHint but uses a different function code.
            DaTongMedicineTabuMatch(Convert.ToInt32(InhosTabuFunctionType.ReShowKeyPointHint), SecondConstParameter, GetXmlFormatMedHint(pharmId, pharmName));
        }
        #endregion

        public void Dispose()
        {
            // This also disposes the HtDiagnose that the caller passed in, so the caller must not
            // use it after this instance is disposed.
            advice.Dispose();
            diagnose.Dispose();
        }
    }
}
