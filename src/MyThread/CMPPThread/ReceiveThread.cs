/*
 * Turns raw CMPP packets from a shared receive queue into actions. Run drains the queue whenever
 * an event of EventArray other than index 1 fires, and DistributeData routes each packet by
 * command id. Connect responses and terminates set the IsConnected flag that ConnectThread polls.
 * Keep-alive requests are answered, and keep-alive replies reset ShareData.ActiveSeq. Deliver
 * packets are acknowledged, then parsed into an MOInfo or ReportInfo and pushed to the matching
 * queue, while submit responses are pushed as raw bytes; each push sets that queue's NewItemEvent.
 * In this class every queue is accessed under its ICollection.SyncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    public class ReceiveThread : CMPPThreadBase
    {
        /// <summary>
        /// Inbound packets, only dequeued here; each entry is read by MessageEventArgs, so it must
        /// begin with a CMPP header.
        /// </summary>
        private Queue<byte[]> _cmppReceiveQueue;

        /// <summary>
        /// Each output queue is paired with the SyncEvents whose NewItemEvent is set after an
        /// enqueue, which wakes the thread that consumes it.
        /// </summary>
        private Queue<MOInfo> _moinfoQueue;
        private SyncEvents _moinfoEvents;

        private Queue<ReportInfo> _reportQueue;
        private SyncEvents _reportEvents;

        private Queue<byte[]> _submitRespQueue;
        private SyncEvents _submitRespEvents;

        public ReceiveThread(CMPPClient cmppClient, SyncEvents syncEvents, Queue<byte[]> cmppReceiveQueue,
            Queue<MOInfo> moinfoQueue, SyncEvents moinfoEvents,
            Queue<ReportInfo> reportQueue, SyncEvents reportEvents,
            Queue<byte[]> submitRespQueue, SyncEvents submitRespEvents)
            : base(cmppClient, syncEvents)
        {
            // The receive queue and all three queue/event pairs are required; a null in any of
            // them throws before any field is set.
            if (cmppReceiveQueue == null
                || moinfoQueue == null || moinfoEvents == null
                || reportQueue == null || reportEvents == null
                || submitRespQueue == null || submitRespEvents == null)
                throw new Exception("ReceiveThread参数不能为空！");

            _cmppReceiveQueue = cmppReceiveQueue;

            _moinfoQueue = moinfoQueue;
            _moinfoEvents = moinfoEvents;
            _reportQueue = reportQueue;
            _reportEvents = reportEvents;

            _submitRespQueue = submitRespQueue;
            _submitRespEvents = submitRespEvents;
        }


        /// <summary>
        /// Answers a server keep-alive, echoing the request's sequence id so the reply matches the
        /// request.
        /// </summary>
        private void DealActive(uint seqId)
        {
            _cmppClient.ActiveResp(seqId);
        }

        /// <summary>
        /// A keep-alive reply only resets ShareData.ActiveSeq to 0; the packet body is not read.
        /// </summary>
        private void DealActiveResp()
        {
            ShareData.ActiveSeq = 0;
        }

        /// <summary>
        /// Status 0 marks the client connected; any other status leaves it disconnected, so
        /// ConnectThread tries again. The status is logged through StateDictionary's text.
        /// </summary>
        private void DealConnResp(byte[] data)
        {
            CMPP_CONNECT_RESP connectResp = new CMPP_CONNECT_RESP(data);
            _cmppClient.IsConnected = (connectResp.Status == 0);
            OnMsg(StateDictionary.ConnResDictionary(connectResp.Status), MsgLevel.Msg);
        }

        /// <summary>
        /// The DeliverResp with result 0 is sent before the try block, so the gateway is
        /// acknowledged even when parsing the content or queueing it fails afterwards.
        /// </summary>
        private void DealDeliver(byte[] data)
        {
            CMPP_DELIVER deliver = new CMPP_DELIVER(data);
            OnMsg("收到状态报告或收到MO，正在处理...   时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), MsgLevel.Debug);
            _cmppClient.DeliverResp(deliver.Msg_Id, 0, deliver.Header.Sequence_Id);
            try
            {
                OnMsg("RECEIVE:" + deliver.Registered_Delivery, MsgLevel.Msg);

                // Registered_Delivery 0 is an uplink MO message; every other value is treated as a
                // status report, whose Report bytes are parsed as CMPP_Msg_Content.
                switch (deliver.Registered_Delivery)
                {
                    case 0://表示该消息为MO上行消息

                        MOInfo moInfo = new MOInfo(Guid.NewGuid().ToString(), deliver.Msg_Id,
                            DateTime.Now, deliver.Dest_Id, deliver.Service_Id,
                            deliver.Src_terminal_Id, ShareData.CurrentISMG, deliver.Msg_Content, "",
                            SysConf.Instance.ProgramID);

                        // The setter enqueues under the queue lock, and the NewItemEvent set next
                        // wakes the consumer of this queue.
                        _moinfoData = moInfo;
                        _moinfoEvents.NewItemEvent.Set();
                        OnMsg(String.Format("收到MO信息  手机号码=[{0}] 目的号码=[{1}] 内容=[{2}]   时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), moInfo.MOBILE_NO, moInfo.LONG_SERV_NO, moInfo.SMS_CONTENT), MsgLevel.Msg);
                        break;

                    default: //1表示该消息为状态信息
                        CMPP_Msg_Content reportMsg = new CMPP_Msg_Content(deliver.Report);
                        // Only the exact stat string DELIVRD counts as delivered; any other stat
                        // gives isDeliver false.
                        bool isDeliver = false;
                        if (reportMsg.Stat == "DELIVRD")
                        {
                            isDeliver = true;
                        }
                        ReportInfo rInfo = new ReportInfo(reportMsg.Msg_Id, reportMsg.Stat, isDeliver,
                            reportMsg.Done_time, DateTime.Now, reportMsg.Dest_terminal_Id);

                        _reportData = rInfo;
                        _reportEvents.NewItemEvent.Set();
                        string msg = string.Format("收到Report信息 MsgID={0} State={1} mobile={2}    时间:",
                            rInfo.MSGID, rInfo.STAT, rInfo.MOBILE_NO);
                        OnMsg(msg, MsgLevel.Debug);
                        break;
                }
            }
            catch (Exception ex)
            {
                OnMsg("[收到DELIVER数据错误]:" + ex.Message, MsgLevel.Err);
            }
        }

        /// <summary>
        /// Submit responses are not parsed here; the raw bytes are queued for whichever thread
        /// waits on submitRespEvents.
        /// </summary>
        private void DealSubmitResp(byte[] data)
        {
            _submitRespData = data;
            _submitRespEvents.NewItemEvent.Set();
        }

        /// <summary>
        /// Only marks the client disconnected; no reply is sent, and ConnectThread reconnects on
        /// its next check.
        /// </summary>
        private void DealTerminate()
        {
            _cmppClient.IsConnected = false;
            OnMsg("服务器主动断开连接", MsgLevel.Msg);
        }

        /// <summary>
        /// Exceptions from parsing or handling are logged and swallowed, so one bad packet does not
        /// end the drain loop in Run.
        /// </summary>
        private void DistributeData(byte[] data)
        {
            try
            {
                OnMsg("收到消息了!", MsgLevel.Debug);
                MessageEventArgs args = new MessageEventArgs(data);
                MessageHeader header = args.Header;
                #region

                // Keep-alive traffic is left out of the command id debug log; every other command
                // is logged with a millisecond timestamp.
                if (!(header.Command_Id == CMPP_Command_Id.CMPP_ACTIVE_TEST
                    || header.Command_Id == CMPP_Command_Id.CMPP_ACTIVE_TEST_RESP))
                {
                    OnMsg("返回的commandId:" + header.Command_Id + "   时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), MsgLevel.Debug);
                }

                #endregion
                switch (header.Command_Id)
                {
                    case CMPP_Command_Id.CMPP_CONNECT_RESP://Connect响应消息
                        DealConnResp(data);
                        break;

                    case CMPP_Command_Id.CMPP_SUBMIT_RESP://Submit响应消息
                        DealSubmitResp(data);
                        break;

                    case CMPP_Command_Id.CMPP_ACTIVE_TEST_RESP://ActiveTest响应消息
                        DealActiveResp();
                        break;

                    case CMPP_Command_Id.CMPP_ACTIVE_TEST://ActiveTest请求消息
                        DealActive(header.Sequence_Id);
                        break;

                    case CMPP_Command_Id.CMPP_DELIVER://Deliver消息(状态报告）
                        DealDeliver(data);
                        break;

                    case CMPP_Command_Id.CMPP_TERMINATE://Terminate请求消息
                        DealTerminate();
                        break;

                    default: //查询、取消、拆除响应等不处理
                        break;
                }
            }
            catch (Exception ex)
            {
                OnMsg(ex.Message, MsgLevel.Err);
            }
        }

        /// <summary>
        /// WaitAny returns the lowest signaled index. Any event other than index 1 therefore starts
        /// a pass that dequeues until the receive queue is empty, while index 1 ends the loop, and
        /// base.Stop then raises the Stopped state event.
        /// </summary>
        protected override void Run()
        {
            byte[] data = null;

            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)
            {
                // Draining in a loop lets one wake-up handle several packets queued since the last
                // one.
                while ((data = _cmppReceiveData) != null)
                {
                    DistributeData(data); //分发包
                }
            }

            base.Stop();
        }

        /// <summary>
        /// A suspended thread is first resumed through StartRun so that it can observe
        /// ExitThreadEvent. The thread then leaves Run on its own and is not aborted here.
        /// </summary>
        public override void Stop()
        {
            if (_thread != null && (_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
            {
                StartRun();
            }
            _syncEvents.ExitThreadEvent.Set();
        }

        /// <summary>
        /// Dequeues one packet under the queue's SyncRoot, or returns null when the queue is empty;
        /// the null is what ends the drain loop.
        /// </summary>
        private byte[] _cmppReceiveData
        {
            get
            {
                lock (((System.Collections.ICollection)_cmppReceiveQueue).SyncRoot)
                {
                    if (_cmppReceiveQueue.Count > 0)
                    {
                        return _cmppReceiveQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Enqueue and dequeue share the queue's SyncRoot, so any consumer that locks the same
        /// object sees whole operations; the getter returns null when the queue is empty.
        /// </summary>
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

        /// <summary>
        /// Same locking as _moinfoData, for status reports.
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

        /// <summary>
        /// Same locking as _moinfoData, holding raw submit response packets.
        /// </summary>
        private byte[] _submitRespData
        {
            get
            {
                lock (((System.Collections.ICollection)_submitRespQueue).SyncRoot)
                {
                    if (_submitRespQueue.Count > 0)
                    {
                        return _submitRespQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                lock (((System.Collections.ICollection)_submitRespQueue).SyncRoot)
                {
                    _submitRespQueue.Enqueue(value);
                }
            }
        }

    }
}
