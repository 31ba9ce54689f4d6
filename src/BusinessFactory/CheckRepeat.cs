/*
 * Keeps one process-wide set of Guids of submitted messages behind Instance, so a sender can test
 * whether a Guid was already recorded. Every check and add locks the same set, so it can be used
 * from several threads.
 */
using System.Collections.Generic;

namespace TalveLia.SMS.BusinessFactory
{
    /// <summary>
    /// 已提交短信的Guid缓存，用于不重复发送
    /// </summary>
    public class CheckRepeat
    {
        private static readonly CheckRepeat _instance = new CheckRepeat();
        /// <summary>
        /// Nothing in this class removes entries, so the set keeps every Guid added for the life of
        /// the instance.
        /// </summary>
        private readonly HashSet<string> _cache = new HashSet<string>();

        public static CheckRepeat Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Protected rather than private so that DetectionBusiness can derive a second, independent
        /// cache.
        /// </summary>
        protected CheckRepeat()
        {
        }

        /// <summary>
        /// Guid已在缓存中时返回true
        /// </summary>
        public bool checkMessageId(string guid)
        {
            lock (_cache)
            {
                return _cache.Contains(guid);
            }
        }

        public void addSubmitMessageToCache(string guid)
        {
            lock (_cache)
            {
                // HashSet.Add ignores a Guid that is already present.
                _cache.Add(guid);
            }
        }
    }
}
