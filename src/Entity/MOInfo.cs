using System;
using TalveLia.SMS.APPCMPP2;

namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 收到的MO上行短信
    /// </summary>
    public class MOInfo
    {
        public MOInfo(string guid, ulong msgId, DateTime time, string destId, string serviceId, string mobile,
            ISMG ismg, string content, string remark, string programId)
        {
            Guid = guid;
            MSGID = msgId;
            RECV_TIME = time;
            LONG_SERV_NO = destId;
            SERV_CODE = serviceId;
            MOBILE_NO = mobile;
            ISMG = ismg;
            SMS_CONTENT = content;
            REMARK = remark;
            PROGRAM_ID = programId;
        }

        public string Guid { get; set; }
        public ulong MSGID { get; set; }
        public DateTime RECV_TIME { get; set; }
        public string LONG_SERV_NO { get; set; }
        public string SERV_CODE { get; set; }
        public string MOBILE_NO { get; set; }
        public ISMG ISMG { get; set; }
        public string SMS_CONTENT { get; set; }
        public string REMARK { get; set; }
        public string PROGRAM_ID { get; set; }
        /// <summary>写库失败重试次数</summary>
        public int DBRetry { get; set; }
    }
}
