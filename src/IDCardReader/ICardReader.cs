using System.Data;
using System.Text;
using System.Runtime.InteropServices;

namespace ValvoDex.HiS.Extend.IDCardReader
{
    /// <summary>
    /// 二代身份证阅读器
    /// </summary>
    public static class ICardReader
    {

        #region 与身份证阅读器通讯的Api说明

        /*******************************************************************
    * SDT_OpenPort         打开端口
    * iPortID              端口号
    *******************************************************************/
        [DllImport("sdtapi.dll")]
        static extern int SDT_OpenPort(int iPortID); //1、2、3……：串口1、串口2、串口3……
                                                     //1001、1002、……：USB口1、USB口2、……

        /*******************************************************************
         * SDT_ClosePort           关闭端口
         * iPortID                 端口号
         *******************************************************************/
        [DllImport("sdtapi.dll")]
        static extern int SDT_ClosePort(int iPortID); //关闭之前打开的端口

        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SDT_SelectIDCard(
            int iPort,//端口号
            byte[] pucManaMsg, //[out]卡的物理卡号(8字节字符串型)和逻辑卡号(12字节字符串型)[物理卡号---逻辑卡号]
            int iIfOpen  //是否打开端口,1--自动，0--非自动
            );

        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SDT_StartFindIDCard(
            int iPort,//端口号
            byte[] pucManaInfo,//[out]身份证管理信息。
            int iIfOpen  //是否打开端口,1--自动，0--非自动
            );

        [DllImport("sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SDT_ReadBaseMsg(
            int iPort,//端口号
            byte[] pucCHMsg,    //[out]返回的文字信息缓冲区的地址
            ref uint puiCHMsgLen, //[in/out][in]参数为调用函数前文字信息缓冲区的长度；[out]参数是调用函数后，实际读到的文字信息的长度。
            byte[] pucPHMsg,   //[out]返回的照片信息缓冲区的地址。
            ref uint puiPHMsgLen, //[in/out]参数为调用函数前照片信息缓冲区的长度；打开端口标志，1――打开，0――不打开。
            int iIfOpen //是否打开端口,1--自动，0--非自动
            );

        #endregion

        /// <summary>
        ///读取身份证基本信息
        /// </summary>
        /// <returns></returns>
        public static IdCardInfo ReadIDCard()
        {
            // Fixed buffers are passed to the reader: 256 bytes of text, 3024 bytes of photo data.
            byte[] pucManaMsg = new byte[255];
            byte[] pucManaInfo = new byte[255];
            byte[] pucCHMsg = new byte[256];
            byte[] pucPHMsg = new byte[3024];
            // Both lengths start as the sizes of their buffers.
            uint puiCHMsgLen = (uint)pucCHMsg.Length, puiPHMsgLen = (uint)pucPHMsg.Length;

            // Port 1 with auto-open is used for all three calls; the find step must return 0x9F
            // and the later steps 0x90, or null is returned.
            if (SDT_StartFindIDCard(1, pucManaInfo, 1) != 0x9F) //当前没有卡
                return null;

            if (SDT_SelectIDCard(1, pucManaMsg, 1) != 0x90) // 读卡成功
                return null;

            if (SDT_ReadBaseMsg(1, pucCHMsg, ref puiCHMsgLen, pucPHMsg, ref puiPHMsgLen, 1) != 0x90)
                return null;

            // Text is decoded as UTF-16 over the whole 256-byte buffer, not just the reported
            // length.
            IdCardInfo idCardInfo = new IdCardInfo(Encoding.Unicode.GetString(pucCHMsg));
            idCardInfo._photo = idCardInfo.parsePic(pucPHMsg, (int)puiPHMsgLen);
            return idCardInfo;
        }
    }
}
