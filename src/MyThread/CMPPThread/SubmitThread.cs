/*
 * Sends queued MT messages to the gateway with CMPP SUBMIT, under a sliding window and a
 * per-second rate limit, and keeps the link alive with ACTIVE_TEST when idle. Run waits on the
 * new-item event, and each signal drains the submit queue in window-sized batches through
 * SlidingWindowSubmit. That method fills free window slots via CMPPSubmit, then waits for the
 * response thread to empty the window, resubmitting unanswered entries on timeout. Window entries
 * are shared with the response thread under a common lock object. The connect event requests
 * reconnection whenever the link is judged down.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;
using TalveLia.SMS.BusinessFactory;
using Common;
using TalveLia.SMS.DBFactory;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    /// <summary>
    /// Submit线程 
    /// </summary>
    public class SubmitThread : CMPPThreadBase
    {
        /// <summary>
        /// Milliseconds; also the idle timeout after which Run sends a link test.
        /// </summary>
        int _activeTestInterval;
        SyncEvents _connectEvents;
        //批量发送时间
        DateTime _lastBatchTime;

        /// <summary>
        /// Number of submissions per rate-limit batch; the constructor sets it to 2000.
        /// </summary>
        Int32 _mtLimit = 10; //CMPP滑动窗口需求 批量发送限制。上海需求2000每秒
        /// <summary>
        /// 重发时间
        /// </summary>
        int _reSubmitInterval;
        Dictionary<UInt64, SubmitInfo> _slidingWindowDic;
        SyncEvents _slidingWindowEvents;
        /// <summary>
        /// Maximum number of submissions awaiting a response; replaced by the constructor argument.
        /// </summary>
        Int32 _slidingWindowSize = 10;
        Queue<SubmitInfo> _submitQueue;//待发送对列
        //一次发送个数计数
        Int32 _submitSeq;

        /// <summary>
        /// 同步_slidingWindowDic的对象
        /// </summary>
        Object _syncSlidingWindowDicObject;

        /// <summary>
        /// 记录滑动窗口满的时间
        /// </summary>
        private static DateTime WindowFullTime = DateTime.MinValue;

        public SubmitThread(CMPPClient cmppClient, SyncEvents syncEvents, Queue<SubmitInfo> submitQueue, Object syncSlidingWindowDicObject, Dictionary<UInt64, SubmitInfo> slidingWindowDic, SyncEvents slidingWindowEvents, SyncEvents connectEvents,
            Int32 mtLimit, Int32 slidingWindowSize, Int32 reSubmitInterval, Int32 activeTestInterval)
            : base(cmppClient, syncEvents)
        {
            if (submitQueue == null || syncSlidingWindowDicObject == null || slidingWindowDic == null || slidingWindowEvents == null || connectEvents == null)
            {
                throw new Exception("SubmitThread参数不能为空！");
            }
            _submitQueue = submitQueue;
            _syncSlidingWindowDicObject = syncSlidingWindowDicObject;
            _slidingWindowDic = slidingWindowDic;
            _slidingWindowEvents = slidingWindowEvents;
            _slidingWindowSize = slidingWindowSize;
            _connectEvents = connectEvents;
            _mtLimit = 2000;

            _lastBatchTime = DateTime.Now;
            // Both intervals arrive in seconds and are kept in milliseconds: 30 becomes 30000 for
            // the WaitOne timeouts.
            _reSubmitInterval = reSubmitInterval * 1000;
            _activeTestInterval = activeTestInterval * 1000;
        }


        /// <summary>
        /// 发送CMPP_ACTIVE_TEST
        /// </summary>
        private void ActiveTest()
        {
            if (!_cmppClient.IsConnected)
            {
                _connectEvents.NewItemEvent.Set();
            }
            else
            {
                // ActiveSeq counts link tests sent through ShareData. Once the count has passed 6,
                // the link is treated as dead: it is marked disconnected, the connect event is set
                // and the count restarts at 0.
                if (ShareData.ActiveSeq > 6)
                {
                    _cmppClient.IsConnected = false;
                    _connectEvents.NewItemEvent.Set();
                    ShareData.ActiveSeq = 0;
                }
                else
                {
                    // 发送链路检测
                    ShareData.ActiveSeq++;
                    OnMsg("发送CMPP_ACTIVE_TEST", MsgLevel.Debug);
                    _cmppClient.ActiveTest(ShareData.SeqID);
                }
            }
        }

        /// <summary>
        /// 提交限速
        /// </summary>
        private void CheckLimit()
        {
            OnMsg(String.Format("----------------{0}----已发送{1}", _lastBatchTime.Second, _submitSeq), MsgLevel.Debug);
            // i is the milliseconds since _lastBatchTime; a batch finished in 350 ms sleeps 650
            // ms, so at most _mtLimit submissions go out per second.
            Int32 i = Utils.DateDiffMilliseconds(ref _lastBatchTime);
            if (i < 1000)
            {
                OnMsg("提交线程挂起...200毫秒", MsgLevel.Msg);
                Thread.Sleep(1000 - i);
            }
        }

        /// <summary>
        /// CMPP短信发送
        /// </summary>
        /// <returns></returns>
        private Boolean CMPPSubmit(SubmitInfo submit, Boolean reSubmit = false)
        {
            String msgContent;
            String msg;
            // Returning false makes SlidingWindowSubmit put the record back on the queue and end
            // the batch; the one-second wait on the exit event keeps a disconnected link from
            // spinning.
            if (_cmppClient.IsConnected == false)
            {
                _connectEvents.NewItemEvent.Set();
                _syncEvents.ExitThreadEvent.WaitOne(1000, false);
                return false;
            }
            // 检查guid是否已经发送过。A resubmit sends a window entry whose guid its first send cached.
            if (!reSubmit && !CheckRepeat.Instance.checkMessageId(submit.MTWait.Guid))
            {
                log4netService.Debug("【提交】添加 guid=" + submit.MTWait.Guid + ",手机号码：" + submit.MTWait.MOBILE_NO);
                CheckRepeat.Instance.addSubmitMessageToCache(submit.MTWait.Guid);
            }
            else if (!reSubmit)
            {
                // A guid seen before is not sent again. It is still counted toward the rate limit
                // and reported as success, so the caller treats it as done.
                log4netService.Debug("【提交】【guid已经发送过】 guid=" + submit.MTWait.Guid + ",手机号码：" + submit.MTWait.MOBILE_NO);
                submit.SubmitTime = DateTime.Now;
                _submitSeq++;
                if (_submitSeq >= _mtLimit)
                {
                    /*提交数据后必须等待1000毫秒才能继续发送*/
                    CheckLimit();
                    _submitSeq = 0;
                }
                return true;
            }
            try
            {
                // The window entry is added before the packet goes out, so a reply that arrives at
                // once can be matched by the response thread. A SeqID already in the window is
                // treated as sent, except by a resubmit, which sends only an entry still in the
                // window.
                lock (_syncSlidingWindowDicObject)
                {
                    if (_slidingWindowDic.ContainsKey(submit.SeqID) != reSubmit)
                    {
                        OnMsg("SeqID已存在，返回true", MsgLevel.Debug);
                        return true;
                    }
                    // Only first sends add the entry; a resubmit reuses the entry already there,
                    // so the window count does not grow.
                    if (!reSubmit) _slidingWindowDic.Add(submit.SeqID, submit);
                }
            }
            catch (Exception ex)
            {
                // Failures here return false, so the caller requeues the record.
                log4netService.Error("cmppSubmit出错：" + ex.Message);
                return false;
            }

            msgContent = submit.MTWait.SMS_CONTENT;
            // The time is set before the packets go out: the response threads may store the
            // record as soon as a SUBMIT_RESP arrives.
            submit.SubmitTime = DateTime.Now;
            // Content that needs splitting goes out as several SUBMITs that share one SeqID, each
            // carrying the part count and its part number from SplitContent's keys. Otherwise a
            // single SUBMIT uses the stored MSG_SUM and MSG_SUB.
            if (MTFactory.checkSplitSMSContent(msgContent) == false)
            {
                _cmppClient.Submit(0, submit.MTWait.MOBILE_NO, submit.MTWait.SMS_CONTENT, submit.SeqID, submit.MTWait.SERV_CODE, submit.MTWait.FEE_TYPE, submit.MTWait.FEE,
                    submit.MTWait.LONG_SERV_NO, submit.MTWait.WapURL, submit.MTWait.MSG_SUM, submit.MTWait.MSG_SUB);
            }
            else
            {
                Dictionary<Int32, String> parts = MTFactory.SplitContent(msgContent);
                foreach (KeyValuePair<Int32, String> part in parts)
                {
                    //CMPP发送函数
                    _cmppClient.Submit(0, submit.MTWait.MOBILE_NO, part.Value, submit.SeqID, submit.MTWait.SERV_CODE, submit.MTWait.FEE_TYPE, submit.MTWait.FEE,
                         submit.MTWait.LONG_SERV_NO, submit.MTWait.WapURL, (uint)parts.Count, (uint)part.Key);
                }
            }
            msg = string.Format("发送短信 手机号码=[{0}] 发送号码=[{1}] 内容=[{2}]----时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), submit.MTWait.MOBILE_NO, submit.MTWait.LONG_SERV_NO, submit.MTWait.SMS_CONTENT);
            OnMsg(msg, MsgLevel.Msg);
            // Each message counts once toward _mtLimit, however many parts it was split into.
            _submitSeq++;
            if (_submitSeq >= _mtLimit)
            {
                /*提交数据后必须等待1000毫秒才能继续发送*/
                CheckLimit();
                _submitSeq = 0;
            }
            return true;
        }

        #region ThreadBase 成员

        /// <summary>
        /// 执行线程
        /// </summary>
        protected override void Run()
        {
            Int32 queueCount = 0;      //数量
            while (true)
            {
                // WaitOne returns false after _activeTestInterval with no new item, which drops to
                // the idle check below; while signals keep arriving, the inner loop keeps
                // draining.
                while (_syncEvents.NewItemEvent.WaitOne(_activeTestInterval))
                {
                    OnMsg("[submit线程]_syncEvents开始执行...", MsgLevel.Debug);
                    // SlidingWindowSubmit handles at most one window per call, so it is repeated
                    // until the queue is empty.
                    do
                    {
                        OnMsg("【收到待发送数据了....】", MsgLevel.Msg);
                        SlidingWindowSubmit();
                        lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                        {
                            queueCount = _submitQueue.Count;
                        }
                    } while (queueCount > 0);
                }

                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    queueCount = _submitQueue.Count;
                }

                // A link test goes out only when the timeout expired with nothing queued.
                if (queueCount <= 0)
                {
                    ActiveTest();
                }
            }
        }

        /// <summary>
        /// 滑动窗口发送
        /// </summary>
        private void SlidingWindowReSubmit()
        {
            try
            {
                List<SubmitInfo> windowEntries = new List<SubmitInfo>();
                // The entries are copied under the lock and sent after it is released, so the
                // response thread can remove entries while resends are under way.
                lock (_syncSlidingWindowDicObject)
                {
                    foreach (KeyValuePair<UInt64, SubmitInfo> item in _slidingWindowDic)
                    {
                        windowEntries.Add(item.Value);
                    }
                }
                foreach (SubmitInfo submit in windowEntries)
                {
                    OnMsg(String.Format("【ReSubmit】----submit:guid：{0}手机号码：{1}，listCount={2}", submit.MTWait.Guid, submit.MTWait.MOBILE_NO, windowEntries.Count), MsgLevel.Msg);
                    // A false result means the link is down; the remaining entries stay in the
                    // window for the next round.
                    if (!CMPPSubmit(submit, true))
                    {
                        return;
                    }
                    OnMsg("【ReSubmit】----ok", MsgLevel.Msg);
                }
            }
            catch (Exception ex)
            {
                OnMsg("[SlidingWindowReSubmit]" + ex.Message, MsgLevel.Err);
            }
        }

        /// <summary>
        /// 滑动窗口发送
        /// </summary>
        private void SlidingWindowSubmit()
        {
            // Free slots equal _slidingWindowSize minus this count: with a size of 10 and 3
            // pending, up to 7 records are taken from the queue in this call.
            Int32 submitDicCount = _submitDicCount;
            SubmitInfo submit = null;
            OnMsg(String.Format("[SlidingWindowSubmit调用] _slidingWindowSize={0}，num={1}", _slidingWindowSize, submitDicCount), MsgLevel.Msg);
            if (_slidingWindowSize == submitDicCount)
            {
                OnMsg(String.Format("[_slidingWindowSize=num]队列满的时候----_slidingWindowSize={0},num={1}," +
                    "WindowFullTime={2},DateTime.MinValue={3}", _slidingWindowSize, submitDicCount, WindowFullTime, DateTime.MinValue), MsgLevel.Debug);
                // WindowFullTime is static, so every SubmitThread instance shares one full-window
                // timer; a call that finds the window not full resets it.
                if (WindowFullTime == DateTime.MinValue)
                {
                    //设置首次滑动窗口队列满的时间
                    WindowFullTime = DateTime.Now;
                }
                else
                {
                    //检查是否已经超过10秒,如果超过，退出循环
                    //滑动窗口满超过10秒
                    TimeSpan ts = DateTime.Now - WindowFullTime;
                    OnMsg(String.Format("[_slidingWindowSize=num]队列满的时候，检查是否超过10秒，ts={0}", ts), MsgLevel.Debug);
                    // Once consecutive calls have found a full window for more than 10 seconds,
                    // the pending entries are dropped and the client is marked disconnected, so
                    // the next CMPPSubmit sets the connect event.
                    if (ts.TotalSeconds > 10)
                    {
                        //清空滑动窗口，设置连接超时，重新进入发送
                        _slidingWindowDic.Clear();
                        _cmppClient.IsConnected = false;
                        OnMsg(String.Format("连接超时，需要重启连接...WindowFullTime={0}", WindowFullTime), MsgLevel.Msg);
                        return;
                    }
                }
            }
            else
            {
                WindowFullTime = DateTime.MinValue;
            }
            //批量发送短信
            for (Int32 i = 1; i <= (_slidingWindowSize - submitDicCount); i++)
            {
                //取submit中的数据
                submit = _submitData;
                // An empty queue on the first try returns without the response wait below; running
                // out later still waits for the records just sent.
                if (submit == null)//如果取不到数，跳出
                {
                    if (i <= 1)//完全为空,跳出循环
                    {
                        return;
                    }
                    break;
                }

                OnMsg("submit:guid：" + submit.MTWait.Guid, MsgLevel.Msg);
                //CMPP短信发送
                if (!CMPPSubmit(submit))
                {
                    log4netService.Info("发送失败" + submit.MTWait.MOBILE_NO);
                    // A failed send puts the record at the tail of the queue, behind records
                    // queued after it.
                    _submitData = submit;
                    return;
                }
                OnMsg(String.Format("_slidingWindowSize:{0},num:{1},i:{2}", _slidingWindowSize, submitDicCount, i), MsgLevel.Msg);
            }

            Int32 reSubmitRounds = 0;
            do
            {
                // Set by the response thread when the window empties, or below when the link is
                // given up; a signal ends the wait because the batch is complete.
                if (_slidingWindowEvents.NewItemEvent.WaitOne(_reSubmitInterval, false))
                    break;

                //待发送确认
                if (_submitDicCount != 0)
                {
                    // With _reSubmitInterval at 30 s, timeouts at 30 s and 60 s resend the pending
                    // entries, and a third timeout at 90 s gives up on the link.
                    reSubmitRounds++;
                    if (reSubmitRounds <= 2)
                    {
                        OnMsg(String.Format("[重提]，num3={0},_submitDicCount={1}", reSubmitRounds, _submitDicCount), MsgLevel.Debug);
                        SlidingWindowReSubmit();
                    }
                    else
                    {
                        OnMsg("[重提]处理完成，断开连接", MsgLevel.Debug);
                        // The unanswered entries are dropped only once the link is given up.
                        lock (_syncSlidingWindowDicObject)
                        {
                            _slidingWindowDic.Clear();
                            _slidingWindowEvents.NewItemEvent.Set();
                        }
                        // The client is marked disconnected and reconnection is requested through
                        // the connect event; the cleared records are not requeued here.
                        _cmppClient.IsConnected = false;
                        _connectEvents.NewItemEvent.Set();
                        break;//退出do循环
                    }
                }
                else
                {
                    break;
                }
            }
            while (true);
        }

        #endregion

        #region 内部属性
        /// <summary>
        /// 获取_slidingWindowDic的Count
        /// </summary>
        private Int32 _submitDicCount
        {
            get
            {
                lock (_syncSlidingWindowDicObject)
                {
                    return _slidingWindowDic.Count;
                }
            }
        }

        /// <summary>
        /// SUBMIT对象访问
        /// </summary>
        private SubmitInfo _submitData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    // Returns null instead of throwing when the queue is empty, which
                    // SlidingWindowSubmit treats as the end of the queue.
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
        #endregion
    }
}
