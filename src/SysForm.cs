using System.Windows.Forms;

namespace TalveLia.SMS.APPCMPP2
{
    public class SysForm : Form
    {
    }
}
