/*
 * Tests the drug risk analysis wrapper by installing a DtAnalyze control that records each call as
 * a name and an argument array, then checking what was sent. Before each test, the constructor
 * rebuilds the database with one patient, one bed doctor, one active diagnosis and two orders. It
 * loads these into HmPatient and HtAdvice and installs a fresh control. Each test calls Init first
 * to set the doctor and department for later calls. Parameters 704003 and 704004 decide whether
 * calls are sent: with 704003 at 0, only departments listed in 704004 send; with it at 1, an
 * unlisted department sends as well.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DtMediriskCtrl;
using ValvoDex.HiS.Extend.DtMedicalRiskAnalysis;
using ValvoDex.HiS.Inhos.DE;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class MedicalRiskAnalysisTests
    {
        /// <summary>
        /// Calls holds one tuple per control method call: Item1 is the method name and Item2 the
        /// arguments.
        /// </summary>
        readonly DtAnalyze control = new DtAnalyze();
        readonly HmPatient patient = new HmPatient();
        readonly HtAdvice orders = new HtAdvice();

        public MedicalRiskAnalysisTests()
        {
            TestDb.Fresh();
            // 704003 at 0 leaves the whole hospital switched off, so only departments D01 and D02
            // from 704004 are active.
            TestDb.Insert("GM_PARAMETER", "ID", "704003", "VALUE", "0");
            TestDb.Insert("GM_PARAMETER", "ID", "704004", "VALUE", "D01,D02");
            TestDb.Insert("GM_USER", "USER_ID", "7", "USER_CODE", "D007", "USER_NAME", "王医生", "JOB_TITLE_CODE", "J1",
                "JOB_TITLE_NAME", "主治医师", "DEPT_ID", "D02", "DEPT_NAME", "外科");
            TestDb.Insert("GM_BED", "ID", "B1", "DOCTOR", "7");
            // ILLCASE_NO Z100 is the inpatient number sent to the control, and PATIENT_NO P100 is
            // sent as case_id.
            TestDb.Insert("HM_PATIENT", "INHOS_ID", "100", "PATIENT_NO", "P100", "ILLCASE_NO", "Z100", "PATIENT_NAME", "张三",
                "GENDER", "男", "BIRTHDAY", "1980-01-02", "BED_ID", "B1", "BED_NAME", "3床", "ILLFIELD_NAME", "二病区", "INHOS_DATE", "2026-12-01");
            // The angle brackets in the diagnosis name check that it survives XML escaping.
            TestDb.Insert("GM_DIAGNOSE", "DIAGNOSE_ID", "1", "DIAGNOSE_NAME", "肺炎<待查>", "ICD10", "J18.9");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "GM_DIAGNOSE_ID", "1", "DIAGNOSE_TYPE", "600051", "STATUS", "1");
            // Order 11 is long-term, has PUBLIC1 100305 and a planned start. The test expects type
            // L, begin_time taken from PRE_START_TIME, and out_hos_drug 1.
            TestDb.Insert("HT_ADVICE", "HT_ADVICE_ID", "11", "INHOS_ID", "100", "GM_ADVICE_ID", "D1", "COMMON_NAME", "阿莫西林&克拉维酸", "STANDING_FLAG", "901111",
                "PUBLIC1", "100305", "LIST_DATE", "2026-12-01 08:00:00", "PRE_START_TIME", "2026-12-03 08:00:00");
            // Order 12 has flag 901112 and no planned start. The test expects type T, begin_time
            // taken from LIST_DATE, and out_hos_drug 0.
            TestDb.Insert("HT_ADVICE", "HT_ADVICE_ID", "12", "INHOS_ID", "100", "GM_ADVICE_ID", "D2", "STANDING_FLAG", "901112",
                "PUBLIC1", "100301", "LIST_DATE", "2026-12-02 09:00:00");
            patient.Fill("INHOS_ID = :1", "100");
            orders.Fill("INHOS_ID = :1 ORDER BY HT_ADVICE_ID", "100");
            // AxDtAnalysis is static, so each test replaces the previous test's control with its
            // own fresh one.
            MedicalRiskAnalysis.AxDtAnalysis = control;
        }

        /// <summary>
        /// Cuts one prescription element out of the XML, from its opening tag up to (but not
        /// including) its closing tag. It depends on the id attribute being written in single
        /// quotes. If the id is absent, start is -1 and the second IndexOf throws, which fails the
        /// test.
        /// </summary>
        static string Prescription(string xml, string id)
        {
            int start = xml.IndexOf("<prescription id='" + id + "'");
            return xml.Substring(start, xml.IndexOf("</prescription>", start) - start);
        }

        [Fact]
        public void InitFromTheLoggedOnUserLogsThatUserOnAndOff()
        {
            // Init given only a department takes the doctor from these static User fields.
            User.Code = "D008";
            User.Name = "李医生";
            User.DeptId = "D01";
            User.DeptName = "内科";

            MedicalRiskAnalysis.Init("D01");
            MedicalRiskAnalysis.UserLogon();
            MedicalRiskAnalysis.UserLogoff();

            // UserLogoff reaches the control as UserExit, and UserLogon receives only the user
            // code.
            Assert.Equal(new[] { "UserLogon", "UserExit" }, control.Calls.Select(c => c.Item1));
            Assert.Equal(new object[] { "D008" }, control.Calls[0].Item2);
            Assert.Equal(new[] { "D008", "李医生", "D01", "内科" }, new[] { MedicalRiskAnalysis.CurrentDoctor.UserCode,
                MedicalRiskAnalysis.CurrentDoctor.UserName, MedicalRiskAnalysis.CurrentDoctor.DeptId, MedicalRiskAnalysis.CurrentDoctor.DeptName });
        }

        [Fact]
        public void AnalyzeDrugsSendsTheDiagnosesThePatientAndTheOrders()
        {
            // The bed doctor is user 7 from GM_BED, so D007 is sent as the doctor.
            MedicalRiskAnalysis.Init(Utils.GetBedDoctor("B1"), "D02");

            MedicalRiskAnalysis.AnalyzeDrugs(AnalysisType.OnlySaveData, orders, patient);

            // Single also proves exactly one DrugAnalyze call. Argument 0 is 1 for OnlySaveData.
            // Arguments 2, 4 and 5 carry the diagnoses, person and prescriptions XML; the rest are
            // fixed strings.
            object[] args = control.Calls.Single(c => c.Item1 == "DrugAnalyze").Item2;
            Assert.Equal((short)1, args[0]);
            Assert.Equal(new object[] { "", "", "", "1", "" }, new[] { args[1], args[3], args[6], args[7], args[8] });
            string diagnoses = (string)args[2], person = (string)args[4], prescriptions = (string)args[5];
            Assert.Contains("<icd10 inhos_code='Z100'>", diagnoses);
            Assert.Contains("<case_code>J18.9</case_code>", diagnoses);
            // Parsing the XML is needed because the raw string holds the escaped form of the
            // brackets.
            Assert.Equal("肺炎<待查>", XDocument.Parse(diagnoses).Descendants("case_name").Single().Value);
            Assert.Contains("<birth>19800102</birth>", person);
            Assert.Contains("<zz_doct>D007</zz_doct>", person);
            Assert.Contains("<case_id>P100</case_id>", person);
            // The ampersand in the drug name must also read back unescaped.
            Assert.Equal("阿莫西林&克拉维酸", XDocument.Parse(prescriptions).Descendants("general_name").First().Value);
            Assert.Contains("<job_number>D007</job_number>", prescriptions);
            Assert.Contains("<doctor_type_name>主治医师</doctor_type_name>", prescriptions);
            Assert.Contains("type='L'", Prescription(prescriptions, "11"));
            Assert.Contains("<begin_time>2026-12-03 08:00:00</begin_time>", Prescription(prescriptions, "11"));
            Assert.Contains("<out_hos_drug>1</out_hos_drug>", Prescription(prescriptions, "11"));
            Assert.Contains("type='T'", Prescription(prescriptions, "12"));
            Assert.Contains("<begin_time>2026-12-02 09:00:00</begin_time>", Prescription(prescriptions, "12"));
            Assert.Contains("<out_hos_drug>0</out_hos_drug>", Prescription(prescriptions, "12"));
        }

        [Fact]
        public void SetCurrentPatientAndStopDrugSendTheInpatientNumberInBothForms()
        {
            MedicalRiskAnalysis.Init(Utils.GetBedDoctor("B1"), "D01");

            MedicalRiskAnalysis.SetCurrentPatient(patient);
            MedicalRiskAnalysis.SetCurrentPatient("Z200");
            MedicalRiskAnalysis.StopDrug(patient, orders);
            MedicalRiskAnalysis.StopDrug("Z200", orders);

            // The method names are spelled exactly as the control exposes them. Argument 0 is the
            // inpatient number whether a patient or a string was passed.
            Assert.Equal(new[] { "SetCurrectPatient", "SetCurrectPatient", "DrugStoping", "DrugStoping" }, control.Calls.Select(c => c.Item1));
            Assert.Equal(new[] { "Z100", "Z200", "Z100", "Z200" }, control.Calls.Select(c => c.Item2[0]));
            // StopDrug sends the current time as argument 1; only its date is compared.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(control.Calls[2].Item2[1]).Date);
            // The string form of StopDrug still sends the orders XML as argument 2.
            Assert.Contains("type='T'", Prescription((string)control.Calls[3].Item2[2], "12"));
        }

        [Fact]
        public void ADepartmentThatIsNotSwitchedOnSendsNothingUnlessTheWholeHospitalIs()
        {
            // D09 is not in 704004 and 704003 is 0, so none of the three calls below reach the
            // control.
            MedicalRiskAnalysis.Init(Utils.GetBedDoctor("B1"), "D09");

            MedicalRiskAnalysis.AnalyzeDrugs(AnalysisType.OnlyShowMessage, orders, patient);
            MedicalRiskAnalysis.SetCurrentPatient(patient);
            MedicalRiskAnalysis.StopDrug("Z100", orders);

            Assert.Empty(control.Calls);

            // Only the parameter changes here, without a new Init, yet the next call sends. This
            // shows the switch is read at call time.
            TestDb.Fresh();
            TestDb.Insert("GM_PARAMETER", "ID", "704003", "VALUE", "1");
            MedicalRiskAnalysis.SetCurrentPatient("Z100");

            Assert.Equal("SetCurrectPatient", control.Calls.Single().Item1);
        }
    }
}
