using TalveLia.SMS.CMPP2;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    /// <summary>
    /// 使用CMPP客户端的线程基类
    /// </summary>
    public abstract class CMPPThreadBase : ThreadBase
    {
        protected CMPPClient _cmppClient;

        public CMPPThreadBase(CMPPClient cmppClient, SyncEvents syncEvents)
            : base(syncEvents)
        {
            if (cmppClient == null) throw new System.Exception("cmppClient参数不能为空！");
            _cmppClient = cmppClient;
        }
    }
}
