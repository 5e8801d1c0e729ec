/*
 * Builds a new SQLite sample database, sets the logged-in user, then calls each library feature
 * once for inpatient 100 and prints what comes back. The database step must come first, because
 * every entity Fill below goes through the same HiS connection string. The static User must be set
 * before the risk-analysis, pathway and compatibility calls, which are passed its id, code and
 * department. The patient, orders and diagnoses are loaded once and then shared by the risk
 * analysis, the pathway calls and the drug-compatibility check.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using ValvoDex.HiS.Extend;
using ValvoDex.HiS.Extend.ClinicalPathway;
using ValvoDex.HiS.Extend.DtMedicalRiskAnalysis;
using ValvoDex.HiS.Extend.IDCardReader;
using ValvoDex.HiS.Extend.MedicalAllianceTrans;
using ValvoDex.HiS.Inhos.DE;

namespace ValvoDex.HiS.Extend.Example
{
    /// <summary>
    /// Uses the library as a workstation program would, on the sample data beside it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The sample database: db/schema.sql and data/sample-data.sql, made anew at each start.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "his.db"));
            // Both scripts are joined into one command text and read from the current directory,
            // while the deleted file is in the base directory, so the two agree only when the
            // program runs from its own folder.
            using (var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["HiS"].ConnectionString))
            using (var command = new SqliteCommand(File.ReadAllText("schema.sql") + File.ReadAllText("sample-data.sql"), connection))
            {
                connection.Open();
                // The using blocks close this connection before any library call opens its own.
                command.ExecuteNonQuery();
            }

            // User is process-wide state: DeptId goes to MedicalRiskAnalysis.Init, Id to every
            // pathway call, and Code, Name and the department to MatchTabuInhos.
            User.Id = "U7";
            User.Code = "D007";
            User.Name = "王医生";
            User.DeptId = "D01";
            User.DeptName = "内科";

            // Coded fields of the result are printed through its helper methods (GetGender,
            // GetCertificateType, the patient-property category and region) rather than as raw
            // values.
            PersonalInformation person = MedicalAllianceTransaction.QueryPersonalInformation("C1001");
            Console.WriteLine("Card centre, C1001: {0}, {1}, {2} {3}, born {4:yyyy-MM-dd}, {5}, {6}, {7}, {8}, {9}", person.Name, person.GetGender(),
                person.GetCertificateType(), person.CertificateNumber, person.BirthDate, person.PatientProperty.GetTopLevelCategory(),
                person.PatientProperty.GetHealthCareRegion(), person.PhoneNumber, person.CellphoneNumber, person.ContactAddress);
            MACardReissue reissue = MedicalAllianceTransaction.QueryMACardReissueInfo("C1001", "C2001");
            Console.WriteLine("Card reissue C1001 -> C2001: {0}, {1}", reissue.TransResult, reissue.CauseForFailure);

            // The tests show ReadIDCard returning null when no card is present, and the next line
            // reads card and card.Photo directly, so this step needs a card on the reader.
            IdCardInfo card = ICardReader.ReadIDCard();
            Console.WriteLine("ID card: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7} to {8}, photo {9}x{10}", card.Name, card.Sex, card.Nation, card.Birth,
                card.Address, card.Id, card.Issue, card.ExpireFrom, card.ExpireTo, card.Photo.Width, card.Photo.Height);

            HmPatient patient = new HmPatient();
            // Each Fill binds "100" to :1; the order query can carry ORDER BY inside its condition
            // because Fill pastes that text after WHERE.
            patient.Fill("INHOS_ID = :1", "100");
            HtAdvice advice = new HtAdvice();
            advice.Fill("INHOS_ID = :1 ORDER BY HT_ADVICE_ID", "100");
            HtDiagnose diagnose = new HtDiagnose();
            diagnose.Fill("INHOS_ID = :1", "100");
            Console.WriteLine("Inpatient {0} {1}: {2} orders, {3} diagnoses", patient.IllcaseNo, patient.PatientName, advice.Count, diagnose.Count);

            // The control records every call made on it in Calls, so the print after the session
            // lists, in order, which of its methods the MedicalRiskAnalysis calls reached.
            var control = new DtMediriskCtrl.DtAnalyze();
            MedicalRiskAnalysis.AxDtAnalysis = control;
            // The session runs in this order: Init with the department, logon, drug analysis,
            // current patient, stop, and logoff last.
            MedicalRiskAnalysis.Init(User.DeptId);
            MedicalRiskAnalysis.UserLogon();
            MedicalRiskAnalysis.AnalyzeDrugs(AnalysisType.OnlyShowMessage, advice, patient);
            MedicalRiskAnalysis.SetCurrentPatient(patient);
            MedicalRiskAnalysis.StopDrug(patient, advice);
            MedicalRiskAnalysis.UserLogoff();
            Console.WriteLine("Risk analysis, the control received: {0}", string.Join(", ", control.Calls.Select(c => c.Item1)));

            Console.WriteLine("Pathway init: {0}", PathwayDoctor.InitPathway());
            Console.WriteLine("Pathway patient id: '{0}'", PathwayDoctor.GetPathwayPatientId(patient));
            Console.WriteLine("Enter pathway: '{0}'", PathwayDoctor.RequestEnterClinicalPathway(User.Id, patient, diagnose));
            // The request type is the integer value of PathwayType.Advice as text, and the same
            // value is used both to save the orders and to read the planned ones back.
            string requestType = ((int)PathwayDoctor.PathwayType.Advice).ToString();
            Console.WriteLine("Orders saved: {0}", PathwayDoctor.SaveClinicalPathway(User.Id, patient, requestType, advice));
            HtAdvice planned = PathwayDoctor.RequestClinicalPathwayInfo(User.Id, patient, requestType);
            // planned[i] moves the entity's current row to i and returns the same object, so each
            // Select step reads row i's columns before the next index moves it on.
            Console.WriteLine("Planned orders: {0}", string.Join(", ", Enumerable.Range(0, planned.Count).Select(i => planned[i].AdviceName + " " + planned[i].AdviceTypeName)));
            Console.WriteLine("Variation analysis: {0}", PathwayDoctor.RequestVariationAnalyze(User.Id, patient));
            Console.WriteLine("Leave pathway: {0}", PathwayDoctor.RequestLeaveClinicalPathway(User.Id, patient));

            // The checker takes the User fields and the three entities loaded above, and the using
            // block disposes it.
            using (var tabu = new MatchTabuInhos(User.DeptId, User.DeptName, User.Code, User.Name, patient, advice, diagnose))
            {
                Console.WriteLine("Drug-compatibility check (switched off): {0}", tabu.AnalyzeWithoutSave());
            }
        }
    }
}
