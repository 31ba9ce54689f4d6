using System;
using TalveLia.SMS.APPCMPP2.MyThread;
using TalveLia.SMS.CMPP2;
using System.Threading;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 短信通道
    /// </summary>
    public enum ISMG {CM = 1,CU ,TEL}

    /// <summary>
    /// 消息级别
    /// </summary>
    public enum MsgLevel {Err = 0, Sys, Msg, Debug}
}

namespace TalveLia.SMS.APPCMPP2.MyThread
{
    /// <summary>
    /// 消息事件代理
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="level"></param>
    public delegate void MsgEventDelegate(string msg, MsgLevel level);

    /// <summary>
    /// 执行状态
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="state"></param>
    public delegate void ThreadStateDelegate(Object sender, ThreadState state);
}
