/*
 * Decodes the fixed-width text block and photo data read from an ID card into readable fields. The
 * IdCardInfo constructor slices the text at fixed offsets, turns the sex digit into a label, looks
 * up the nation code in NationCode and reformats dates with TimeTrans. parsePic writes the photo
 * bytes to a file in the working directory, has the native WltRS library convert it and loads the
 * resulting bitmap. NationCode holds a static 58-row code-to-name table filled once by its static
 * constructor.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;

namespace ValvoDex.HiS.Extend.IDCardReader
{
    public class IdCardInfo
    {
        /// <summary>
        /// Read-only views of fields filled by the constructor; Photo returns _photo, which the
        /// constructor does not set.
        /// </summary>
        public string Name { get { return _name; } }
        public string Sex { get { return _sex; } }
        public string Nation { get { return _nation; } }
        public string Birth { get { return _birth; } }
        public string Address { get { return _address; } }
        public string Id { get { return _id; } }
        public string Issue { get { return _issue; } }
        public string ExpireFrom { get { return _expireFrom; } }
        public string ExpireTo { get { return _expireTo; } }
        public Image Photo { get { return _photo; } }



        string _name;
        string _sex;
        string _nation;
        string _birth;
        string _address;
        string _id;
        string _issue;
        string _expireFrom;
        string _expireTo;
        internal Image _photo;


        /// <summary>
        /// 身份资料解码
        /// </summary>
        /// <param name="idCardText"></param>
        internal IdCardInfo(string idCardText)
        {
            // Character layout: name 0-14, sex 15, nation 16-17, birth 18-25, address 26-60, ID
            // number 61-78, issuing office 79-93, validity start 94-101, validity end 102-109. The
            // text must hold at least 110 characters or Substring throws
            // ArgumentOutOfRangeException; each field is trimmed of padding.
            _name = idCardText.Substring(0, 15).Trim();
            string sextemp = idCardText.Substring(15, 1).Trim();
            // Only 1 and 2 give the male and female labels; any other character, a blank included,
            // gives the unknown label.
            if ("1".Equals(sextemp))
            {
                _sex = "男";
            }
            else if ("2".Equals(sextemp))
            {
                _sex = "女";
            }
            else
            {
                _sex = "未知";
            }
            _nation = NationCode.getDesc(idCardText.Substring(16, 2).Trim());

            _birth = TimeTrans(idCardText.Substring(18, 8).Trim());
            _address = idCardText.Substring(26, 35).Trim();
            _id = idCardText.Substring(61, 18).Trim();
            _issue = idCardText.Substring(79, 15).Trim();
            _expireFrom = TimeTrans(idCardText.Substring(94, 8).Trim());
            // The raw eight characters are kept: when the trimmed value is shorter than eight and
            // TimeTrans throws, they are stored unchanged instead of a date.
            string expireToTemp = idCardText.Substring(102, 8);
            try
            {
                _expireTo = TimeTrans(expireToTemp.Trim());
            }
            catch
            {
                _expireTo = expireToTemp;
            }

        }

        /// <summary>
        /// 转换时间格式，如20001020 -->　2000－10－20
        /// </summary>
        /// <param name="stime"></param>
        /// <returns></returns>
        private static string TimeTrans(string stime)
        {
            // Needs at least eight characters: 20001020 returns 2000-10-20. A shorter string
            // throws ArgumentOutOfRangeException, and only the validity-end field catches it.
            return stime.Substring(0, 4) + "-" +
                   stime.Substring(4, 2) + "-" +
                   stime.Substring(6, 2);
        }


        /// <summary>
        /// Native converter taking the photo file name and an int mode; its return code decides
        /// parsePic's result.
        /// </summary>
        [DllImport("WltRS.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetBmp")]
        private static extern int GetBmp(string Wlt_File, int intf);
        /// <summary>
        /// 解码照片数据
        /// </summary>
        /// <param name="wltbuf"></param>
        /// <returns></returns>
        public Image parsePic(byte[] wltbuf, int size)
        {
            //检查文件是否存在，如果存在则删除
            FileInfo info = new FileInfo("xp.txt");
            if (info.Exists)
            {
                // Attributes are reset to Normal before Delete so that a read-only leftover can
                // still be removed.
                info.Attributes = FileAttributes.Normal;
                info.Delete();
            }
            info = new FileInfo("xp.bmp");
            if (info.Exists)
            {
                info.Attributes = FileAttributes.Normal;
                info.Delete();
            }
            info = new FileInfo("xp.wlt");
            if (info.Exists)
            {
                info.Attributes = FileAttributes.Normal;
                info.Delete();
            }


            //创建文件
            FileStream stream = info.Create();

            //写入解码数据
            stream.Write(wltbuf, 0, size);
            //关闭流
            stream.Close();

            //WLT照片文件转换为BMP照片文件
            switch (GetBmp("xp.wlt", 1))
            {
                // Only return code 1 yields an image; every other code, listed or not, gives null.
                case -6:
                    return null;
                case -5:
                    return null;
                case -4:
                    return null;
                case -3:
                    return null;
                case -2:
                    return null;
                case -1:
                    return null;
                case 0:
                    return null;
                case 1:
                    // The bitmap is read fully into memory first, so xp.bmp is not held open and
                    // the next call can delete it.
                    return Image.FromStream(new MemoryStream(File.ReadAllBytes("xp.bmp")));
                default:
                    return null;
            }
        }
    }

    internal class NationCode
    {
        /// <summary>
        /// Code and name pairs, 58 rows, set once by the static constructor and not changed
        /// afterwards.
        /// </summary>
        private static string[,] ncode;

        static NationCode()
        {
            string[,] tcode = new string[58, 2];
            tcode[0, 0] = "01";
            tcode[0, 1] = "汉";
            tcode[1, 0] = "02";
            tcode[1, 1] = "蒙古";
            tcode[2, 0] = "03";
            tcode[2, 1] = "回";
            tcode[3, 0] = "04";
            tcode[3, 1] = "藏";
            tcode[4, 0] = "05";
            tcode[4, 1] = "维吾尔";
            tcode[5, 0] = "06";
            tcode[5, 1] = "苗";
            tcode[6, 0] = "07";
            tcode[6, 1] = "彝";
            tcode[7, 0] = "08";
            tcode[7, 1] = "壮";
            tcode[8, 0] = "09";
            tcode[8, 1] = "布依";
            tcode[9, 0] = "10";
            tcode[9, 1] = "朝鲜";
            tcode[10, 0] = "11";
            tcode[10, 1] = "满";
            tcode[11, 0] = "12";
            tcode[11, 1] = "侗";
            tcode[12, 0] = "13";
            tcode[12, 1] = "瑶";
            tcode[13, 0] = "14";
            tcode[13, 1] = "白";
            tcode[14, 0] = "15";
            tcode[14, 1] = "土家";
            tcode[15, 0] = "16";
            tcode[15, 1] = "哈尼";
            tcode[16, 0] = "17";
            tcode[16, 1] = "哈萨克";
            tcode[17, 0] = "18";
            tcode[17, 1] = "傣";
            tcode[18, 0] = "19";
            tcode[18, 1] = "黎";
            tcode[19, 0] = "20";
            tcode[19, 1] = "傈僳";
            tcode[20, 0] = "21";
            tcode[20, 1] = "佤";
            tcode[21, 0] = "22";
            tcode[21, 1] = "畲";
            tcode[22, 0] = "23";
            tcode[22, 1] = "高山";
            tcode[23, 0] = "24";
            tcode[23, 1] = "拉祜";
            tcode[24, 0] = "25";
            tcode[24, 1] = "水";
            tcode[25, 0] = "26";
            tcode[25, 1] = "东乡";
            tcode[26, 0] = "27";
            tcode[26, 1] = "纳西";
            tcode[27, 0] = "28";
            tcode[27, 1] = "景颇";
            tcode[28, 0] = "29";
            tcode[28, 1] = "柯尔克孜";
            tcode[29, 0] = "30";
            tcode[29, 1] = "土";
            tcode[30, 0] = "31";
            tcode[30, 1] = "达斡尔";
            tcode[31, 0] = "32";
            tcode[31, 1] = "仫佬";
            tcode[32, 0] = "33";
            tcode[32, 1] = "羌";
            tcode[33, 0] = "34";
            tcode[33, 1] = "布朗";
            tcode[34, 0] = "35";
            tcode[34, 1] = "撒拉";
            tcode[35, 0] = "36";
            tcode[35, 1] = "毛难";
            tcode[36, 0] = "37";
            tcode[36, 1] = "仡佬";
            tcode[37, 0] = "38";
            tcode[37, 1] = "锡伯";
            tcode[38, 0] = "39";
            tcode[38, 1] = "阿昌";
            tcode[39, 0] = "40";
            tcode[39, 1] = "普米";
            tcode[40, 0] = "41";
            tcode[40, 1] = "塔吉克";
            tcode[41, 0] = "42";
            tcode[41, 1] = "怒";
            tcode[42, 0] = "43";
            tcode[42, 1] = "乌孜别克";
            tcode[43, 0] = "44";
            tcode[43, 1] = "俄罗斯";
            tcode[44, 0] = "45";
            tcode[44, 1] = "鄂温克";
            tcode[45, 0] = "46";
            tcode[45, 1] = "崩龙";
            tcode[46, 0] = "47";
            tcode[46, 1] = "保安";
            tcode[47, 0] = "48";
            tcode[47, 1] = "裕固";
            tcode[48, 0] = "49";
            tcode[48, 1] = "京";
            tcode[49, 0] = "50";
            tcode[49, 1] = "塔塔尔";
            tcode[50, 0] = "51";
            tcode[50, 1] = "独龙";
            tcode[51, 0] = "52";
            tcode[51, 1] = "鄂伦春";
            tcode[52, 0] = "53";
            tcode[52, 1] = "赫哲";
            tcode[53, 0] = "54";
            tcode[53, 1] = "门巴";
            tcode[54, 0] = "55";
            tcode[54, 1] = "珞巴";
            tcode[55, 0] = "56";
            tcode[55, 1] = "基诺";
            tcode[56, 0] = "57";
            tcode[56, 1] = "其他";
            tcode[57, 0] = "58";
            tcode[57, 1] = "外国血统";

            ncode = tcode;
        }

        /// <summary>
        /// Parses the code as an integer and returns the name in row code minus one, so 03 gives
        /// row 2. Null, empty, unparsable or outside 1-58 codes fall back to 57, which is row 56.
        /// </summary>
        public static string getDesc(string code)
        {

            int nindex = 57;
            if (code != null && code.Length > 0)
            {
                try
                {
                    nindex = int.Parse(code);
                }
                catch (Exception) { }
            }
            if (nindex < 1 || nindex > ncode.GetLength(0))
                nindex = 57;
            return ncode[nindex - 1, 1];
        }
    }
}
