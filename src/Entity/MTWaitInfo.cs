namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 待发送的MT短信
    /// </summary>
    public class MTWaitInfo
    {
        public string Guid { get; set; }
        public string MOBILE_NO { get; set; }
        public string SMS_CONTENT { get; set; }
        public string SERV_CODE { get; set; }
        public string FEE_TYPE { get; set; }
        public string FEE { get; set; }
        public string LONG_SERV_NO { get; set; }
        public string WapURL { get; set; }
        public uint MSG_SUM { get; set; }
        public uint MSG_SUB { get; set; }
    }
}
