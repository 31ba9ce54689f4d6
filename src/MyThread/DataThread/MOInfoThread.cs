/*
 * Stores uplink MO messages queued by the receiver. Whenever an event of EventArray other than
 * index 1 fires, Run takes the suspend lock and dequeues until the queue is empty, writing each
 * item with MOBusiness.AddMOInfo. A failed write is re-enqueued with DBRetry raised and a 1-second
 * pause, so it is retried later in the same drain, after any items ahead of it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2.MyThread.DataThread
{
    public class MOInfoThread : ThreadBase
    {
        private Queue<MOInfo> _moinfoQueue;
        private SyncEvents _moinfoEvents;
        public MOInfoThread(SyncEvents syncEvents, Queue<MOInfo> moinfoQueue)
            : base(syncEvents)
        {
            if (moinfoQueue == null) throw new Exception("MOInfoThread参数不能为空！");
            _moinfoQueue = moinfoQueue;
        }

        private void DealData(MOInfo moinfo)
        {
            try
            {
                MOBusiness.AddMOInfo(moinfo);
            }
            catch (Exception ex)
            {
                string msg = string.Format("记录MO数据错误:{0}", ex.Message);
                //重试
                if (moinfo.DBRetry < 11)
                {
                    moinfo.DBRetry++;
                    _moinfoData = moinfo;
                    Thread.Sleep(1000);
                }
                else
                {
                    msg = string.Format("记录MO数据错误:{0}, 操过最大操作次数，放弃数据", ex.Message);
                }

                OnMsg(msg, MsgLevel.Err);
            }
        }

        protected override void Run()
        {
            MOInfo moinfo = null;

            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)
            {
                lock (_syncSuspendLogLockObject)
                {
                    while ((moinfo = _moinfoData) != null)
                    {
                        DealData(moinfo);
                    }
                }
            }

            base.Stop();
        }

        /// <summary>
        /// A suspended thread is handed to base.Stop, whose ThreadStateException handler resumes it
        /// so the pending abort runs. In other cases the exit event lets Run finish the current
        /// drain and return.
        /// </summary>
        public override void Stop()
        {
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                base.Stop();
            }
            _syncEvents.ExitThreadEvent.Set();
        }

        private MOInfo _moinfoData
        {
            get
            {
                lock (((System.Collections.ICollection)_moinfoQueue).SyncRoot)
                {
                    if (_moinfoQueue.Count > 0)
                    {
                        return _moinfoQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                lock (((System.Collections.ICollection)_moinfoQueue).SyncRoot)
                {
                    _moinfoQueue.Enqueue(value);
                }
            }
        }
    }
}
