/*
 * Provides a second singleton Guid cache with the same locked check and add behaviour as
 * CheckRepeat, but holding its own set.
 */
namespace TalveLia.SMS.BusinessFactory
{
    /// <summary>
    /// 取待发送数据时的Guid缓存。与CheckRepeat是两个缓存：取数据时先记入这里，
    /// 提交时再查CheckRepeat。
    /// </summary>
    public class DetectionBusiness : CheckRepeat
    {
        private static readonly DetectionBusiness _instance = new DetectionBusiness();

        /// <summary>
        /// new hides the base Instance, so DetectionBusiness.Instance and CheckRepeat.Instance are
        /// different objects with separate sets.
        /// </summary>
        public static new DetectionBusiness Instance
        {
            get { return _instance; }
        }
    }
}
