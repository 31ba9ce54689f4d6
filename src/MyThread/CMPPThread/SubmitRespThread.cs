/*
 * Matches the gateway's CMPP_SUBMIT_RESP packets to pending submissions and hands them on. Raw
 * response bytes are taken from a shared queue and parsed, then looked up by sequence id in the
 * sliding-window dictionary shared with the submit thread. A match is removed from the window and
 * given the response result and message id. It is then enqueued for the confirmation thread, and
 * that thread's event is set. When the match empties the window, the sliding-window event is set,
 * so the sender stops waiting and sends its next batch. Responses with no window entry are dropped
 * without a message.
 */
using System;
using System.Collections.Generic;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;
using System.Threading;
using Common;
using TalveLia.SMS.DBFactory;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    /// <summary>
    /// CMPP_SUBMIT响应线程
    /// </summary>
    public class SubmitRespThread : CMPPThreadBase
    {
        /// <summary>
        /// Keyed by the SUBMIT sequence id; only touched under _syncSlidingWindowDicObject, the
        /// same lock object the submit thread uses.
        /// </summary>
        Dictionary<UInt64, SubmitInfo> _slidingWindowDic;
        SyncEvents _slidingWindowEvents;
        SyncEvents _submitOKEvents;
        Queue<SubmitInfo> _submitOKQueue;
        Queue<Byte[]> _submitRespQueue;//CMPP_SUBMIT响应队列
        /// <summary>
        /// 同步_slidingWindowDic的对象
        /// </summary>
        Object _syncSlidingWindowDicObject;
        /// <summary>
        /// A field, not a local: TryGetValue overwrites it on every response and sets it to null
        /// when the sequence id is absent, so an earlier match is never reused.
        /// </summary>
        SubmitInfo submit;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cmppClient">CMPP客户端</param>
        /// <param name="syncEvents"></param>
        /// <param name="syncSlidingWindowDicObject"></param>
        /// <param name="slidingWindowDic"></param>
        /// <param name="slidingWindowEvents"></param>
        /// <param name="submitOKQueue"></param>
        /// <param name="submitOKEvents"></param>
        /// <param name="submitRespQueue"></param>
        public SubmitRespThread(CMPPClient cmppClient, SyncEvents syncEvents, Object syncSlidingWindowDicObject, Dictionary<UInt64, SubmitInfo> slidingWindowDic, SyncEvents slidingWindowEvents, Queue<SubmitInfo> submitOKQueue, SyncEvents submitOKEvents, Queue<Byte[]> submitRespQueue)
            : base(cmppClient, syncEvents)
        {
            if (syncSlidingWindowDicObject == null || slidingWindowDic == null || submitOKQueue == null || submitOKEvents == null || submitRespQueue == null)
            {
                throw new Exception("SubmitRespThread参数不能为空！");
            }
            _syncSlidingWindowDicObject = syncSlidingWindowDicObject;
            _slidingWindowDic = slidingWindowDic;
            _slidingWindowEvents = slidingWindowEvents;
            _submitOKQueue = submitOKQueue;
            _submitOKEvents = submitOKEvents;
            _submitRespQueue = submitRespQueue;
        }

        #region 私有方法
        /// <summary>
        /// 处理CMPP_SUBMIT响应数据
        /// </summary>
        /// <param name="data"></param>
        private void DealData(Byte[] data)
        {
            try
            {
                Int32 submitDicCount=0;
                // 处理CMPP_SUBMIT响应
                CMPP_SUBMIT_RESP response = new CMPP_SUBMIT_RESP(data);
                lock (_syncSlidingWindowDicObject)
                {
                    // Lookup and removal take the lock separately. If the entry vanishes between
                    // them, for example because the submit thread cleared the window, Remove
                    // returns false and the record is still forwarded.
                    _slidingWindowDic.TryGetValue(response.Header.Sequence_Id, out submit);
                }
                if (submit != null)
                {
                    lock (_syncSlidingWindowDicObject)
                    {
                        OnMsg("[_slidingWindowDic]移除已经提交的数据------Guid："+submit.MTWait.Guid+",号码："+submit.MTWait.MOBILE_NO,MsgLevel.Debug);
                        _slidingWindowDic.Remove(response.Header.Sequence_Id);                                     
                        // The count is read inside the same lock as the removal, so it reflects
                        // the window just after this entry left.
                        submitDicCount = _slidingWindowDic.Count;
                    }
                    submit.Result = response.Result;
                    submit.RespMsgID = response.Msg_Id;
                    string msg = string.Format("收到SUBMIT反馈  MsgID={0} State={1}，------时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), submit.RespMsgID, submit.Result);
                    OnMsg(msg, MsgLevel.Debug);
                    // The setter enqueues under the queue's SyncRoot; setting the event afterwards
                    // wakes the confirmation thread to drain it.
                    _submitOKData = submit;
                    _submitOKEvents.NewItemEvent.Set();
                    // Only an empty window releases the sender. With 10 entries in flight, the
                    // first nine responses leave counts 9 down to 1, and only the tenth sets the
                    // event that ends SlidingWindowSubmit's wait.
                    if (submitDicCount <= 0)
                    {
                        _slidingWindowEvents.NewItemEvent.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse or lookup failures are logged and the packet is discarded; the loop
                // continues with the next packet.
                OnMsg("[CMPP_SUBMIT_RESP]异常:" + ex.Message, MsgLevel.Err);
            }
        }

        /// <summary>
        /// SUBMIT响应数据对象访问
        /// </summary>
        private Byte[] _submitRespData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitRespQueue).SyncRoot)
                {
                    if (_submitRespQueue.Count > 0) return _submitRespQueue.Dequeue();
                }
                return null;
            }
        }

        /// <summary>
        /// SUBMIT确认对象访问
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
        #endregion

        #region ThreadBase 成员
        /// <summary>
        /// 执行线程
        /// </summary>
        protected override void Run()
        {
            Byte[] data = null;
            // Woken by any event in the array; each wake-up drains every queued packet, and index
            // 1 ends the loop and stops the base thread.
            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)
            {
                while(true)
                {
                    data = null;
                    // The dequeue happens under SyncRoot, but DealData runs outside that lock, so
                    // other threads can keep enqueueing packets meanwhile.
                    lock (((System.Collections.ICollection)_submitRespQueue).SyncRoot)
                    {
                        if (_submitRespQueue.Count > 0)
                        {
                            data = _submitRespQueue.Dequeue();
                        }
                    }
                    if (data == null)
                    {
                        break;
                    }
                    DealData(data);
                }
            }
            base.Stop();
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        public override void Stop()
        {
            // Where SubmitOKThread calls base.Stop for a suspended thread, this class calls
            // StartRun before setting the exit event.
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                this.StartRun();
            }

            _syncEvents.ExitThreadEvent.Set();
        }

        #endregion
    }
}
