/*
 * Tests ICardReader.ReadIDCard by pointing SDTAPI_CARD at a key=value text file in the temp folder
 * and checking each field that comes back. The tests expect sex and nation codes decoded to text,
 * yyyyMMdd dates given dashes, the photo loaded as an image, and null when the card file is
 * absent.
 */
using System;
using System.IO;
using ValvoDex.HiS.Extend.IDCardReader;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    public class IdCardReaderTests
    {
        readonly string card = Path.Combine(Path.GetTempPath(), "sdtapi-test-card.txt");

        public IdCardReaderTests()
        {
            // xUnit constructs the class again for each test, so every test sets the same
            // process-wide path before it runs.
            Environment.SetEnvironmentVariable("SDTAPI_CARD", card);
            // Each card written by PutCard names this photo file by its bare file name.
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "sdtapi-test-photo.wlt"), new byte[1024]);
        }

        void PutCard(string sex, string nation, string validTo)
        {
            // Only sex, nation and the valid-to date change between tests; the rest is fixed, so
            // the expected values in the first test apply to every card.
            File.WriteAllText(card, "name=张三\nsex=" + sex + "\nnation=" + nation + "\nbirth=19800102\n" +
                "address=上海市黄浦区某路1号\nid=310101198001020011\nissuer=上海市公安局黄浦分局\n" +
                "from=20150101\nto=" + validTo + "\nphoto=sdtapi-test-photo.wlt\n");
        }

        [Fact]
        public void ReadIDCardReadsEveryFieldAndThePhoto()
        {
            PutCard("1", "01", "20350101");

            IdCardInfo info = ICardReader.ReadIDCard();

            Assert.Equal("张三", info.Name);
            Assert.Equal("男", info.Sex);
            Assert.Equal("汉", info.Nation);
            Assert.Equal("1980-01-02", info.Birth);
            Assert.Equal("上海市黄浦区某路1号", info.Address);
            Assert.Equal("310101198001020011", info.Id);
            Assert.Equal("上海市公安局黄浦分局", info.Issue);
            Assert.Equal("2015-01-01", info.ExpireFrom);
            Assert.Equal("2035-01-01", info.ExpireTo);
            Assert.NotNull(info.Photo);
            Assert.Equal(102, info.Photo.Width);
        }

        [Fact]
        public void SexNationAndALongTermValidToAreDecoded()
        {
            // The assertions trace these cases: sex 2 gives 女 and 9 gives 未知; nation 03 gives 回,
            // while an empty code and 97 both give 其他; a valid-to of 长期 is kept, apart from
            // trailing spaces, which TrimEnd allows.
            PutCard("2", "03", "长期");
            IdCardInfo female = ICardReader.ReadIDCard();
            PutCard("9", "", "长期");
            IdCardInfo unknown = ICardReader.ReadIDCard();
            PutCard("1", "97", "长期");
            IdCardInfo other = ICardReader.ReadIDCard();

            Assert.Equal("女", female.Sex);
            Assert.Equal("回", female.Nation);
            Assert.Equal("长期", female.ExpireTo.TrimEnd());
            Assert.Equal("未知", unknown.Sex);
            Assert.Equal("其他", unknown.Nation);
            Assert.Equal("其他", other.Nation);
        }

        [Fact]
        public void NoCardOnTheReaderGivesNull()
        {
            // With no card file, the reader reports that no card is present.
            File.Delete(card);

            Assert.Null(ICardReader.ReadIDCard());
        }
    }
}
