using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalveLia.SMS.APPCMPP2;
using TalveLia.SMS.DBFactory;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace APPCMPP2.Tests
{
    /// <summary>
    /// The program as a user starts it: a test database loaded from src/schema.sql, the ISMG
    /// stand-in on the configured port, and MainForm running its own message loop on a UI thread.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly StringWriter IsmgOut = new StringWriter();
        public readonly global::ISMG.IsmgStub Ismg;
        public readonly Thread UiThread;
        public MainForm Form;

        public AppFixture()
        {
            ResetDb();
            // J7: a row that an earlier run left in the sending state.
            DbHelper.ExecuteNonQuery("INSERT INTO mt_wait (guid, gateway_id, mobile_no, sms_content, long_serv_no, state, state_time)"
                + " VALUES ('reset-row', 'GW01', '13900000007', '上次没有发完', '1065800001', 1, NOW())");
            Ismg = new global::ISMG.IsmgStub(SysConf.Instance.ServerPort, SysConf.Instance.SPID, SysConf.Instance.PASSWD, IsmgOut);
            Ismg.Start();
            ManualResetEvent loaded = new ManualResetEvent(false);
            UiThread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Load += (s, e) => loaded.Set();
                Application.Run(Form);
            });
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            if (!loaded.WaitOne(30000)) throw new TimeoutException("MainForm did not load");
        }

        public static void ResetDb()
        {
            DbHelper.ExecuteNonQuery("DROP TABLE IF EXISTS mt_wait, mt_sent, mo_info, report_wait");
            DbHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        public static long Count(string sql, params object[] args)
        {
            return Convert.ToInt64(DbHelper.ExecuteScalar(sql, args));
        }

        public static bool Until(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Lines the stand-in printed that start with the prefix.</summary>
        public List<string> IsmgLines(string prefix)
        {
            lock (IsmgOut)
            {
                return IsmgOut.ToString().Split('\n').Where(l => l.StartsWith(prefix)).ToList();
            }
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>Clicks without waiting, for a click that opens a modal MessageBox.</summary>
        public void ClickLater(string button)
        {
            Form.BeginInvoke((Action)(() => Field<ToolStripButton>(button).PerformClick()));
        }

        public T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, Private).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, Private).Invoke(Form, args);
        }

        public string[] ListLines()
        {
            return Ui(() => Field<ListBox>("MsgListBox").Items.Cast<object>().Select(o => o.ToString()).ToArray());
        }

        /// <summary>
        /// Waits for a MessageBox, presses the button of that text and returns the box's message.
        /// </summary>
        public string AnswerMessageBox(string button)
        {
            string text = null;
            Until(() => (text = Ui(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return null;
                string message = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
                box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                return message;
            })) != null, 10);
            return text;
        }

        public void Dispose()
        {
            if (UiThread.IsAlive)
            {
                Ui(() =>
                {
                    Call("Stop");
                    Call("StopAllThreadImmediately");
                    Application.Exit();
                });
            }
            Ismg.Stop();
        }
    }

    /// <summary>
    /// Runs a class's tests in the order of their names, for jobs that build on each other.
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
