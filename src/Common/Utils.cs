/*
 * Formats the current local time for log file names and message lines, and measures elapsed
 * milliseconds by advancing a timestamp that the caller keeps between calls.
 */
using System;

namespace Common
{
    public static class Utils
    {
        /// <summary>
        /// 日志文件名用的日期 yyyyMMdd
        /// </summary>
        public static string GetDate()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }

        /// <summary>
        /// 消息行用的时间
        /// </summary>
        public static string GetDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 返回从 time 到现在的毫秒数，并把 time 设为现在
        /// </summary>
        public static int DateDiffMilliseconds(ref DateTime time)
        {
            DateTime now = DateTime.Now;
            // The cast truncates fractions, so 1500.7 ms gives 1500.
            int ms = (int)(now - time).TotalMilliseconds;
            // Moving time forward makes the next call count only the interval since this one.
            time = now;
            return ms;
        }
    }
}
