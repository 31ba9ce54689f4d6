/*
 * Defines CMPP command ids and the 12-byte header of Total_Length, Command_Id and Sequence_Id, in
 * big-endian form both for outgoing packets (ToBytes) and incoming ones (the byte-array
 * constructor). MessageEventArgs splits a received packet into that header and the remaining body.
 */
using System;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// CMPP命令字
    /// </summary>
    public enum CMPP_Command_Id : uint
    {
        /// <summary>
        /// Each response id is its request id with the high bit set.
        /// </summary>
        CMPP_CONNECT = 0x00000001,
        CMPP_CONNECT_RESP = 0x80000001,
        CMPP_TERMINATE = 0x00000002,
        CMPP_TERMINATE_RESP = 0x80000002,
        CMPP_SUBMIT = 0x00000004,
        CMPP_SUBMIT_RESP = 0x80000004,
        CMPP_DELIVER = 0x00000005,
        CMPP_DELIVER_RESP = 0x80000005,
        CMPP_ACTIVE_TEST = 0x00000008,
        CMPP_ACTIVE_TEST_RESP = 0x80000008
    }

    /// <summary>
    /// 消息头（12字节）
    /// </summary>
    public class MessageHeader
    {
        public const int Length = 12;

        public MessageHeader(uint totalLength, CMPP_Command_Id commandId, uint sequenceId)
        {
            Total_Length = totalLength;
            Command_Id = commandId;
            Sequence_Id = sequenceId;
        }

        public MessageHeader(byte[] data)
        {
            Total_Length = CMPPUtil.ReadUInt32(data, 0);
            // The value is cast without validation, so an unknown id becomes an undefined enum
            // value instead of an error.
            Command_Id = (CMPP_Command_Id)CMPPUtil.ReadUInt32(data, 4);
            Sequence_Id = CMPPUtil.ReadUInt32(data, 8);
        }

        public uint Total_Length { get; private set; }
        public CMPP_Command_Id Command_Id { get; private set; }
        public uint Sequence_Id { get; private set; }

        public byte[] ToBytes()
        {
            // The result is always 12 bytes: three 4-byte fields in order.
            System.IO.MemoryStream s = new System.IO.MemoryStream(Length);
            CMPPUtil.WriteUInt32(s, Total_Length);
            CMPPUtil.WriteUInt32(s, (uint)Command_Id);
            CMPPUtil.WriteUInt32(s, Sequence_Id);
            return s.ToArray();
        }
    }

    /// <summary>
    /// 收到的一个完整数据包：消息头和消息体
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(byte[] data)
        {
            Header = new MessageHeader(data);
            // A packet shorter than 12 bytes gives a negative size, and the allocation throws.
            BodyData = new byte[data.Length - MessageHeader.Length];
            Array.Copy(data, MessageHeader.Length, BodyData, 0, BodyData.Length);
        }

        public MessageHeader Header { get; private set; }
        public byte[] BodyData { get; private set; }
    }
}
