using System.Collections.Generic;
using System.Windows.Forms;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2
{
    public class SmsForm : Form
    {
        public SmsForm(Queue<SubmitInfo> submitQueue, SyncEvents submitEvents)
        {
        }
    }
}
