/*
 * Bridges the inpatient order workflow to an external drug-risk analysis component, which is
 * created by ProgID and called only through late-bound reflection. All state is static: the
 * component, the logged-on doctor, the patient's bed doctor, the patient's diagnoses and the logon
 * department. Callers therefore set them once through Init, and every later call shares them.
 * AnalyzeDrugs, SetCurrentPatient and StopDrug do nothing when the component cannot be created or
 * the department switch in system parameters is off; otherwise they render patient, diagnosis and
 * order rows as XML strings and pass them as arguments. UserLogon and UserLogoff skip the
 * department check.
 */
using System;
using ValvoDex.HiS.DE;
using ValvoDex.HiS.Inhos.DE;

namespace ValvoDex.HiS.Extend.DtMedicalRiskAnalysis
{
    public class MedicalRiskAnalysis
    {
        /// <summary>
        /// Holds the late-bound component; it stays null while the ProgID cannot be resolved on the
        /// machine.
        /// </summary>
        private static object axDtAnalysis = null;

        private static GmUser bedDoctor = null;

        private static GmUser currentDoctor = null;

        private static GmDiagnose inhosGmDiagnose = null;

        private static string currentDept;

        private MedicalRiskAnalysis( GmUser currentDoctor, string currentLogonDept )
        {
            try
            {
                CurrentDoctor = currentDoctor;
                CurrentDept = currentLogonDept;
            }
            catch
            {
                AxDtAnalysis = null;
            }
        }

        /// <summary>
        /// Creates the component on first read. If the ProgID lookup returns null, the field stays
        /// null, so each later read repeats the lookup and each caller here, since all of them test
        /// for null, quietly skips its work.
        /// </summary>
        public static object AxDtAnalysis
        {
            get
            {
                if (axDtAnalysis == null)
                {
                    Type _classType = Type.GetTypeFromProgID("DtMediriskCtrl.DtAnalyze");
                    if (_classType != null)
                    {
                        axDtAnalysis = Activator.CreateInstance(_classType);
                    }
                }

                return axDtAnalysis;
            }

            set
            {
                if (axDtAnalysis != value)
                {
                    axDtAnalysis = value;
                }
            }
        }

        /// <summary>
        /// Bed doctor of the patient being analysed; AnalyzeDrugs refreshes it before
        /// GetPatientXMLFormatString reads its UserCode. Reading it before any assignment returns a
        /// new empty GmUser.
        /// </summary>
        public static GmUser BedDoctor
        {
            get
            {
                if (bedDoctor == null)
                    bedDoctor = new GmUser();
                return bedDoctor;
            }
            // Assigning a different instance disposes the one held before, so the property owns
            // what it is given and a replaced object must not be used again. Assigning null
            // disposes too, and the next read builds a fresh empty one; assigning the same
            // reference does nothing.
            set
            {
                if (bedDoctor != value)
                {
                    if (bedDoctor != null)
                        bedDoctor.Dispose();
                    bedDoctor = value;
                }
            }
        }

        /// <summary>
        /// Logged-on doctor whose code, name, title and department fill the doctor_information
        /// blocks and whose code goes to UserLogon; same dispose-on-replace rule as BedDoctor.
        /// </summary>
        public static GmUser CurrentDoctor
        {
            get
            {
                if (currentDoctor == null)
                    currentDoctor = new GmUser();
                return currentDoctor;
            }
            set
            {
                if (currentDoctor != value)
                {
                    if (currentDoctor != null)
                        currentDoctor.Dispose();
                    currentDoctor = value;
                }
            }
        }

        /// <summary>
        /// Diagnosis rows for the current patient, replaced by AnalyzeDrugs on each run and read
        /// row by row into the icd10 XML; same dispose-on-replace rule as BedDoctor.
        /// </summary>
        public static GmDiagnose InhosGmDiagnose
        {
            get
            {
                if (inhosGmDiagnose == null)
                    inhosGmDiagnose = new GmDiagnose();
                return inhosGmDiagnose;
            }
            set
            {
                if (inhosGmDiagnose != value)
                {
                    if (inhosGmDiagnose != null)
                        inhosGmDiagnose.Dispose();
                    inhosGmDiagnose = value;
                }
            }
        }

        /// <summary>
        /// Department checked against the parameter list in IsCurrentDeptTurnedOn; it is null until
        /// an Init overload sets it, and then only the hospital-wide switch can enable analysis.
        /// </summary>
        public static string CurrentDept
        {
            get
            {
                return currentDept;
            }
            set
            {
                currentDept = value;
            }
        }
        
        /// <summary>
        /// Must run before the analysis calls so that doctor and department are set; replacing
        /// CurrentDoctor disposes the earlier instance.
        /// </summary>
        public static void Init(GmUser currentDoctor, string currentLogonDept)
        {
            CurrentDoctor = currentDoctor;
            CurrentDept = currentLogonDept;
        }

        /// <summary>
        /// Builds the doctor from the static User session values; job title code and name are left
        /// empty, so doctor_type and doctor_type_name go out empty.
        /// </summary>
        public static void Init(string currentLogonDept)
        {
            GmUser _gmUser = new GmUser();
            _gmUser.UserCode = User.Code;
            _gmUser.UserName = User.Name;
            _gmUser.JobTitleCode = "";
            _gmUser.JobTitleName = "";
            _gmUser.DeptId = User.DeptId;
            _gmUser.DeptName = User.DeptName;

            Init(_gmUser, currentLogonDept); 
        }

        /// <summary>
        /// Tells the component which doctor is working, using CurrentDoctor's code; unlike the
        /// analysis calls it runs whatever the department switch says.
        /// </summary>
        public static void UserLogon()
        {
            if (AxDtAnalysis != null)
            {
                object[] _eventArgs = new object[] { CurrentDoctor.UserCode };
                AxDtAnalysis.GetType().InvokeMember("UserLogon", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);
            }
        }

        public static void UserLogoff()
        {
            if (AxDtAnalysis != null)
            {
                // Invoked with no arguments. Member names passed to InvokeMember are matched only
                // at run time, so a wrong name fails when the call is made, not at build.
                AxDtAnalysis.GetType().InvokeMember("UserExit", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, null);

            }
        }

        /// <summary>
        /// Runs a full analysis. It refreshes bed doctor and diagnoses for the patient, then builds
        /// the diagnosis, patient and order XML and sends them in one call.
        /// </summary>
        public static void AnalyzeDrugs(AnalysisType analysisType, HtAdvice htAdvice, HmPatient hmPatient)
        {
            if (AxDtAnalysis == null)
                return;
            if (IsCurrentDeptTurnedOn())
            {
                // These two assignments must come first: the patient XML reads BedDoctor and the
                // diagnosis XML reads InhosGmDiagnose, so moving them later would send the
                // previous patient's data.
                BedDoctor = Utils.GetBedDoctor(hmPatient.BedId);
                InhosGmDiagnose = Utils.GetPatientInhosDiagnose(hmPatient);
                // Nine positional arguments: the analysis type narrowed to short, the diagnosis,
                // patient and order XML in slots three, five and six, and fixed empty strings and
                // "1" elsewhere. Inserting or moving an item shifts every later slot.
                object[] _eventArgs = new object[] { (short)analysisType, "", GetDiagnoseXMLFormatString(hmPatient, InhosGmDiagnose), 
                "", GetPatientXMLFormatString(hmPatient), GetAdviceXMLFormatString(hmPatient, htAdvice), "", "1", "" };
                AxDtAnalysis.GetType().InvokeMember("DrugAnalyze", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);
            }
        }

        /// <summary>
        /// Selects the patient in the component by IllcaseNo; the next overload takes that number
        /// directly as a string.
        /// </summary>
        public static void SetCurrentPatient(HmPatient hmPatient)
        {
            if (AxDtAnalysis == null)
                return;
            if (IsCurrentDeptTurnedOn())
            {
                object[] _eventArgs = new object[] { hmPatient.IllcaseNo };
                AxDtAnalysis.GetType().InvokeMember("SetCurrectPatient", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);
            }
        }

        public static void SetCurrentPatient(string inhosNo)
        {
            if (AxDtAnalysis == null)
                return;
            if (IsCurrentDeptTurnedOn())
            {
                object[] _eventArgs = new object[] { inhosNo };
                AxDtAnalysis.GetType().InvokeMember("SetCurrectPatient", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);
            }
        }

        /// <summary>
        /// Reports stopped orders, passing the patient number, the system date from
        /// ValvoDex.Utils.SysDate and stop XML covering every row of htAdvice.
        /// </summary>
        public static void StopDrug(HmPatient hmPatient, HtAdvice htAdvice)
        {
            if (AxDtAnalysis == null)
                return;
            if (IsCurrentDeptTurnedOn())
            {
                object[] _eventArgs = new object[] { hmPatient.IllcaseNo, ValvoDex.Utils.SysDate, GetDrugStopXMLFormatString(htAdvice) };
                AxDtAnalysis.GetType().InvokeMember("DrugStoping", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);

            }
        }

        /// <summary>
        /// Same as the overload above, for callers that hold only the inpatient number.
        /// </summary>
        public static void StopDrug(string inhosNo, HtAdvice htAdvice)
        {
            if (AxDtAnalysis == null)
                return;
            if (IsCurrentDeptTurnedOn())
            {
                object[] _eventArgs = new object[] { inhosNo, ValvoDex.Utils.SysDate, GetDrugStopXMLFormatString(htAdvice) };
                AxDtAnalysis.GetType().InvokeMember("DrugStoping", System.Reflection.BindingFlags.InvokeMethod, null, AxDtAnalysis, _eventArgs);
            }
        }

        /// <summary>
        /// Renders each row of htAdvice as a prescription under one doctor_information block taken
        /// from CurrentDoctor. The loop moves htAdvice.Position, so the cursor is left on the last
        /// row afterwards; with zero rows only the doctor block is written.
        /// </summary>
        private static string GetAdviceXMLFormatString(HmPatient hmPatient, HtAdvice htAdvice)
        {

            System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder(7);
            // One timestamp in the current culture's default format serves the root date and every
            // prescription_time, so all rows carry the same value.
            string _currentDateTime = DateTime.Now.ToString();
            _stringBuilder.AppendFormat("<prescriptions inhos_code='{0}' date='{1}'>\r\n", hmPatient.IllcaseNo, _currentDateTime);
            //医生信息
            _stringBuilder.AppendFormat("    <doctor_information>\r\n");
            _stringBuilder.AppendFormat("        <job_number>{0}</job_number>\r\n", CurrentDoctor.UserCode);
            // Only free-text names pass through SecurityElement.Escape, which turns less-than,
            // greater-than, ampersand, quote and apostrophe into entities; codes, doses and times
            // are inserted as they are.
            _stringBuilder.AppendFormat("        <doctor_name>{0}</doctor_name>\r\n", System.Security.SecurityElement.Escape(CurrentDoctor.UserName));
            _stringBuilder.AppendFormat("        <doctor_type>{0}</doctor_type>\r\n", CurrentDoctor.JobTitleCode);
            _stringBuilder.AppendFormat("        <doctor_type_name>{0}</doctor_type_name>\r\n", CurrentDoctor.JobTitleName);
            _stringBuilder.AppendFormat("        <department_code>{0}</department_code>\r\n", CurrentDoctor.DeptId);
            _stringBuilder.AppendFormat("        <department_name>{0}</department_name>\r\n", CurrentDoctor.DeptName);
            _stringBuilder.AppendFormat("    </doctor_information>\r\n");
            for (int _index = 0; _index < htAdvice.Count; ++_index)
            {
                htAdvice.Position = _index;
                // type is L or T from the standing flag; current, suspension and judge are fixed
                // values.
                _stringBuilder.AppendFormat("    <prescription id='{0}' type='{1}' current='1'>\r\n",
                    htAdvice.HtAdviceId, GetCurrentAdviceLTFlag(htAdvice));
                _stringBuilder.AppendFormat("        <medicine suspension='false' judge='true'>\r\n");
                _stringBuilder.AppendFormat("            <group_number>{0}</group_number>\r\n", htAdvice.GroupIndex);
                _stringBuilder.AppendFormat("            <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(htAdvice.CommonName));
                _stringBuilder.AppendFormat("            <license_number>{0}</license_number>\r\n", htAdvice.GmAdviceId);
                _stringBuilder.AppendFormat("            <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(htAdvice.AdviceShowName));
                //<single_dose>单次用药剂量</single_dose>
                //@coef 药品系数
                _stringBuilder.AppendFormat("            <single_dose coef='1'>{0}</single_dose>\r\n", htAdvice.Dosage);
                _stringBuilder.AppendFormat("            <frequency>{0}</frequency>\r\n", htAdvice.FrequencyCode);
                _stringBuilder.AppendFormat("            <times></times>\r\n");
                _stringBuilder.AppendFormat("            <unit>{0}</unit>\r\n", htAdvice.DosageUnit);
                _stringBuilder.AppendFormat("            <ypgg>{0}</ypgg>\r\n", htAdvice.Spec);
                _stringBuilder.AppendFormat("            <administer_drugs>{0}</administer_drugs>\r\n", htAdvice.UsageCode);
                // Falls back to the list date when no planned start is set; see
                // GetCurrentDateTimeForUsingDrug.
                _stringBuilder.AppendFormat("            <begin_time>{0}</begin_time>\r\n", GetCurrentDateTimeForUsingDrug(htAdvice));
                _stringBuilder.AppendFormat("            <end_time>{0}</end_time>\r\n", htAdvice.PreStopTime);
                _stringBuilder.AppendFormat("            <prescription_time>{0}</prescription_time>\r\n", _currentDateTime);
                _stringBuilder.AppendFormat("            <out_hos_drug>{0}</out_hos_drug>\r\n", IsCurrentDrugOutPatient(htAdvice));
                _stringBuilder.AppendFormat("        </medicine>\r\n");
                _stringBuilder.AppendFormat("    </prescription>\r\n");
            }
            _stringBuilder.AppendFormat("</prescriptions>\r\n");

            return _stringBuilder.ToString();
        }

        /// <summary>
        /// Writes one case element per diagnosis row, with ICD-10 code and escaped name, moving
        /// gmDiagnose.Position as it goes; an empty set yields only the icd10 root carrying the
        /// patient number.
        /// </summary>
        private static string GetDiagnoseXMLFormatString(HmPatient hmPatient, GmDiagnose gmDiagnose)
        {
            System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder(7);

            _stringBuilder.AppendFormat("<icd10 inhos_code='{0}'>\r\n", hmPatient.IllcaseNo);
            for (int i = 0; i < gmDiagnose.Count; ++i)
            {
                gmDiagnose.Position = i;
                _stringBuilder.AppendFormat("    <case>\r\n");
                _stringBuilder.AppendFormat("        <case_code>{0}</case_code>\r\n", gmDiagnose.Icd10);
                _stringBuilder.AppendFormat("        <case_name>{0}</case_name>\r\n", System.Security.SecurityElement.Escape(gmDiagnose.DiagnoseName));
                _stringBuilder.AppendFormat("    </case>\r\n");
            }
            _stringBuilder.AppendFormat("</icd10>\r\n");

            return _stringBuilder.ToString();
        }

        /// <summary>
        /// Single patient element. case_id takes PatientNo while syh and inhos_code both take
        /// IllcaseNo, and zz_doct takes the bed doctor that AnalyzeDrugs sets just before.
        /// </summary>
        private static string GetPatientXMLFormatString(HmPatient hmPatient)
        {
            System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder(7);

            _stringBuilder.AppendFormat("<patient>\r\n");
            _stringBuilder.AppendFormat("    <case_id>{0}</case_id>\r\n", hmPatient.PatientNo);
            _stringBuilder.AppendFormat("    <syh>{0}</syh>\r\n", hmPatient.IllcaseNo);
            _stringBuilder.AppendFormat("    <inhos_code>{0}</inhos_code>\r\n", hmPatient.IllcaseNo);
            _stringBuilder.AppendFormat("    <bed_no>{0}</bed_no>\r\n", hmPatient.BedName);
            //身高和体重暂不使用
            _stringBuilder.AppendFormat("    <weight></weight>\r\n");
            _stringBuilder.AppendFormat("    <height></height>\r\n");
            // DateTime.Parse uses the current culture, so a birthday of 1980-05-03 becomes
            // 19800503; a value it cannot parse throws FormatException out through AnalyzeDrugs.
            _stringBuilder.AppendFormat("    <birth>{0}</birth>\r\n", DateTime.Parse(hmPatient.Birthday).ToString("yyyyMMdd"));
            _stringBuilder.AppendFormat("    <patient_name>{0}</patient_name>\r\n", System.Security.SecurityElement.Escape(hmPatient.PatientName));
            _stringBuilder.AppendFormat("    <patient_sex>{0}</patient_sex>\r\n", hmPatient.Gender);
            _stringBuilder.AppendFormat("    <area>{0}</area>\r\n", hmPatient.IllfieldName);
            _stringBuilder.AppendFormat("    <zz_doct>{0}</zz_doct>\r\n", BedDoctor.UserCode);
            _stringBuilder.AppendFormat("    <zy_doct></zy_doct>\r\n");
            _stringBuilder.AppendFormat("    <inhos_date>{0}</inhos_date>\r\n", hmPatient.InhosDate);
            _stringBuilder.AppendFormat("    <outhos_date>{0}</outhos_date>\r\n", hmPatient.LeavehosDate);
            _stringBuilder.AppendFormat("</patient>\r\n");

            return _stringBuilder.ToString();
        }

        /// <summary>
        /// Builds the stop-notice XML. The root has no attributes and the doctor block carries only
        /// code and name, but each medicine block repeats GetAdviceXMLFormatString element for
        /// element, so a layout change must be made in both.
        /// </summary>
        private static string GetDrugStopXMLFormatString(HtAdvice htAdvice)
        {
            System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder(7);
            string _currentDateTime = DateTime.Now.ToString();

            _stringBuilder.AppendFormat("<prescriptions>\r\n");
            //医生信息
            _stringBuilder.AppendFormat("    <doctor_information>\r\n");
            _stringBuilder.AppendFormat("        <job_number>{0}</job_number>\r\n", CurrentDoctor.UserCode);
            _stringBuilder.AppendFormat("        <doctor_name>{0}</doctor_name>\r\n", System.Security.SecurityElement.Escape(CurrentDoctor.UserName));
            _stringBuilder.AppendFormat("    </doctor_information>\r\n");

            for (int _index = 0; _index < htAdvice.Count; ++_index)
            {
                htAdvice.Position = _index;
                _stringBuilder.AppendFormat("    <prescription id='{0}' type='{1}' current='1'>\r\n",
                    htAdvice.HtAdviceId, GetCurrentAdviceLTFlag(htAdvice));
                _stringBuilder.AppendFormat("        <medicine suspension='false' judge='true'>\r\n");
                _stringBuilder.AppendFormat("            <group_number>{0}</group_number>\r\n", htAdvice.GroupIndex);
                _stringBuilder.AppendFormat("            <general_name>{0}</general_name>\r\n", System.Security.SecurityElement.Escape(htAdvice.CommonName));
                _stringBuilder.AppendFormat("            <license_number>{0}</license_number>\r\n", htAdvice.GmAdviceId);
                _stringBuilder.AppendFormat("            <medicine_name>{0}</medicine_name>\r\n", System.Security.SecurityElement.Escape(htAdvice.AdviceShowName));
                //<single_dose>单次用药剂量</single_dose>
                //@coef 药品系数
                _stringBuilder.AppendFormat("            <single_dose coef='1'>{0}</single_dose>\r\n", htAdvice.Dosage);
                _stringBuilder.AppendFormat("            <frequency>{0}</frequency>\r\n", htAdvice.FrequencyCode);
                _stringBuilder.AppendFormat("            <times></times>\r\n");
                _stringBuilder.AppendFormat("            <unit>{0}</unit>\r\n", htAdvice.DosageUnit);
                _stringBuilder.AppendFormat("            <ypgg>{0}</ypgg>\r\n", htAdvice.Spec);
                _stringBuilder.AppendFormat("            <administer_drugs>{0}</administer_drugs>\r\n", htAdvice.UsageCode);
                _stringBuilder.AppendFormat("            <begin_time>{0}</begin_time>\r\n", GetCurrentDateTimeForUsingDrug(htAdvice));
                _stringBuilder.AppendFormat("            <end_time>{0}</end_time>\r\n", htAdvice.PreStopTime);
                _stringBuilder.AppendFormat("            <prescription_time>{0}</prescription_time>\r\n", _currentDateTime);
                _stringBuilder.AppendFormat("            <out_hos_drug>{0}</out_hos_drug>\r\n", IsCurrentDrugOutPatient(htAdvice));
                _stringBuilder.AppendFormat("        </medicine>\r\n");
                _stringBuilder.AppendFormat("    </prescription>\r\n");
            }

            _stringBuilder.AppendFormat("</prescriptions>\r\n");

            return _stringBuilder.ToString();
        }

        /// <summary>
        /// Enum.Parse accepts the StandingFlag text as a member name or a number. LongTerm gives L
        /// and any other value gives T, while text that is neither a name nor a number throws
        /// ArgumentException.
        /// </summary>
        private static string GetCurrentAdviceLTFlag(HtAdvice htAdvice)
        {
            ValvoDex.HiS.Inhos.Const.StandingFlag _standingFlag = (ValvoDex.HiS.Inhos.Const.StandingFlag)Enum.Parse(typeof(ValvoDex.HiS.Inhos.Const.StandingFlag), htAdvice.StandingFlag);

            if (_standingFlag == ValvoDex.HiS.Inhos.Const.StandingFlag.LongTerm)
            {//长期医嘱
                return "L";
            }
            else
            {//临时医嘱
                return "T";
            }
        }

        /// <summary>
        /// Returns PreStartTime unless it is exactly the empty string; a null PreStartTime is
        /// returned as null and AppendFormat writes an empty element.
        /// </summary>
        private static string GetCurrentDateTimeForUsingDrug(HtAdvice htAdvice)
        {
            return htAdvice.PreStartTime == "" ? htAdvice.ListDate : htAdvice.PreStartTime;
        }

        /// <summary>
        /// Maps one fixed Public1 code to 1 and anything else, null included, to 0 for the
        /// out_hos_drug element.
        /// </summary>
        private static string IsCurrentDrugOutPatient(HtAdvice htAdvice)
        {
            if (htAdvice.Public1 == "100305")
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// 是否对所有科室开启了用药风险分析 
        /// </summary>
        /// <returns></returns>
        private static bool IsWholeHospitalTurnedOn()
        {
            // Builds a new GmParams on every check; the hospital-wide switch is on only when
            // parameter 704003 holds exactly 1.
            GmParams gmParams = new GmParams();
            return (gmParams[704003].Value == "1");
        }


        private static bool DoesTurnedOnMediRiskDeptContains(string deptId)
        {
            GmParams gmParams = new GmParams();
            // The list is split on commas with no trimming, and the comparison is exact and
            // case-sensitive. With the value 01, 02 the second item is " 02", so department 02
            // does not match; a null deptId never matches.
            string[] deptArray = gmParams[704004].Value.Split(new char[] { ',' });
            foreach (string dept in deptArray)
            {
                if (dept == deptId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The hospital-wide switch wins; otherwise CurrentDept must appear in the list, and both
        /// parameters are read afresh on each call.
        /// </summary>
        private static bool IsCurrentDeptTurnedOn()
        {
            if (IsWholeHospitalTurnedOn())
                return true;

            if (DoesTurnedOnMediRiskDeptContains(CurrentDept))
            {
                return true;
            }

            return false;
        }


    }
}
