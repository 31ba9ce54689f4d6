/*
 * Runs MTBusiness.UpdateMTWait once for this gateway id and the current ISMG, logging the outcome.
 * A failure is logged and retried every 5 seconds until a call succeeds or the exit event is set;
 * after that Run returns and the thread ends.
 */
using System;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2.MyThread.DataThread
{
    public class MTWaitResetThread : ThreadBase
    {
        private string _out_gateway_id;
        public MTWaitResetThread(SyncEvents syncEvents, string out_gateway_id)
            : base(syncEvents)
        {
            _out_gateway_id = out_gateway_id;
        }

        protected override void Run()
        {
            bool is_reset = false;
            do
            {
                try
                {
                    MTBusiness.UpdateMTWait(_out_gateway_id, ShareData.CurrentISMG);
                    // Setting the flag ends the loop without waiting on the exit event.
                    is_reset = true;
                    string msg = string.Format("重置数据库待下行数据{0}成功",_out_gateway_id);
                    OnMsg(msg, MsgLevel.Debug);
                }
                catch (Exception ex)
                {
                    OnMsg("重置数据库数据错误" + ex.Message, MsgLevel.Err);
                }
            } while (!is_reset && !_syncEvents.ExitThreadEvent.WaitOne(5000, false));
        }
    }
}
