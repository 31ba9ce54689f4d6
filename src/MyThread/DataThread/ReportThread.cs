/*
 * Applies status reports queued by the receiver to stored MT records. When an event of EventArray
 * other than index 1 fires, Run drains the queue under the suspend lock and passes each report to
 * MTBusiness.UpdateMTInfo. Two counters on the report bound its retries, and each retry
 * re-enqueues the report behind any items already queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2.MyThread.DataThread
{
    public class ReportThread : ThreadBase
    {
        private Queue<ReportInfo> _reportQueue;
        private SyncEvents _reportEvents;
        public ReportThread(SyncEvents syncEvents, Queue<ReportInfo> reportQueue)
            : base(syncEvents)
        {
            if (reportQueue == null) throw new Exception("ReportThread参数不能为空！");
            _reportQueue = reportQueue;
        }

        private void DealData(ReportInfo report)
        {
            try
            {
                bool isUpdateOk = MTBusiness.UpdateMTInfo(report);

                // A false result is retried with 500 ms pauses while UpdateRetry is below 10.
                // Starting from 0 that gives 11 update attempts, after which the report is saved
                // with AddReportWait instead.
                if (isUpdateOk == false)//没有找到对应的mt信息数据,更新重试
                {
                    //重试
                    if (report.UpdateRetry < 10)
                    {
                        report.UpdateRetry++;
                        _reportData = report;

                        Thread.Sleep(500);
                    }
                    else
                    {
                        MTBusiness.AddReportWait(report, ShareData.CurrentISMG);
                        string msg = string.Format("更新Report数据超过最大操作次数，记录Report数据 MsgID={0}", report.MSGID);
                        OnMsg(msg, MsgLevel.Debug);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("记录Report数据错误:{0}", ex.Message);
                //重试
                if (report.DBRetry < 11)
                {
                    report.DBRetry++;
                    _reportData = report;
                    Thread.Sleep(1000);
                }
                else
                {
                    msg = string.Format("记录Report数据错误:{0},超过最大操作次数，放弃数据", ex.Message);
                }

                OnMsg(msg, MsgLevel.Err);
            }
        }

        protected override void Run()
        {
            ReportInfo report = null;

            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)
            {
                lock (_syncSuspendLogLockObject)
                {
                    while ((report = _reportData) != null)
                    {
                        DealData(report);
                    }
                }
            }

            base.Stop();
        }

        /// <summary>
        /// Same shutdown path as MOInfoThread: a suspended thread goes to base.Stop, then
        /// ExitThreadEvent is set so Run leaves its loop.
        /// </summary>
        public override void Stop()
        {
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                base.Stop();
            }
            _syncEvents.ExitThreadEvent.Set();
        }

        /// <summary>
        /// Dequeue returns null when the queue is empty, which ends the drain; both accessors lock
        /// the queue's SyncRoot.
        /// </summary>
        private ReportInfo _reportData
        {
            get
            {
                lock (((System.Collections.ICollection)_reportQueue).SyncRoot)
                {
                    if (_reportQueue.Count > 0)
                    {
                        return _reportQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                lock (((System.Collections.ICollection)_reportQueue).SyncRoot)
                {
                    _reportQueue.Enqueue(value);
                }
            }
        }
    }
}
