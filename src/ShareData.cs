using System.Threading;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 线程间共享的数据
    /// </summary>
    public static class ShareData
    {
        private static int _seqId;

        /// <summary>
        /// 每次读取返回下一个CMPP流水号（线程安全）
        /// </summary>
        public static uint SeqID
        {
            get { return (uint)Interlocked.Increment(ref _seqId); }
        }

        /// <summary>
        /// 已发送而未收到应答的链路检测次数
        /// </summary>
        public static int ActiveSeq;

        /// <summary>
        /// 当前短信通道
        /// </summary>
        public static ISMG CurrentISMG = ISMG.CM;
    }
}
