using System.Threading;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// 线程同步事件：NewItemEvent 有新数据（自动复位），ExitThreadEvent 退出（手动复位）。
    /// EventArray 的下标 1 是退出事件。
    /// </summary>
    public class SyncEvents
    {
        private EventWaitHandle _newItemEvent = new AutoResetEvent(false);
        private EventWaitHandle _exitThreadEvent = new ManualResetEvent(false);
        private WaitHandle[] _eventArray;

        public SyncEvents()
        {
            _eventArray = new WaitHandle[] { _newItemEvent, _exitThreadEvent };
        }

        public EventWaitHandle NewItemEvent
        {
            get { return _newItemEvent; }
        }

        public EventWaitHandle ExitThreadEvent
        {
            get { return _exitThreadEvent; }
        }

        public WaitHandle[] EventArray
        {
            get { return _eventArray; }
        }
    }
}
