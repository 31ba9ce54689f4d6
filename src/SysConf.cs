using System;
using System.Configuration;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 系统参数，启动时从 App.config 的 appSettings 读取
    /// </summary>
    public class SysConf
    {
        private static readonly SysConf _instance = new SysConf();

        public static SysConf Instance
        {
            get { return _instance; }
        }

        private SysConf()
        {
            ServerIP = Get("ServerIP");
            ServerPort = Int32.Parse(Get("ServerPort"));
            SPID = Get("SPID");
            PASSWD = Get("PASSWD");
            ProgramID = Get("ProgramID");
            SlidingWindowSize = Int32.Parse(Get("SlidingWindowSize"));
            ReSubmitInterval = Int32.Parse(Get("ReSubmitInterval"));
            ActiveTestInterval = Int32.Parse(Get("ActiveTestInterval"));
            AutoConnection = Boolean.Parse(Get("AutoConnection"));
            CurrentMsgLevel = Int32.Parse(Get("CurrentMsgLevel"));
            MsgListBoxMaxRow = Int32.Parse(Get("MsgListBoxMaxRow"));
        }

        private static string Get(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null) throw new ConfigurationErrorsException("配置文件缺少参数：" + key);
            return value;
        }

        /// <summary>ISMG地址</summary>
        public string ServerIP { get; private set; }
        /// <summary>ISMG端口</summary>
        public int ServerPort { get; private set; }
        /// <summary>SP企业代码</summary>
        public string SPID { get; private set; }
        /// <summary>登录密码</summary>
        public string PASSWD { get; private set; }
        /// <summary>网关编号，取本网关的待发送数据</summary>
        public string ProgramID { get; private set; }
        /// <summary>滑动窗口大小</summary>
        public int SlidingWindowSize { get; private set; }
        /// <summary>超时重发时间（秒）</summary>
        public int ReSubmitInterval { get; private set; }
        /// <summary>链路检测间隔（秒）</summary>
        public int ActiveTestInterval { get; private set; }
        /// <summary>启动时自动连接</summary>
        public bool AutoConnection { get; private set; }
        /// <summary>显示和记录的消息级别</summary>
        public int CurrentMsgLevel { get; private set; }
        /// <summary>消息列表最多显示的行数</summary>
        public int MsgListBoxMaxRow { get; private set; }
    }
}
