using log4net;

namespace TalveLia.SMS.DBFactory
{
    /// <summary>
    /// 运行日志，由App.config的log4net节配置
    /// </summary>
    public static class log4netService
    {
        private static readonly ILog _log;

        static log4netService()
        {
            log4net.Config.XmlConfigurator.Configure();
            _log = LogManager.GetLogger("APPCMPP2");
        }

        public static void Debug(string msg)
        {
            _log.Debug(msg);
        }

        public static void Info(string msg)
        {
            _log.Info(msg);
        }

        public static void Error(string msg)
        {
            _log.Error(msg);
        }
    }
}
