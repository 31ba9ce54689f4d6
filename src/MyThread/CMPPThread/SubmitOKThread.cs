/*
 * Persists SUBMIT results once the gateway has answered them. The worker dequeues SubmitInfo
 * records from the shared confirmation queue, which the response thread fills. For each record it
 * updates the stored MT record and deletes its waiting entry for the current channel. The loop
 * wakes whenever any event in the shared array is signalled, drains the queue, and ends when
 * WaitAny returns index 1. A record whose database work throws is put back on the submit queue
 * rather than the confirmation queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.Entity;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    /// <summary>
    /// 确认SUBMIT线程
    /// </summary>
    public class SubmitOKThread : ThreadBase
    {
        /// <summary>
        /// Shared with the sending side; records whose storage failed are enqueued here under the
        /// queue's SyncRoot.
        /// </summary>
        Queue<SubmitInfo> _submitQueue;
        Queue<SubmitInfo> _submitOKQueue;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="syncEvents"></param>
        /// <param name="submitQueue"></param>
        /// <param name="submitOKQueue"></param>
        public SubmitOKThread(SyncEvents syncEvents, Queue<SubmitInfo> submitQueue, Queue<SubmitInfo> submitOKQueue)
            :base(syncEvents)
        {
            // Both queues are shared with other threads, so a missing one is rejected at
            // construction.
            if (submitQueue == null || submitOKQueue == null)
            {
                throw new Exception("SubmitOKThread参数不能为空！");
            }
            _submitQueue = submitQueue;
            _submitOKQueue = submitOKQueue;
        }

        /// <summary>
        /// 记录确认短信提交数据
        /// </summary>
        /// <param name="submit"></param>
        private void DealData(SubmitInfo submit)
        {
            try
            {
                MTBusiness.UpdateMTInfo(submit);
                MTBusiness.DeleteMTWait(submit.MTWait,ShareData.CurrentISMG);
            }
            catch (Exception ex)
            {
                // Goes through the setter, so the record is appended at the tail of the submit
                // queue for another attempt.
                _submitData = submit;
                OnMsg("[记录SUBMIT数据错误] " + ex.Message, MsgLevel.Err);
            }
        }

        #region ThreadBase 成员

        /// <summary>
        /// 执行线程
        /// </summary>
        protected override void Run()
        {
            SubmitInfo submit = null;
            // Each wake-up drains the whole queue, because one signal may stand for several
            // enqueued records; index 1 ends the loop and base.Stop then runs.
            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)
            {
                while (true)
                {
                    lock (_syncSuspendLogLockObject)
                    {
                        //从sequnce中获取submit
                        submit = _submitOKData;
                        // A null from the getter means the queue is empty: continue fetches the
                        // next record, and break goes back to waiting for a signal.
                        if (submit != null)
                        {
                            DealData(submit);
                            continue;
                        }
                    }
                    break;
                }
            }
            base.Stop();
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        public override void Stop()
        {
            // base.Stop is called here only while the thread is suspended or being suspended; the
            // exit event is set in every case.
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                base.Stop();
            }
            _syncEvents.ExitThreadEvent.Set();
        }

        #endregion

        #region 私有属性
        /// <summary>
        /// 同步等待确认短信发送的检查队列对象
        /// </summary>
        private SubmitInfo _submitData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    if (_submitQueue.Count > 0) return _submitQueue.Dequeue();
                }
                return null;
            }
            set
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    _submitQueue.Enqueue(value);
                }
            }
        }

        /// <summary>
        /// 同步等待存储提交确认的数据对象
        /// </summary>
        private SubmitInfo _submitOKData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitOKQueue).SyncRoot)
                {
                    if (_submitOKQueue.Count > 0) return _submitOKQueue.Dequeue();
                }
                return null;
            }
            set
            {
                lock (((System.Collections.ICollection)_submitOKQueue).SyncRoot)
                {
                    _submitOKQueue.Enqueue(value);
                }
            }
        }
        #endregion
    }
}
