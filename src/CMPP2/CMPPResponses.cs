/*
 * Parses CMPP response and deliver packets from complete byte arrays. Each constructor reads the
 * 12-byte header and then reads its fields at fixed offsets, without checking the array length.
 * StateDictionary turns a CONNECT_RESP status into display text.
 */
using System.Text;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// CMPP_CONNECT_RESP：Status 1 · AuthenticatorISMG 16 · Version 1
    /// </summary>
    public class CMPP_CONNECT_RESP
    {
        public CMPP_CONNECT_RESP(byte[] data)
        {
            Header = new MessageHeader(data);
            // Only Status is read, at the first body byte; AuthenticatorISMG and Version are left
            // unread.
            Status = data[12];
        }

        public MessageHeader Header { get; private set; }
        public byte Status { get; private set; }
    }

    /// <summary>
    /// CMPP_SUBMIT_RESP：Msg_Id 8 · Result 1
    /// </summary>
    public class CMPP_SUBMIT_RESP
    {
        public CMPP_SUBMIT_RESP(byte[] data)
        {
            Header = new MessageHeader(data);
            Msg_Id = CMPPUtil.ReadUInt64(data, 12);
            // Result follows the 8-byte Msg_Id, at body offset 8.
            Result = data[20];
        }

        public MessageHeader Header { get; private set; }
        public ulong Msg_Id { get; private set; }
        public byte Result { get; private set; }
    }

    /// <summary>
    /// CMPP_DELIVER：MO上行短信或状态报告
    /// </summary>
    public class CMPP_DELIVER
    {
        public CMPP_DELIVER(byte[] data)
        {
            Header = new MessageHeader(data);
            // Offsets below are relative to the start of the body. Example: Service_Id starts at 8
            // + 21 = 29, right after Msg_Id and Dest_Id.
            int i = MessageHeader.Length;
            Msg_Id = CMPPUtil.ReadUInt64(data, i);
            Dest_Id = CMPPUtil.ReadString(data, i + 8, 21);
            Service_Id = CMPPUtil.ReadString(data, i + 29, 10);
            // Offset 41 skips the TP_pid and TP_udhi bytes at 39 and 40, which are not read.
            Msg_Fmt = data[i + 41];
            Src_terminal_Id = CMPPUtil.ReadString(data, i + 42, 21);
            Registered_Delivery = data[i + 63];
            // Msg_Length is one byte, so the content is at most 255 bytes. If the packet is
            // shorter than this length, Array.Copy throws.
            int length = data[i + 64];
            Report = new byte[length];
            System.Array.Copy(data, i + 65, Report, 0, length);
            // The content is decoded even for a status report; callers needing the report fields
            // parse Report with CMPP_Msg_Content.
            Msg_Content = Decode(Msg_Fmt, Report);
        }

        /// <summary>
        /// 按Msg_Fmt解码：0 ASCII，8 UCS2，15 GBK
        /// </summary>
        private static string Decode(byte fmt, byte[] bytes)
        {
            switch (fmt)
            {
                case 8:
                    return Encoding.BigEndianUnicode.GetString(bytes);
                case 15:
                    return Encoding.GetEncoding(936).GetString(bytes);
                // Format 0 and any unlisted format fall back to ASCII.
                default:
                    return Encoding.ASCII.GetString(bytes);
            }
        }

        public MessageHeader Header { get; private set; }
        public ulong Msg_Id { get; private set; }
        public string Dest_Id { get; private set; }
        public string Service_Id { get; private set; }
        public byte Msg_Fmt { get; private set; }
        public string Src_terminal_Id { get; private set; }
        /// <summary>0：MO上行短信，1：状态报告</summary>
        public byte Registered_Delivery { get; private set; }
        /// <summary>按Msg_Fmt解码的短信内容</summary>
        public string Msg_Content { get; private set; }
        /// <summary>Msg_Content的原始字节（状态报告）</summary>
        public byte[] Report { get; private set; }
    }

    /// <summary>
    /// 状态报告内容：Msg_Id 8 · Stat 7 · Submit_time 10 · Done_time 10 · Dest_terminal_Id 21 · SMSC_sequence 4
    /// </summary>
    public class CMPP_Msg_Content
    {
        public CMPP_Msg_Content(byte[] data)
        {
            Msg_Id = CMPPUtil.ReadUInt64(data, 0);
            Stat = CMPPUtil.ReadString(data, 8, 7);
            // Offset 25 skips Submit_time at bytes 15–24. SMSC_sequence is not read.
            Done_time = CMPPUtil.ReadString(data, 25, 10);
            Dest_terminal_Id = CMPPUtil.ReadString(data, 35, 21);
        }

        public ulong Msg_Id { get; private set; }
        public string Stat { get; private set; }
        public string Done_time { get; private set; }
        public string Dest_terminal_Id { get; private set; }
    }

    /// <summary>
    /// 应答状态的文字说明
    /// </summary>
    public static class StateDictionary
    {
        private static readonly string[] ConnRes = { "连接成功", "消息结构错", "非法源地址", "认证错", "版本太高", "其他错误" };

        public static string ConnResDictionary(byte status)
        {
            // Example: status 3 selects the fourth entry. Any status of 6 or more gets the
            // unknown-error text.
            string text = status < ConnRes.Length ? ConnRes[status] : "未知错误";
            return string.Format("CONNECT_RESP 状态={0}：{1}", status, text);
        }
    }
}
