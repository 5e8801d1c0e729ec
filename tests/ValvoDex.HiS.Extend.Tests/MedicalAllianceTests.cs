/*
 * Tests the card lookup and card reissue transactions against a pipe-separated register file in
 * the temp folder. The constructor runs before every test, rewrites the file with the same two
 * residents and points SKCOMM_REGISTER at it, so a reissue made in one test never carries into the
 * next. Failed lookups show warning boxes, which WarningBox.Close shuts and returns as texts, and
 * give null instead of a result.
 */
using System;
using System.IO;
using ValvoDex.HiS.Extend.MedicalAllianceTrans;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class MedicalAllianceTests
    {
        /// <summary>
        /// One fixed file name is shared by every test; this works because the assembly runs its
        /// tests one at a time.
        /// </summary>
        readonly string register = Path.Combine(Path.GetTempPath(), "skComm-test-register.txt");

        public MedicalAllianceTests()
        {
            // The leading "#" line is a header row. The second resident leaves phone, mobile and
            // address as the last three empty fields, so the row still has all ten columns.
            File.WriteAllText(register,
                "# card|name|gender|certificate type|certificate number|birth|property|phone|mobile|address\n" +
                "C1001|张三|1|01|310101198001020011|19800102|10000000000000011|021-55556666|13900001111|上海市黄浦区某路1号\n" +
                "C1002|李四|2|03|E1234567|19900315|41|||\n");
            Environment.SetEnvironmentVariable("SKCOMM_REGISTER", register);
        }

        [Fact]
        public void QueryPersonalInformationReadsARegisteredResident()
        {
            PersonalInformation info = MedicalAllianceTransaction.QueryPersonalInformation("C1001");

            Assert.Equal(TransactionResultType.Success, info.TransactionResult);
            Assert.Equal("成功", info.GetTransactionResult());
            Assert.Equal("张三", info.Name);
            Assert.Equal(GenderType.Male, info.Gender);
            Assert.Equal("男", info.GetGender());
            Assert.Equal(CertificateType.IDCard, info.CertificateType);
            Assert.Equal("910020", info.GetCertificateType());
            Assert.Equal("310101198001020011", info.CertificateNumber);
            // The birth field is read as year, month and day: 19800102 becomes 2 January 1980.
            Assert.Equal(new DateTime(1980, 1, 2), info.BirthDate);
            // The property field is split into a category, account signs and a region. For
            // "10000000000000011", the category is local insured, the signs are the sixteen
            // characters after the leading 1, and the region is local.
            Assert.Equal(CategoryType.LocalAllKindsOfInsured, info.PatientProperty.TopLevelCategory);
            Assert.Equal("本市各类参保人员", info.PatientProperty.GetTopLevelCategory());
            Assert.Equal("0000000000000011", info.PatientProperty.MedicalAccountSigns);
            Assert.Equal(HealthCareRegionType.Local, info.PatientProperty.HealthCareRegion);
            Assert.Equal("本市", info.PatientProperty.GetHealthCareRegion());
            Assert.Equal("021-55556666", info.PhoneNumber);
            Assert.Equal("13900001111", info.CellphoneNumber);
            Assert.Equal("上海市黄浦区某路1号", info.ContactAddress);
        }

        [Fact]
        public void PatientPropertyOfAResidentFromAbroadCarriesItsRegion()
        {
            PersonalInformation info = MedicalAllianceTransaction.QueryPersonalInformation("C1002");

            // The short property "41" gives the abroad self-paid category, the region Others and
            // empty account signs.
            Assert.Equal(CategoryType.AboardAtOnesOwnExpenses, info.PatientProperty.TopLevelCategory);
            Assert.Equal(HealthCareRegionType.Others, info.PatientProperty.HealthCareRegion);
            Assert.Equal("", info.PatientProperty.MedicalAccountSigns);
            Assert.Equal("女", info.GetGender());
            Assert.Equal("", info.ContactAddress);
        }

        [Fact]
        public void ReissueMovesTheResidentToTheNewCard()
        {
            // After a successful reissue, the resident is found under the new card and no longer
            // under the old one.
            MACardReissue reissue = MedicalAllianceTransaction.QueryMACardReissueInfo("C1001", "C2001");

            Assert.Equal(TransactionResultType.Success, reissue.TransResult);
            Assert.Equal(CauseForFailureType.ReissueSuccess, reissue.CauseForFailure);
            Assert.Equal("张三", MedicalAllianceTransaction.QueryPersonalInformation("C2001").Name);
            Assert.Equal(new[] { "医联信息中心无此病人信息" },
                WarningBox.Close(() => Assert.Null(MedicalAllianceTransaction.QueryPersonalInformation("C1001"))));
        }

        [Fact]
        public void ReissueFailsForAnUnknownOldCardOrAKnownNewCard()
        {
            // Reissue fails when the old card is not registered; the enum member for this case is
            // named OldCardIsInCenter.
            MACardReissue unknownOld = MedicalAllianceTransaction.QueryMACardReissueInfo("C9999", "C2001");
            // Reissue also fails when the new card already belongs to another resident, here
            // C1002.
            MACardReissue knownNew = MedicalAllianceTransaction.QueryMACardReissueInfo("C1001", "C1002");

            Assert.Equal(TransactionResultType.Failure, unknownOld.TransResult);
            Assert.Equal(CauseForFailureType.OldCardIsInCenter, unknownOld.CauseForFailure);
            Assert.Equal(TransactionResultType.Failure, knownNew.TransResult);
            Assert.Equal(CauseForFailureType.NewCardAlreadyExistInCenter, knownNew.CauseForFailure);
        }

        [Fact]
        public void AnUnregisteredCardOrARequestTheCentreCannotReadWarnsAndGivesNull()
        {
            var warnings = WarningBox.Close(() =>
            {
                Assert.Null(MedicalAllianceTransaction.QueryPersonalInformation("C0000"));
                // A 70-character card number is a request the centre cannot read. Both the query
                // and the reissue show the same warning text for it.
                Assert.Null(MedicalAllianceTransaction.QueryPersonalInformation(new string('9', 70)));
                Assert.Null(MedicalAllianceTransaction.QueryMACardReissueInfo(new string('9', 70), "C2001"));
            });

            Assert.Equal(new[] { "医联信息中心无此病人信息", "无法识别的请求", "无法识别的请求" }, warnings);
            // The failed calls above leave the register unchanged, so C1001 still resolves.
            Assert.Equal("张三", MedicalAllianceTransaction.QueryPersonalInformation("C1001").Name);
        }
    }
}
