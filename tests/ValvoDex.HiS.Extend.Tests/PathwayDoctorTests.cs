/*
 * Tests the clinical pathway client against the SQLite test database. It covers entering a
 * pathway, saving a patient's orders under a pathway type, reading them back as planned orders
 * filled from catalogue tables, variation analysis, and leaving. Before each test, the constructor
 * rebuilds the database with parameter 700413 at 1, one patient with one diagnosis, catalogue rows
 * for a drug, a herb, a surgery item and a lab item, and a frequency. It then sets User.Id and
 * requires InitPathway to succeed. Orders reach SaveClinicalPathway by inserting HT_ADVICE rows
 * with InsertOrder and reloading them through SavedOrders.
 */
using System;
using System.Linq;
using ValvoDex.HiS.Extend.ClinicalPathway;
using ValvoDex.HiS.Inhos.DE;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class PathwayDoctorTests
    {
        /// <summary>
        /// The pathway type is passed unchanged to both save and read, so the read finds what was
        /// saved.
        /// </summary>
        const string Type = "1300001";
        readonly HmPatient patient = new HmPatient();

        public PathwayDoctorTests()
        {
            TestDb.Fresh();
            TestDb.Insert("GM_PARAMETER", "ID", "700413", "VALUE", "1");
            TestDb.Insert("HM_PATIENT", "INHOS_ID", "100", "PATIENT_NO", "P100", "PATIENT_NAME", "张三");
            TestDb.Insert("HT_DIAGNOSE", "HT_DIAGNOSE_ID", "1", "INHOS_ID", "100", "DIAGNOSE_NAME", "胆囊结石", "ICD10", "K80.2");
            TestDb.Insert("GM_PHARM", "PHARM_ID", "D1", "ADVICE_TYPE_CODE", "901001");
            TestDb.Insert("GM_HERBAL", "HERBAL_ID", "H1", "ADVICE_TYPE_CODE", "901002");
            TestDb.Insert("GM_CODE", "CODE", "901007", "NAME", "手术");
            TestDb.Insert("GM_CODE", "CODE", "901004", "NAME", "检验");
            TestDb.Insert("GM_SWATCH_TYPE", "SWATCH_CODE", "S1", "SWATCH_NAME", "血液");
            TestDb.Insert("GM_ADVICE", "ADVICE_ID", "O1", "ADVICE_TYPE_CODE", "901007");
            TestDb.Insert("GM_ADVICE", "ADVICE_ID", "L1", "ADVICE_TYPE_CODE", "901004", "SWATCH_CODE", "S1");
            TestDb.Insert("GM_FREQUENCY", "FREQUENCY_ID", "F1", "FREQUENCY_NAME", "每日两次", "DAYS", "1", "TIMES", "2", "MEMO", "饭后");
            User.Id = "U1";
            patient.Fill("INHOS_ID = :1", "100");
            // InitPathway returns true here only because 700413 is 1, as the last test shows.
            Assert.True(PathwayDoctor.InitPathway());
        }

        /// <summary>
        /// Builds the common columns and appends any extra name/value pairs. The name and type name
        /// are derived from the item and type so the read-back can show where each value came from.
        /// For example, ("2", "H1", "100302") gives 名H1 and 类100302.
        /// </summary>
        static void InsertOrder(string id, string item, string pharmType, params string[] more)
        {
            string[] row = { "HT_ADVICE_ID", id, "INHOS_ID", "100", "GM_ADVICE_ID", item, "ADVICE_NAME", "名" + item, "PHARM_TYPE", pharmType, "PHARM_TYPE_NAME", "类" + pharmType };
            TestDb.Insert("HT_ADVICE", row.Concat(more).ToArray());
        }

        /// <summary>
        /// Ordering by HT_ADVICE_ID makes the position of each planned order follow its id.
        /// </summary>
        HtAdvice SavedOrders()
        {
            HtAdvice advice = new HtAdvice();
            advice.Fill("INHOS_ID = :1 ORDER BY HT_ADVICE_ID", "100");
            return advice;
        }

        [Fact]
        public void APatientEntersSavesOrdersReadsThemBackAndLeaves()
        {
            InsertOrder("1", "D1", "100301", "COMMON_NAME", "阿莫西林", "SPEC", "0.25g", "GROUP_INDEX", "1", "STANDING_FLAG", "901111",
                "STANDING_FLAG_NAME", "长期", "DOSAGE", "0.5", "DOSAGE_UNIT", "g", "INHOS_PRICE", "1.5", "USAGE_CODE", "PO", "USAGE_NAME", "口服",
                "FREQUENCY_CODE", "F1", "FREQUENCY_NAME", "bid", "FREQUENCY_MEMO", "饭后", "PREPARE_NUM", "20", "PREPARE_UNIT", "粒");
            InsertOrder("2", "H1", "100302");
            InsertOrder("3", "O1", "100304", "ADVICE_TYPE_CODE", "901007", "ANAESTHESIA_CODE", "A1", "ANAESTHESIA_NAME", "全麻");
            // The lab order gets a planned start two days from today.
            InsertOrder("4", "L1", "100304", "ADVICE_TYPE_CODE", "901004", "PRE_START_TIME", DateTime.Today.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss"));
            HtDiagnose diagnose = new HtDiagnose();
            diagnose.Fill("INHOS_ID = :1", "100");

            // Before entering, the patient has no pathway id and the call gives an empty string.
            Assert.Equal("", PathwayDoctor.GetPathwayPatientId(patient));
            string pathwayId = PathwayDoctor.RequestEnterClinicalPathway("U1", patient, diagnose);
            Assert.NotEqual("", pathwayId);
            Assert.Equal(pathwayId, PathwayDoctor.GetPathwayPatientId(patient));
            // SaveClinicalPathway returns the number of orders saved, here all 4.
            Assert.Equal(4, PathwayDoctor.SaveClinicalPathway("U1", patient, Type, SavedOrders()));

            HtAdvice planned = PathwayDoctor.RequestClinicalPathwayInfo("U1", patient, Type);

            Assert.Equal(4, planned.Count);
            HtAdvice drug = planned[0];
            Assert.Equal(new[] { "1", "D1", "名D1", "阿莫西林", "0.25g", "1", "901111", "长期", "0.5", "g", "1.5", "100301", "类100301", "PO", "口服", "F1" },
                new[] { drug.HtAdviceId, drug.GmAdviceId, drug.AdviceName, drug.CommonName, drug.Spec, drug.GroupIndex, drug.StandingFlag, drug.StandingFlagName,
                    drug.Dosage, drug.DosageUnit, drug.InhosPrice, drug.PharmType, drug.PharmTypeName, drug.UsageCode, drug.UsageName, drug.FrequencyCode });
            // The frequency name, days, times and memo come from GM_FREQUENCY row F1, not from the
            // order. The order's own name "bid" is replaced by "每日两次".
            Assert.Equal(new[] { "每日两次", "1", "2", "饭后" }, new[] { drug.FrequencyName, drug.Days, drug.Times, drug.FrequencyMemo });
            // The advice type 901001 comes from GM_PHARM. Public1 and Public2 carry the pharm type
            // code and name, and Public3 and Public4 carry the prepare amount and unit.
            // PreStartFlag is empty because this order has no planned start.
            Assert.Equal(new[] { "901001", "西药", "100301", "类100301", "20", "粒", "" },
                new[] { drug.AdviceTypeCode, drug.AdviceTypeName, drug.Public1, drug.Public2, drug.Public3, drug.Public4, drug.PreStartFlag });
            HtAdvice herbal = planned[1];
            // The herb's advice type comes from GM_HERBAL, not GM_PHARM.
            Assert.Equal(new[] { "901002", "草药", "100302", "类100302" }, new[] { herbal.AdviceTypeCode, herbal.AdviceTypeName, herbal.Public1, herbal.Public2 });
            HtAdvice surgery = planned[2];
            // For surgery, the type name comes from GM_CODE, Public1 repeats the anaesthesia code,
            // and Public3, StandingFlag2 and MainOperation get fixed values.
            Assert.Equal(new[] { "901007", "手术", "A1", "A1", "全麻", "1", "1", "主手术" },
                new[] { surgery.AdviceTypeCode, surgery.AdviceTypeName, surgery.Public1, surgery.AnaesthesiaCode, surgery.AnaesthesiaName,
                    surgery.Public3, surgery.StandingFlag2, surgery.MainOperation });
            HtAdvice lab = planned[3];
            // For the lab item, the specimen name comes from GM_SWATCH_TYPE into both Public2 and
            // SwatchName. PreStartFlag is 1 because a planned start exists. PreStartTime is
            // compared in DateTime.ToString() form, which follows the current culture.
            Assert.Equal(new[] { "901004", "检验", "S1", "S1", "血液", "血液", "1", DateTime.Today.AddDays(2).ToString() },
                new[] { lab.AdviceTypeCode, lab.AdviceTypeName, lab.Public1, lab.SwatchCode, lab.Public2, lab.SwatchName, lab.PreStartFlag, lab.PreStartTime });

            // Once the patient has left, a second leave and a variation analysis both return
            // false.
            Assert.True(PathwayDoctor.RequestVariationAnalyze("U1", patient));
            Assert.True(PathwayDoctor.RequestLeaveClinicalPathway("U1", patient));
            Assert.False(PathwayDoctor.RequestLeaveClinicalPathway("U1", patient));
            Assert.False(PathwayDoctor.RequestVariationAnalyze("U1", patient));
        }

        [Fact]
        public void AnOrderInNoCatalogueWarnsAndGivesNull()
        {
            InsertOrder("1", "D1", "100301");
            // X9 is in no catalogue table. The whole read therefore gives null with one warning,
            // even though D1 is known.
            InsertOrder("2", "X9", "100301");
            PathwayDoctor.SaveClinicalPathway("U1", patient, Type, SavedOrders());
            HtAdvice planned = new HtAdvice();

            var warnings = WarningBox.Close(() => planned = PathwayDoctor.RequestClinicalPathwayInfo("U1", patient, Type));

            Assert.Null(planned);
            Assert.Equal(new[] { "没有找到对应的医嘱，请先同步！" }, warnings);
        }

        [Fact]
        public void WithoutSavedOrdersOrDiagnosesNothingIsPlannedOrEntered()
        {
            // Patient 200 has no saved orders and no diagnoses.
            TestDb.Insert("HM_PATIENT", "INHOS_ID", "200");
            HmPatient other = new HmPatient();
            other.Fill("INHOS_ID = :1", "200");
            HtDiagnose none = new HtDiagnose();
            none.Fill("INHOS_ID = :1", "200");

            Assert.Null(PathwayDoctor.RequestClinicalPathwayInfo("U1", other, Type));
            // Entering with no diagnoses gives an empty pathway id.
            Assert.Equal("", PathwayDoctor.RequestEnterClinicalPathway("U1", other, none));
        }

        [Fact]
        public void ThePathwayIsOffUnlessParameter700413Is1()
        {
            TestDb.Fresh();
            TestDb.Insert("GM_PARAMETER", "ID", "700413", "VALUE", "0");

            // With 700413 at 0, the pathway is off.
            Assert.False(PathwayDoctor.InitPathway());
        }
    }
}
