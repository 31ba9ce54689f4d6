using System;

namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 收到的状态报告
    /// </summary>
    public class ReportInfo
    {
        public ReportInfo(ulong msgId, string stat, bool isDeliver, string doneTime, DateTime time, string mobile)
        {
            MSGID = msgId;
            STAT = stat;
            IS_DELIVER = isDeliver;
            DONE_TIME = doneTime;
            RECV_TIME = time;
            MOBILE_NO = mobile;
        }

        public ulong MSGID { get; set; }
        public string STAT { get; set; }
        public bool IS_DELIVER { get; set; }
        public string DONE_TIME { get; set; }
        public DateTime RECV_TIME { get; set; }
        public string MOBILE_NO { get; set; }
        /// <summary>找不到对应MT记录的重试次数</summary>
        public int UpdateRetry { get; set; }
        /// <summary>写库失败重试次数</summary>
        public int DBRetry { get; set; }
    }
}
