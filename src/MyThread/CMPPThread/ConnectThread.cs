/*
 * Keeps the CMPP link up: while the client is not connected, it logs, calls Connect with settings
 * from SysConf and a sequence id from ShareData, logs any failure, and waits up to 10 seconds on
 * the exit event. ReceiveThread sets IsConnected from the connect response and clears it when the
 * server terminates.
 */
using System;
using System.Threading;
using TalveLia.SMS.CMPP2;

namespace TalveLia.SMS.APPCMPP2.MyThread.CMPPThread
{
    public class ConnectThread : CMPPThreadBase
    {
        public ConnectThread(CMPPClient cmppClient, SyncEvents syncEvents)
            : base(cmppClient, syncEvents)
        {
        }

        protected override void Run()
        {
            // The outer loop rechecks the connection every 20 seconds and ends only when WaitAny
            // reports the event at index 1 of EventArray.
            do
            {
                while (!_cmppClient.IsConnected)
                {
                    try
                    {
                        OnMsg("正在连接服务器...", MsgLevel.Msg);
                        _cmppClient.Connect(SysConf.Instance.ServerIP, SysConf.Instance.ServerPort,
                            SysConf.Instance.SPID, SysConf.Instance.PASSWD,
                            ShareData.SeqID);
                    }
                    catch (ThreadAbortException ex)
                    {
                    }
                    catch (Exception ex)
                    {
                        OnMsg("连接错误：[" + ex.Message + "] 请检查网络或配置文件！", MsgLevel.Err);
                    }

                    if (_syncEvents.ExitThreadEvent.WaitOne(10000, false))
                    {
                        break;
                    }
                }
            } while (!(WaitHandle.WaitAny(_syncEvents.EventArray, 20000) == 1));

            Stop();
        }
    }
}
