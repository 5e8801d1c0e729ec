/*
 * Tests the outpatient MatchTabu checker and the inpatient MatchTabuInhos checker against the
 * database seeded in the constructor. The first test stores VALUE false for two parameter ids and
 * checks that every call then returns and both analyses report NoProblem. The other tests reach
 * the private static XML builders by reflection and check their output with regular expressions.
 * They cover card-type codes, lab and exam orders expanded into fee rows, deleted rows left out,
 * and escaping of special characters.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ValvoDex.HiS.Inhos.DE;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class MatchTabuTests
    {
        public MatchTabuTests()
        {
            // The constructor runs before every test, so each test starts from TestDb.Fresh;
            // Insert takes the table name followed by column and value pairs.
            TestDb.Fresh();
            TestDb.Insert("GM_PARAMETER", "ID", "900017", "VALUE", "false");
            TestDb.Insert("GM_PARAMETER", "ID", "900117", "VALUE", "false");
            TestDb.Insert("HM_PATIENT", "INHOS_ID", "100", "PATIENT_NO", "P100", "ILLCASE_NO", "Z100", "PATIENT_NAME", "张三",
                "GENDER", "男", "BIRTHDAY", "1980-01-02", "BED_NAME", "3床");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "DIAGNOSE_NAME", "肺炎", "ICD10", "J18.9");
            // The & in this name checks escaping: the advice test expects it as &amp; in the XML.
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "DIAGNOSE_NAME", "高血压&糖尿病", "ICD10", "I10");
            // Order 11 has GROUP_INDEX 1 and flag 901111, and order 12 has GROUP_INDEX 0 and a
            // different flag; the advice test expects types L and T and group numbers "1" and "".
            TestDb.Insert("HT_ADVICE", "HT_ADVICE_ID", "11", "INHOS_ID", "100", "GM_ADVICE_ID", "D1", "GROUP_INDEX", "1", "STANDING_FLAG", "901111");
            TestDb.Insert("HT_ADVICE", "HT_ADVICE_ID", "12", "INHOS_ID", "100", "GM_ADVICE_ID", "D2", "GROUP_INDEX", "0", "STANDING_FLAG", "901112");
        }

        /// <summary>
        /// Every column is a string column named from the comma list, and each object[] becomes one
        /// row in column order; rows stay in the Added state until AcceptChanges is called.
        /// </summary>
        static DataTable Table(string columns, params object[][] rows)
        {
            var table = new DataTable();
            foreach (string column in columns.Split(','))
                table.Columns.Add(column);
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        static DataTable Patient(string cardType)
        {
            return Table("PATIENT_NAME,GENDER,BIRTHDAY,PATIENT_NO,PATIENT_CARD_TYPE", new object[] { "张三", "男", "1980-01-02", "P100", cardType });
        }

        static T Entity<T>(string where, string value) where T : ValvoDex.ORM.Entity<T>, new()
        {
            T entity = new T();
            entity.Fill(where, value);
            return entity;
        }

        static string Invoke(Type type, string method, params object[] args)
        {
            // Only non-public static methods are searched, so renaming a builder or changing its
            // visibility makes GetMethod return null and the test fail at run time.
            return (string)type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void SwitchedOffEveryCallReturnsAtOnceAndTheAnalysesFindNoProblem()
        {
            DataTable recipe = Table("ADVICE_TYPE_CODE,GROUP_INDEX", new object[] { "901001", "1" });
            using (var tabu = new MatchTabu("D01", "内科", "D007", "王医生", Patient("910030"), recipe, new DataRow[0]))
            using (var inhos = new MatchTabuInhos("D01", "内科", "D007", "王医生", Entity<HmPatient>("INHOS_ID = :1", "100"),
                Entity<HtAdvice>("INHOS_ID = :1", "100"), Entity<HtDiagnose>("INHOS_ID = :1", "100")))
            {
                // The static calls run in session order, from Start and UserOnline to Close, with
                // the analyses in between.
                MatchTabu.Start();
                MatchTabu.UserOnline("D007");
                tabu.BeginDiagnose();
                MatchTabu.Reset();
                MatchTabu.ShowMedicineKeyPointHint("D1", "阿莫西林");
                Assert.Equal(RecipeAnalyzeResult.NoProblem, tabu.AnalyzeRecipeWithoutSave());
                Assert.Equal(RecipeAnalyzeResult.NoProblem, tabu.AnalyzeRecipeWithSave());
                MatchTabu.Close();

                MatchTabuInhos.Start();
                MatchTabuInhos.UserOnline("D007");
                MatchTabuInhos.Reset();
                Assert.Equal(AdviceAnalyzeResult.NoProblem, inhos.AnalyzeWithoutSave());
                Assert.Equal(AdviceAnalyzeResult.NoProblem, inhos.AnalyzeWithSave());
                MatchTabuInhos.ShowKeyPointHint("D1", "阿莫西林");
                MatchTabuInhos.ReShowKeyPointHint("D1", "阿莫西林");
                MatchTabuInhos.Close();
            }
        }

        [Fact]
        public void PatientCardTypesMapToTheServicesCardCodes()
        {
            // Traced mapping: 910030 gives "0", 910031 "1", 910033 "2", and both 910032 and an
            // empty code give "9".
            Assert.Equal(new[] { "0", "1", "2", "9", "9" },
                new[] { "910030", "910031", "910033", "910032", "" }.Select(code => new MatchTabuPatient(Patient(code)).PatientCardType));
        }

        [Fact]
        public void RecipeXmlExpandsLabAndExamAdvicesIntoTheirFeeRows()
        {
            DataTable recipe = Table("ADVICE_TYPE_CODE,GROUP_INDEX,COMMON_NAME,CT_ADVICE_ID,GM_ADVICE_ID,ADVICE_NAME,DOSAGE,FREQUENCY_ID,EXE_DAYS,DOSAGE_UNIT,USAGE_ID",
                new object[] { "901004", "0", "血常规", "5", "L1", "血常规", "1", "QD", "1", "次", "" },
                new object[] { "901005", "2", "胸片", "6", "E1", "胸片", "1", "QD", "1", "次", "" },
                new object[] { "901001", "3", "阿莫西林&克拉维酸", "", "D1", "阿莫仙", "0.5", "BID", "3", "g", "PO" },
                new object[] { "901001", "4", "已删除", "", "D9", "已删除", "1", "QD", "1", "g", "PO" });
            recipe.AcceptChanges();
            // AcceptChanges first makes Delete mark the fourth row as Deleted while it stays in
            // Rows, so the builder must skip it. Deleting an Added row would remove it outright
            // and the test would prove nothing.
            recipe.Rows[3].Delete();
            // Fee rows join to orders by CT_ADVICE_ID: 5 has two and 6 has one, so the expected
            // output is F01, F02, F03 and then the drug D1, with types jy, jy, jc and yp.
            DataTable fees = Table("CT_ADVICE_ID,ITEM_CODE,ITEM_NAME",
                new object[] { "5", "F01", "白细胞计数" }, new object[] { "5", "F02", "红细胞计数" }, new object[] { "6", "F03", "胸部正位片" });
            // The second diagnosis has no ICD10, and the assertions expect its name, 咳嗽, in its
            // place.
            DataTable diagnoses = Table("ICD10,GM_DIAGNOSE_NAME", new object[] { "J18.9", "肺炎" }, new object[] { "", "咳嗽" });

            string xml = Invoke(typeof(MatchTabu), "GetXmlFormatRecipe2", new MatchTabuDoctor("D007", "王医生"), new MatchTabuDepartment("D01", "内科"),
                new MatchTabuPatient(Patient("910030")), new MatchTabuRecipe(recipe, RecipeType.OutPatient), fees, diagnoses.Select());

            Assert.Equal(new[] { "jy", "jy", "jc", "yp" }, Regex.Matches(xml, "type='(j.|yp)'").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "F01", "F02", "F03", "D1" }, Regex.Matches(xml, "<license_number>(.*)</license_number>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "白细胞计数", "红细胞计数", "胸部正位片", "阿莫仙" }, Regex.Matches(xml, "<medicine_name>(.*)</medicine_name>").Cast<Match>().Select(m => m.Groups[1].Value));
            // GROUP_INDEX 0 gives an empty group number on both fee rows of order 5, while 2 and 3
            // pass through as written.
            Assert.Equal(new[] { "", "", "2", "3" }, Regex.Matches(xml, "<group_number>(.*)</group_number>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "J18.9", "咳嗽" }, Regex.Matches(xml, "<diagnose>(.+)</diagnose>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.DoesNotContain("已删除", xml);
            // The name keeps its & after parsing, so the raw XML must have escaped it, and
            // XDocument.Parse would throw on an unescaped &.
            Assert.Equal("阿莫西林&克拉维酸", XDocument.Parse(xml).Descendants("general_name").Last().Value);

            // Without fee rows the lab and exam orders produce no prescription at all, so only the
            // drug is left.
            string withoutFees = Invoke(typeof(MatchTabu), "GetXmlFormatRecipe2", new MatchTabuDoctor("D007", "王医生"), new MatchTabuDepartment("D01", "内科"),
                new MatchTabuPatient(Patient("910030")), new MatchTabuRecipe(recipe, RecipeType.OutPatient), null, diagnoses.Select());
            Assert.Equal(new[] { "yp" }, Regex.Matches(withoutFees, "type='(j.|yp)'").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void AdviceXmlGivesEachOrderItsOwnTypeAndEachDiagnosisItsOwnCode()
        {
            // ORDER BY puts order 11 before order 12, which fixes the order of the expected L, T
            // and "1", "" values.
            HtAdvice advice = Entity<HtAdvice>("INHOS_ID = :1 ORDER BY HT_ADVICE_ID", "100");

            string xml = AdviceXml(advice);

            Assert.Equal(new[] { "L", "T" }, Regex.Matches(xml, "<prescription id='1' type='(.*)'>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "1", "" }, Regex.Matches(xml, "<group_number>(.*)</group_number>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("<diagnose type='0' name='肺炎'>J18.9</diagnose>", xml);
            Assert.Contains("<diagnose type='0' name='高血压&amp;糖尿病'>I10</diagnose>", xml);
            // Parse throws on malformed XML, so this line asserts that the document is well
            // formed.
            XDocument.Parse(xml);
            Assert.Contains("<inhos_code>Z100</inhos_code>", xml);

            // After AcceptChanges, each Delete marks the row instead of removing it, so the
            // builder must skip every row and produce an empty prescriptions element with CRLF
            // line breaks and a four-space indent.
            advice.EntitySet.AcceptChanges();
            foreach (DataRow row in advice.EntitySet.Rows)
                row.Delete();
            Assert.Contains("    <prescriptions>\r\n    </prescriptions>", AdviceXml(advice));
        }

        static string AdviceXml(HtAdvice advice)
        {
            // Each call loads the patient and diagnoses again, so only the advice argument changes
            // between the two calls.
            return Invoke(typeof(MatchTabuInhos), "GetXmlFormatAdvice", new MatchTabuDoctor("D007", "王医生"), new MatchTabuDepartment("D01", "内科"),
                new MatchTabuPatientInhos(Entity<HmPatient>("INHOS_ID = :1", "100")), new MatchTabuAdviceInhos(advice),
                Entity<HtDiagnose>("INHOS_ID = :1", "100"));
        }
    }
}
