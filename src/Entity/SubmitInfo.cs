using System;

namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 一条提交到ISMG的短信及其应答
    /// </summary>
    public class SubmitInfo
    {
        public SubmitInfo(MTWaitInfo mtWait, uint seqId, int result)
        {
            MTWait = mtWait;
            SeqID = seqId;
            Result = result;
        }

        public MTWaitInfo MTWait { get; set; }
        /// <summary>CMPP流水号，滑动窗口的键</summary>
        public uint SeqID { get; set; }
        public DateTime SubmitTime { get; set; }
        /// <summary>SUBMIT_RESP的结果，0为成功</summary>
        public int Result { get; set; }
        /// <summary>ISMG返回的Msg_Id</summary>
        public ulong RespMsgID { get; set; }
    }
}
