using System;
using System.Threading;
using TalveLia.SMS.CMPP2;

namespace TalveLia.SMS.APPCMPP2.MyThread
{
    /// <summary>
    /// Base for the gateway workers. Subclasses override Run, and the methods here start, suspend,
    /// resume and abort the single thread held in _thread.
    /// </summary>
    public abstract class ThreadBase
    {
        #region 成员

        protected Thread _thread;
        protected SyncEvents _syncEvents;
        /// <summary>
        /// Suspend holds this while it calls Thread.Suspend. A worker that takes it around a unit
        /// of work can only be suspended between units, never inside one.
        /// </summary>
        protected Object _syncSuspendLogLockObject;

        #endregion

        #region 构造析构


        public ThreadBase(SyncEvents syncEvents)
        {
            if (syncEvents == null) throw new Exception("syncEvents参数不能为空！");
            _syncEvents = syncEvents;

            _syncSuspendLogLockObject = new Object();
        }
        #endregion
        #region 控制方法

        #region StartRun
        /// <summary>
        /// 启动线程
        /// </summary>
        public void StartRun()
        {
            try
            {
                if (_thread == null)//没有新建
                {
                    this._thread = new Thread(new ThreadStart(this.Run));
                }

                // ThreadState is a flag set compared with ==. A thread that is running or blocked
                // in a wait (WaitSleepJoin) matches no branch, so the call does nothing.
                if (_thread.ThreadState == ThreadState.Unstarted)//未启动
                {
                    // Listeners see Running before the thread actually starts or resumes.
                    this.OnThreadState(ThreadState.Running);
                    this._thread.Start();
                    // Wakes the worker so it checks its queue at once instead of waiting for its
                    // next timeout.
                    _syncEvents.NewItemEvent.Set();
                }
                // A thread suspended while it waits reads SuspendRequested | WaitSleepJoin, so the
                // suspend flags are tested as flags.
                else if ((_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)//已挂起
                {
                    this.OnThreadState(ThreadState.Running);
                    this._thread.Resume();
                    _syncEvents.NewItemEvent.Set();
                }
                else if (_thread.ThreadState == ThreadState.Stopped)//已定止
                {
                    // A Thread that has stopped cannot be started again, so a new one is built for
                    // the same Run.
                    this.OnThreadState(ThreadState.Running);
                    this._thread = null;
                    this._thread = new Thread(new ThreadStart(this.Run));
                    this._thread.Start();
                    _syncEvents.NewItemEvent.Set();
                }
            }
            catch (Exception ex)
            {
                OnMsg("线程启动错误" + ex.Message, MsgLevel.Err);
            }
        }
        #endregion

        #region Stop
        /// <summary>
        /// 强行终止线程
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                if (_thread != null)
                {
                    // Subclasses call Stop at the end of Run, so the worker can abort itself here.
                    // The ThreadAbortException is caught but still rethrown at the end of the
                    // catch, and the finally reports Stopped first.
                    _thread.Abort();
                }
            }
            catch (ThreadAbortException ex) { }
            // Abort refuses a suspended thread but marks it; the abort happens once it is resumed.
            catch (ThreadStateException ex) { _thread.Resume(); }
            catch (Exception ex) { }
            finally
            {
                this.OnThreadState(ThreadState.Stopped);
            }
        }
        #endregion

        #region StopImmediately
        /// <summary>
        /// 强行终止线程
        /// </summary>
        public void StopImmediately()
        {
            // Non-virtual, so this always aborts, even in subclasses whose Stop override only
            // signals the exit event.
            try
            {
                if (_thread != null)
                {
                    _thread.Abort();
                }
            }
            catch (ThreadAbortException ex) { }
            // Abort refuses a suspended thread but marks it; the abort happens once it is resumed.
            catch (ThreadStateException ex) { _thread.Resume(); }
            catch (Exception ex) { }
            finally
            {
                OnThreadState(ThreadState.Stopped);
            }
        }
        #endregion

        #region Suspend

        /// <summary>
        /// 挂起线程
        /// </summary>
        public void Suspend()
        {
            try
            {
                // A thread that is not started, stopped, aborting or already suspended is left
                // alone; the flags are tested one by one. The state event is raised before the
                // suspend takes effect.
                if (_thread != null && (_thread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped | ThreadState.Suspended
                    | ThreadState.SuspendRequested | ThreadState.AbortRequested | ThreadState.Aborted)) == 0)
                {
                    OnThreadState(ThreadState.Suspended);
                    lock (_syncSuspendLogLockObject)
                    {
                        _thread.Suspend();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region SetThreadPriority
        /// <summary>
        /// Call only after StartRun, because _thread is null until then.
        /// </summary>
        public void SetThreadPriority(ThreadPriority threadPriority)
        {
            _thread.Priority = threadPriority;
        }


        #endregion

        #region IsStop

        /// <summary>
        /// True when no thread exists yet, or it has ended or is being aborted. ThreadState is a
        /// flag set (an aborted thread reads Stopped | AbortRequested), so each flag is tested on
        /// its own. An unstarted or suspended thread counts as not stopped.
        /// </summary>
        public bool IsStop()
        {
            if (_thread != null
                && (_thread.ThreadState & (ThreadState.Stopped | ThreadState.Aborted | ThreadState.AbortRequested)) == 0
                )
                return false;
            return true;
        }
        #endregion
        #endregion

        #region 回调方法

        #region OnMsg

        //Message事件
        public event MsgEventDelegate MsgEvent;

        /// <summary>
        /// 通知Message事件
        /// </summary>
        /// <param name="msg">显示文本</param>
        /// <param name="level">信息类型</param>
        protected void OnMsg(string msg, MsgLevel level)
        {
            // Handlers run synchronously on the worker thread that raises the event.
            if (MsgEvent != null)
            {
                MsgEvent(msg, level);
            }
        }
        #endregion

        #region OnThreadState
        public event ThreadStateDelegate ThreadStateEvent;
        protected void OnThreadState(ThreadState state)
        {
            if (ThreadStateEvent != null)
            {
                ThreadStateEvent(this, state);
            }
        }
        #endregion

        #endregion

        #region 模板方法
        /// <summary>
        /// 线程模板。主要流程是：从队列中获得信息，处理信息，重复上述过程
        /// </summary>
        protected virtual void Run()
        {
        }
        #endregion



    }

}
