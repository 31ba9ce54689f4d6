/*
 * Polls the database for waiting MT messages and feeds them to a submit queue as SubmitInfo items.
 * Each pass runs under the suspend lock and is skipped if the queue already holds 100 or more
 * items. Otherwise it calls UpdateUnSendMsg and fetches a batch for the current ISMG and this
 * gateway id. It then drops rows whose guid DetectionBusiness has already seen and enqueues the
 * rest before setting the submit NewItemEvent. The gap before the next pass depends on whether the
 * last batch had rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.Entity;
using TalveLia.SMS.DBFactory;

namespace TalveLia.SMS.APPCMPP2.MyThread.DataThread
{
    public class GetMTWaitThread : ThreadBase
    {
        private Queue<SubmitInfo> _submitQueue;
        private SyncEvents _submitEvents;
        private string _out_gateway_id;

        /// <summary>
        /// Seconds between passes after an empty fetch. _waitshort has no initializer or
        /// assignment, so it is 0, and a pass that found rows is followed by the next one at once.
        /// </summary>
        private readonly int _waitlong = 10;
        private readonly int _waitshort;

        public GetMTWaitThread(SyncEvents syncEvents, Queue<SubmitInfo> submitQueue, SyncEvents submitEvents, string out_gateway_id)
            : base(syncEvents)
        {
            // Only the queue and its events are checked; out_gateway_id is stored as given and
            // passed to every fetch.
            if (submitQueue == null || submitEvents == null) throw new Exception("GetMTWaitThread参数不能为空！");

            _submitQueue = submitQueue;
            _submitEvents = submitEvents;
            _out_gateway_id = out_gateway_id;
        }

        /// <summary>
        /// Blocks in 10-second steps while the queue holds 5000 or more items, returning early once
        /// the exit event is set.
        /// </summary>
        protected void CheckFull()//检查队列
        {
            while (_submitCount >= 5000)
            {
                if (_syncEvents.ExitThreadEvent.WaitOne(1000 * _waitlong, false))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Fetch errors are logged and an empty list is returned, so a failing database makes the
        /// pass look like an empty batch and resets the wait to the long interval.
        /// </summary>
        private List<MTWaitInfo> GetMTWaitList()
        {
            List<MTWaitInfo> list = new List<MTWaitInfo>();

            try
            {
                list = MTBusiness.GetMTWaitList(100, ShareData.CurrentISMG, _out_gateway_id);
            }
            catch (Exception ex)
            {
                OnMsg("[GetMTWaitList] " + ex.Message, MsgLevel.Err);
            }

            return list;
        }

        /// <summary>
        /// With a threshold of 100, a queue holding 99 items still triggers a fetch, so the queue
        /// can briefly hold 99 plus a whole fetched batch.
        /// </summary>
        private bool IsQueueFull()//检查队列
        {
            return _submitCount >= 100;//允许队列中保留数据
        }

        protected override void Run()
        {
            List<MTWaitInfo> mtList = null;
            int waitlong = _waitlong;
            do
            {
                lock (_syncSuspendLogLockObject)
                {
                    if (IsQueueFull())//队列已满
                    {
                        OnMsg("【待发送】队列已满...等待数:" + _submitCount, MsgLevel.Msg);
                        Thread.Sleep(500);
                        // Inside a do-while, continue jumps to the exit-event wait, so a full
                        // queue costs 500 ms plus the current waitlong before it is checked again.
                        continue;
                    }

                    OnMsg("【待发送】执行检查...", MsgLevel.Msg);

                    MTBusiness.UpdateUnSendMsg();

                    mtList = GetMTWaitList();
                    OnMsg("【待发送】已经获取待发送数据，结果:" + mtList.Count, MsgLevel.Msg);
                    if (mtList != null && mtList.Count > 0)
                    {
                        waitlong = _waitshort;
                        foreach (MTWaitInfo mt in mtList)
                        {
                            //检测是否是重复的
                            if (!DetectionBusiness.Instance.checkMessageId(mt.Guid))
                            {
                                //生成submit，加入发送队列
                                DBFactory.log4netService.Debug("[待发送]添加 guid=" + mt.Guid + ",手机号码：" + mt.MOBILE_NO);
                                DetectionBusiness.Instance.addSubmitMessageToCache(mt.Guid);
                            }
                            else
                            {
                                //异常消息，删除
                                try
                                {
                                    DBFactory.log4netService.Debug("[待发送][已存在不处理]-guid=" + mt.Guid + ",手机号码：" + mt.MOBILE_NO);
                                    MTBusiness.DeleteMTWait(mt, ShareData.CurrentISMG);
                                }
                                catch (Exception e)
                                {
                                    OnMsg("[检测重复的异常]- " + e.Message, MsgLevel.Err);
                                }
                                continue;
                            }

                            // Each new row takes a fresh ShareData.SeqID, and the setter enqueues
                            // it under the queue lock.
                            SubmitInfo submitInfo = new SubmitInfo(mt, ShareData.SeqID, 1);//生成Cmpp Submit，并加入队列
                            _submitData = submitInfo;
                        }

                        // The event is set once per non-empty batch, after all rows are queued.
                        _submitEvents.NewItemEvent.Set();
                    }
                    else
                    {
                        waitlong = _waitlong;
                    }
                }
            }
            while (!_syncEvents.ExitThreadEvent.WaitOne(1000 * waitlong, false));

            Stop();
        }

        private int _submitCount
        {
            get
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    return _submitQueue.Count;
                }
            }
        }

        private SubmitInfo _submitData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    if (_submitQueue.Count > 0)
                    {
                        return _submitQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
                {
                    _submitQueue.Enqueue(value);
                }
            }
        }
    }
}
