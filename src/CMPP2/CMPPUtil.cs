/*
 * Reads and writes unsigned integers in network (big-endian) order and fixed-width NUL-padded
 * ASCII fields, which the CMPP header and message classes use to build and parse packets.
 */
using System;
using System.IO;
using System.Text;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// 网络字节序的读写和定长字符串
    /// </summary>
    internal static class CMPPUtil
    {
        public static uint ReadUInt32(byte[] data, int offset)
        {
            // Example: bytes 00 00 00 1D give 29.
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }

        public static ulong ReadUInt64(byte[] data, int offset)
        {
            // The first four bytes form the high half. Example: 00 00 00 01 00 00 00 02 gives
            // 0x0000000100000002.
            return (ulong)ReadUInt32(data, offset) << 32 | ReadUInt32(data, offset + 4);
        }

        /// <summary>
        /// 定长的八位组字符串，去掉尾部的0x00
        /// </summary>
        public static string ReadString(byte[] data, int offset, int length)
        {
            // Only trailing NUL bytes are removed; a NUL inside the field is kept. Bytes above
            // 0x7F decode as '?'.
            return Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');
        }

        public static void WriteUInt32(Stream s, uint value)
        {
            s.WriteByte((byte)(value >> 24));
            s.WriteByte((byte)(value >> 16));
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        public static void WriteUInt64(Stream s, ulong value)
        {
            WriteUInt32(s, (uint)(value >> 32));
            WriteUInt32(s, (uint)value);
        }

        /// <summary>
        /// 写定长的八位组字符串，不足补0x00，超长截断
        /// </summary>
        public static void WriteString(Stream s, string value, int length)
        {
            // The array starts zero-filled, which supplies the padding. A null value writes length
            // zero bytes.
            byte[] bytes = new byte[length];
            if (value != null)
            {
                // ASCII encoding turns characters outside 0–127 into '?'.
                byte[] src = Encoding.ASCII.GetBytes(value);
                // Example: "123456789012" written into a 10-byte field keeps only "1234567890".
                Array.Copy(src, bytes, Math.Min(src.Length, length));
            }
            s.Write(bytes, 0, length);
        }
    }
}
