/*
 * Checks the database every 10 seconds until the exit event is set. A TestDB call that returns
 * counts as true and one that throws counts as false, and the result goes to the DBTestEvent
 * delegate if one is attached.
 */
using System;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.BusinessFactory;

namespace TalveLia.SMS.APPCMPP2.MyThread.DataThread
{
    public class DBTestThread : ThreadBase
    {
        public delegate void DBTestDelegate(bool result);

        public DBTestDelegate DBTestEvent;


        public DBTestThread(SyncEvents syncEvents)
            : base(syncEvents)
        {
        }


        protected override void Run()
        {
            do
            {
                try
                {
                    // Suspend takes this same lock, so the thread is never suspended in the middle
                    // of a test.
                    lock (_syncSuspendLogLockObject)
                    {
                        DBTestBusiness.TestDB();
                    }

                    OnDBTest(true);
                }
                catch (Exception ex)
                {
                    OnDBTest(false);
                }
            } while (!_syncEvents.ExitThreadEvent.WaitOne(10000, false));

            Stop();
        }

        private void OnDBTest(bool result)
        {
            if (DBTestEvent != null)
            {
                DBTestEvent(result);
            }
        }
    }
}
