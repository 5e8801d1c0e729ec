/*
 * Checks the Utils helpers: fixed-width number formatting, padding and cutting of strings by byte
 * count in the default code page, byte array slicing, enum parsing from code numbers, and two
 * database lookups. Expected byte lengths are measured with Encoding.Default, so results follow
 * the machine's code page.
 */
using System;
using System.Text;
using ValvoDex.HiS.Inhos.Const;
using ValvoDex.HiS.Inhos.DE;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void NumbersArePaddedToFixedWidths()
        {
            // ToStringA gives 10 characters and two decimals, ToStringB gives 16, and ToStringC
            // gives 6 with one decimal, so 3.46 rounds to 3.5.
            Assert.Equal("0000012.30", Utils.ToStringA("12.3"));
            Assert.Equal("0000000000012.30", Utils.ToStringB("12.3"));
            // The minus sign takes the first position and the zeros shrink, keeping the width at
            // 16.
            Assert.Equal("-000000000005.00", Utils.ToStringB("-5"));
            Assert.Equal(16, Utils.ToStringB("-5").Length);
            Assert.Equal("0003.5", Utils.ToStringC("3.46"));
        }

        [Fact]
        public void YbStringPadsAndCutsByBytes()
        {
            // The padding fills up to 10 bytes, not 10 characters, so the number of spaces is 10
            // minus the name's byte count.
            Assert.Equal("张三" + new string(' ', 10 - Encoding.Default.GetByteCount("张三")), Utils.ybString("张三", 10));
            Assert.Equal("ab", Utils.ybString("abcd", 2));
            // A trailing "?" (a cut character in a double-byte code page) becomes a space.
            Assert.Equal("ab ", Utils.ybString("ab?d", 3));
        }

        [Fact]
        public void SubstringAndBtToStrCountBytesAndTurnATrailingQuestionMarkIntoASpace()
        {
            // Start and length are byte counts: skipping the bytes of 张 leaves exactly 李.
            int start = Encoding.Default.GetByteCount("张");
            Assert.Equal("李", Utils.Substring("张李", start, Encoding.Default.GetByteCount("李")));
            // Bytes 1 to 2 of "ax?" give "x?", and the trailing question mark becomes a space.
            Assert.Equal("x ", Utils.Substring("ax?", 1, 2));
            byte[] bytes = Encoding.Default.GetBytes(" ok? ");
            // The first four bytes give " ok?". The trailing question mark becomes a space, and
            // the result is trimmed to "ok".
            Assert.Equal("ok", Utils.BtToStr(bytes, 0, 4));
        }

        [Fact]
        public void GetSubBtCopiesTheRangeAndThrowsPastTheEnd()
        {
            // Start 1 with length 2 copies {2, 3}. On a two-byte array the same range runs past
            // the end and throws instead of clamping.
            Assert.Equal(new byte[] { 2, 3 }, Utils.GetSubBt(new byte[] { 1, 2, 3, 4 }, 1, 2));
            Assert.Throws<IndexOutOfRangeException>(() => Utils.GetSubBt(new byte[] { 1, 2 }, 1, 2));
        }

        [Fact]
        public void ToEnumParsesANumberAndThrowsForOneWithoutMember()
        {
            // 901111 is StandingFlag.LongTerm. 901112 is a number with no member, so the call
            // throws an ArgumentException or a subtype.
            Assert.Equal(StandingFlag.LongTerm, Utils.ToEnum(typeof(StandingFlag), "901111"));
            Assert.ThrowsAny<ArgumentException>(() => Utils.ToEnum(typeof(StandingFlag), "901112"));
        }

        [Fact]
        public void GetBedDoctorFindsTheBedsDoctorOnly()
        {
            TestDb.Fresh();
            TestDb.Insert("GM_USER", "USER_ID", "7", "USER_CODE", "D007", "USER_NAME", "王医生");
            TestDb.Insert("GM_BED", "ID", "B1", "DOCTOR", "7");
            // Bed B2 has no doctor, so the lookup gives an empty GmUser with count 0 and an empty
            // code.
            TestDb.Insert("GM_BED", "ID", "B2");

            GmUserAssert(Utils.GetBedDoctor("B1"), 1, "D007");
            GmUserAssert(Utils.GetBedDoctor("B2"), 0, "");
        }

        static void GmUserAssert(ValvoDex.HiS.DE.GmUser user, int count, string code)
        {
            Assert.Equal(count, user.Count);
            Assert.Equal(code, user.UserCode);
        }

        [Fact]
        public void GetPatientInhosDiagnoseKeepsActive600051DiagnosesOnce()
        {
            TestDb.Fresh();
            TestDb.Insert("HM_PATIENT", "INHOS_ID", "100");
            TestDb.Insert("GM_DIAGNOSE", "DIAGNOSE_ID", "1", "DIAGNOSE_NAME", "肺炎", "ICD10", "J18.9");
            TestDb.Insert("GM_DIAGNOSE", "DIAGNOSE_ID", "2", "DIAGNOSE_NAME", "高血压", "ICD10", "I10");
            TestDb.Insert("GM_DIAGNOSE", "DIAGNOSE_ID", "3", "DIAGNOSE_NAME", "糖尿病", "ICD10", "E11");
            // Diagnosis 1 is listed twice but appears once. Diagnosis 2 is inactive, diagnosis 3
            // has type 600052, and the last row belongs to patient 101, so only diagnosis 1
            // remains.
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "GM_DIAGNOSE_ID", "1", "DIAGNOSE_TYPE", "600051", "STATUS", "1");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "GM_DIAGNOSE_ID", "1", "DIAGNOSE_TYPE", "600051", "STATUS", "1");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "GM_DIAGNOSE_ID", "2", "DIAGNOSE_TYPE", "600051", "STATUS", "0");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "100", "GM_DIAGNOSE_ID", "3", "DIAGNOSE_TYPE", "600052", "STATUS", "1");
            TestDb.Insert("HT_DIAGNOSE", "INHOS_ID", "101", "GM_DIAGNOSE_ID", "2", "DIAGNOSE_TYPE", "600051", "STATUS", "1");
            HmPatient patient = new HmPatient();
            patient.Fill("INHOS_ID = :1", "100");

            var diagnose = Utils.GetPatientInhosDiagnose(patient);

            Assert.Equal(1, diagnose.Count);
            Assert.Equal("J18.9", diagnose.Icd10);
            Assert.Equal("肺炎", diagnose.DiagnoseName);
        }
    }
}
