/*
 * Drives one running MainForm, held by AppFixture, through its UI and private members, and checks
 * the results in three places: the message list, the log files, and the lines IsmgStub prints and
 * the database tables. The tests share all state, so each one relies on the ones before it. J02
 * starts the workers that every later test needs, J09 puts the configuration file back as it found
 * it, J11 and J12 leave monitoring on and the window shown, and J99 ends the UI thread, so nothing
 * can follow it. Parallel runs are turned off for the whole assembly because all tests use one
 * process and one database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalveLia.SMS.APPCMPP2;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APPCMPP2.Tests
{
    /// <summary>
    /// Each job from the program's start: MainForm as Program.Main runs it, the ISMG stand-in and
    /// the test database. The tests run in the order of their names; the last one exits.
    /// </summary>
    [TestCaseOrderer("APPCMPP2.Tests.ByNameOrderer", "APPCMPP2.Tests")]
    public class JobTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// These are the status labels of the ten workers. J02 waits until every one shows the
        /// running text and J99 until every one shows the stopped text, so a new worker needs its
        /// label added here.
        /// </summary>
        private static readonly string[] WorkerLabels = { "STATE_CMPP", "STATE_CONNECT", "STATE_RECEIVE", "STATE_SUBMIT",
            "STATE_SUBMITRESP", "STATE_DBTEST", "STATE_GET", "STATE_SUBMITOK", "STATE_MOINFO", "STATE_REPORT" };
        private readonly AppFixture _app;

        public JobTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Builds Syslog/&lt;kind&gt;_yyyyMMdd.log under the current directory from today's date;
        /// kind is "Log" or "Err" as the tests use it. The output is read as UTF-8 so the Chinese
        /// text compares equal, and cat must be on PATH.
        /// </summary>
        private string LogFile(string kind)
        {
            string path = Path.Combine(Environment.CurrentDirectory, "Syslog", kind + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // MainForm holds the log open unshared, which Mono enforces within this process.
            using (System.Diagnostics.Process cat = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("cat", path) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 }))
            {
                return cat.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// Polls CMPPClient.IsConnected with Until's default timeout; later tests call this first
        /// because the link can drop and log in again between tests.
        /// </summary>
        private void Connected()
        {
            Assert.True(AppFixture.Until(() => _app.Field<CMPPClient>("_cmppClient").IsConnected), "not logged in");
        }

        [Fact]
        public void J01_MainWindowOpensWithTitleClockAndLog()
        {
            // The title is a fixed prefix followed by the LONGSERVNO app setting, read through the
            // UI thread.
            Assert.Equal("短信平台-" + ConfigurationManager.AppSettings["LONGSERVNO"], _app.Ui(() => _app.Form.Text));
            Assert.NotNull(_app.Field<MyControls.VistaClock>("vistaClock1").PositionRect);
            Assert.Contains(_app.ListLines(), l => l.EndsWith("日志维护成功!"));
            // The same maintenance line must reach both the list box and the log file on disk.
            Assert.Contains("日志维护成功!", LogFile("Log"));

            // A day change before the start rolls the logs but starts nothing.
            _app.Ui(() =>
            {
                // Both steps run in one UI-thread call, so a real timer tick cannot run between
                // setting the stored date and the forced OnLogTimer call; zero makes the stored
                // date differ from the current one.
                typeof(MainForm).GetField("lastLogDate", AppFixture.Private).SetValue(_app.Form, 0);
                _app.Call("OnLogTimer", _app.Form, EventArgs.Empty);
            });
            // Start has not been clicked yet (J02 comes later), so the DB test worker must still
            // be stopped after the roll.
            Assert.True(_app.Field<TalveLia.SMS.APPCMPP2.MyThread.ThreadBase>("_dbTestThread").IsStop());
        }

        [Fact]
        public void J02_StartRunsEveryWorkerAndRefusesASecondStart()
        {
            // The click is posted instead of run and waited for, so a modal message box it opens
            // does not block the test thread; AnswerMessageBox then answers it.
            _app.ClickLater("StartButton");
            Assert.True(AppFixture.Until(() => _app.Ui(() => WorkerLabels.All(l => _app.Field<Label>(l).Text == "运行中..."))));
            // A second click while running must open a box instead of starting the workers again;
            // its text is returned and compared.
            _app.ClickLater("StartButton");
            Assert.Equal("连接已经启动！", _app.AnswerMessageBox("OK"));
        }

        [Fact]
        public void J03_LogsInKeepsTheLinkAndLogsInAgainAfterTerminate()
        {
            Connected();
            Assert.Contains(_app.ListLines(), l => l.Contains("连接成功"));
            // With no traffic the client must send its own ACTIVE_TEST to keep the link alive.
            Assert.True(AppFixture.Until(() => _app.IsmgLines("ACTIVE_TEST seq=").Count > 0), "no ACTIVE_TEST while idle");

            // An ACTIVE_TEST from the server side must be answered with ACTIVE_TEST_RESP.
            _app.Ismg.SendActiveTest();
            Assert.True(AppFixture.Until(() => _app.IsmgLines("ACTIVE_TEST_RESP").Count > 0));

            // Counting CONNECT lines first means the check below needs a new login, not just the
            // one from the start.
            int logins = _app.IsmgLines("CONNECT seq").Count;
            _app.Ismg.SendTerminate();
            Assert.True(AppFixture.Until(() => _app.IsmgLines("CONNECT seq").Count > logins), "no new login after TERMINATE");
            Assert.Contains(_app.ListLines(), l => l.Contains("服务器主动断开连接"));
            Connected();

            // A response that no case handles, here a failed CANCEL_RESP, leaves the link as it is.
            Queue<byte[]> received = _app.Field<Queue<byte[]>>("_cmppReceiveQueue");
            // The enqueue happens under the queue's SyncRoot, the lock this test uses for the
            // shared queue; NewItemEvent then wakes the worker that reads it.
            lock (((System.Collections.ICollection)received).SyncRoot)
            {
                // A 12-byte header (Total_Length 13, Command_Id 0x80000007, Sequence_Id 9)
                // followed by one result byte of 1.
                received.Enqueue(new byte[] { 0, 0, 0, 13, 0x80, 0, 0, 7, 0, 0, 0, 9, 1 });
            }
            _app.Field<SyncEvents>("_cmppSyncEvents").NewItemEvent.Set();
            // Nothing observable signals that the packet was handled, so a fixed wait gives the
            // worker time.
            Thread.Sleep(1000);
            Assert.True(_app.Field<CMPPClient>("_cmppClient").IsConnected);
            // The result byte of 1 must not be read as a refused CONNECT_RESP.
            Assert.DoesNotContain(_app.ListLines(), l => l.Contains("CONNECT_RESP 状态=1"));
        }

        [Fact]
        public void J04_SendsWaitingRowsAndRecordsTheirReports()
        {
            Connected();
            // 9 characters repeated 17 times gives 153; at 67 per part that makes three parts of
            // 67, 67 and 19.
            string longText = string.Concat(Enumerable.Repeat("长短信内容分成三条", 17));
            DbHelperInsert("short-row", "13900000001", "短信测试一");
            DbHelperInsert("long-row", "13900000002", longText);
            DbHelperInsert("wap-row", "13900000004", "新品上市", "http://wap.example.cn/新品?id=1");

            // J4: sent, recorded with the stand-in's Msg_Id and the time of sending, wait rows deleted;
            // the long text in parts, the row with a wap_url as a WAP Push.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_sent WHERE guid IN ('short-row','long-row','wap-row') AND msg_id > 0") == 3, 40));
            Assert.Equal(2, AppFixture.Count("SELECT COUNT(*) FROM mt_sent WHERE guid IN ('short-row','long-row') AND submit_time > NOW() - INTERVAL 1 HOUR"));
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_wait") == 0));
            // The row with a wap_url must go out as fmt=4 with the URL and text at the end of the
            // line, exactly once.
            Assert.Single(_app.IsmgLines("SUBMIT").Where(l => l.Contains("mobile=13900000004") && l.Contains(" fmt=4 ")
                && l.EndsWith(" wap=http://wap.example.cn/新品?id=1 text=新品上市")));
            Assert.Single(_app.IsmgLines("SUBMIT").Where(l => l.Contains("mobile=13900000001") && l.EndsWith("text=短信测试一")));
            List<string> parts = _app.IsmgLines("SUBMIT").Where(l => l.Contains("mobile=13900000002")).ToList();
            // The fourth space-separated field of each line is part=i/n, and the lines come in
            // sending order, so this checks the order of the parts as well.
            Assert.Equal(new[] { "part=1/3", "part=2/3", "part=3/3" }, parts.Select(l => l.Split(' ')[3]));
            // Joining everything after "text=" in each part must rebuild the original text, so no
            // character is lost or repeated at the 67-character boundaries.
            Assert.Equal(longText, string.Concat(parts.Select(l => l.Substring(l.IndexOf("text=") + 5))));

            // J5: the reports mark the records delivered; those of the later parts match no record and wait.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_sent WHERE guid IN ('short-row','long-row') AND report_stat='DELIVRD'") == 2));
            // Three parts were sent but only one record matched a report; the reports of the other
            // two parts wait in report_wait, which gives the count of 2.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM report_wait WHERE mobile_no='13900000002' AND stat='DELIVRD'") == 2));

            // A Guid seen before is deleted from the wait table and not sent again.
            DbHelperInsert("short-row", "13900000001", "短信测试一");
            // An empty wait table alone does not prove that nothing was sent; the second of sleep
            // gives a wrong resend time to show up before Single counts the lines.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_wait") == 0));
            Thread.Sleep(1000);
            Assert.Single(_app.IsmgLines("SUBMIT").Where(l => l.Contains("mobile=13900000001")));

            // A SUBMIT left unanswered is sent again after ReSubmitInterval, then recorded.
            _app.Ismg.HoldSubmits = 1;
            DbHelperInsert("held-row", "13900000003", "重提测试");
            // The 20 s timeout has to cover ReSubmitInterval as well as the second round trip.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_sent WHERE guid='held-row' AND msg_id > 0") == 1, 20));
            // Exactly two SUBMITs: the one left unanswered and the one sent again.
            Assert.Equal(2, _app.IsmgLines("SUBMIT").Count(l => l.Contains("mobile=13900000003") && l.EndsWith("text=重提测试")));
        }

        private static void DbHelperInsert(string guid, string mobile, string text, string wapUrl = "")
        {
            TalveLia.SMS.DBFactory.DbHelper.ExecuteNonQuery("INSERT INTO mt_wait (guid, gateway_id, mobile_no, sms_content, long_serv_no, wap_url)"
                + " VALUES (@p0, 'GW01', @p1, @p2, '1065800001', @p3)", guid, mobile, text, wapUrl);
        }

        [Fact]
        public void J06_StoresAnMoMessage()
        {
            Connected();
            // SendMo goes to the most recent login and returns whether it could send.
            Assert.True(_app.Ismg.SendMo("13900000006", "10658000016", "上行短信测试"));
            // program_id must be GW01, the same gateway id that DbHelperInsert writes.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mo_info WHERE mobile_no='13900000006' AND long_serv_no='10658000016'"
                + " AND sms_content='上行短信测试' AND program_id='GW01'") == 1));
        }

        [Fact]
        public void J07_RowLeftSendingByAnEarlierRunIsSent()
        {
            // No test here inserts reset-row, so it must already be in the database, left in the
            // sending state, when the program starts; 40 s allows for it to be picked up again.
            Assert.True(AppFixture.Until(() => AppFixture.Count("SELECT COUNT(*) FROM mt_sent WHERE guid='reset-row' AND msg_id > 0") == 1, 40));
            Assert.Single(_app.IsmgLines("SUBMIT").Where(l => l.EndsWith("text=上次没有发完")));
        }

        [Fact]
        public void J08_TestMessageIsSentAndAnEmptyFieldIsRefused()
        {
            Connected();
            // The form gets MainForm's own submit queue and events, so a message typed into it
            // goes through the same sending worker.
            Queue<SubmitInfo> queue = _app.Field<Queue<SubmitInfo>>("_submitQueue");
            // The form is created on the UI thread because WinForms controls belong to the thread
            // that creates them.
            SmsForm sms = _app.Ui(() => new SmsForm(queue, _app.Field<SyncEvents>("_submitEvents")));
            _app.Ui(() =>
            {
                sms.Show();
                sms.Controls.Find("MobileTextBox", true)[0].Text = "13900000008";
                sms.Controls.Find("ContentTextBox", true)[0].Text = "测试短信发送";
                ((Button)sms.Controls.Find("SendButton", true)[0]).PerformClick();
            });
            Assert.True(AppFixture.Until(() => _app.IsmgLines("SUBMIT").Any(l => l.Contains("mobile=13900000008") && l.EndsWith("text=测试短信发送"))));
            Assert.True(AppFixture.Until(() => _app.ListLines().Any(l => l.Contains("发送短信 手机号码=[13900000008]"))));

            // A single space counts as an empty number.
            _app.Ui(() => sms.Controls.Find("MobileTextBox", true)[0].Text = " ");
            // BeginInvoke instead of Ui: the refusal box is modal, and Ui would not return until
            // someone answered it.
            _app.Form.BeginInvoke((Action)(() => ((Button)sms.Controls.Find("SendButton", true)[0]).PerformClick()));
            Assert.Equal("请输入手机号码！", _app.AnswerMessageBox("OK"));
            // The refused message must never reach the queue; the SyncRoot lock is taken because
            // the workers share the queue.
            lock (((System.Collections.ICollection)queue).SyncRoot)
            {
                Assert.Empty(queue);
            }
            _app.Ui(() => sms.Close());
        }

        [Fact]
        public void J09_SettingsAreShownAndSavedToTheConfigurationFile()
        {
            SysForm sys = _app.Ui(() => { SysForm f = new SysForm(); f.Show(); return f; });
            Func<string, TextBox> box = name => (TextBox)sys.Controls.Find(name, true)[0];
            // 17890 is the ServerPort value in the test configuration.
            Assert.Equal("17890", _app.Ui(() => box("ServerPort").Text));
            // The file text is kept both to prove that a refused save writes nothing and to
            // restore it at the end.
            string before = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            // A port that is not numeric is refused; the message names the field and the file must
            // stay the same byte for byte.
            _app.Ui(() => box("ServerPort").Text = "17a90");
            _app.Form.BeginInvoke((Action)(() => ((Button)sys.Controls.Find("SaveButton", true)[0]).PerformClick()));
            Assert.Contains("ServerPort", _app.AnswerMessageBox("OK"));
            Assert.Equal(before, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));

            _app.Ui(() => { box("ServerPort").Text = "17890"; box("MsgListBoxMaxRow").Text = "999"; });
            _app.Form.BeginInvoke((Action)(() => ((Button)sys.Controls.Find("SaveButton", true)[0]).PerformClick()));
            _app.AnswerMessageBox("OK");
            // OpenExeConfiguration reads the file again from disk, unlike
            // ConfigurationManager.AppSettings, which keeps the values it loaded first.
            Assert.Equal("999", ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["MsgListBoxMaxRow"].Value);
            _app.Ui(() => sys.Close());
            // Opened again, the form shows what was saved.
            sys = _app.Ui(() => { SysForm f = new SysForm(); f.Show(); return f; });
            Assert.Equal("999", _app.Ui(() => box("MsgListBoxMaxRow").Text));
            // Writing the old text back returns the settings to where they were for later runs.
            File.WriteAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, before);
            _app.Ui(() => sys.Close());
        }

        [Fact]
        public void J10_HelpOpensTheAboutWindow()
        {
            _app.Ui(() => _app.Field<ToolStripButton>("toolStripButton_Explain").PerformClick());
            // Single fails if no AboutForm is open or if more than one is.
            AboutForm about = _app.Ui(() => Application.OpenForms.OfType<AboutForm>().Single());
            Assert.True(_app.Ui(() => about.Visible));
            _app.Ui(() => about.Close());
        }

        [Fact]
        public void J11_StopMonitoringKeepsLinesOffTheListButInTheLog()
        {
            // HideMsgButton turns monitoring off; the row count taken next is the baseline.
            _app.Ui(() => _app.Field<ToolStripButton>("HideMsgButton").PerformClick());
            int shown = _app.ListLines().Length;
            // OnMsg is called directly, as the workers' messages would arrive, with level Sys.
            _app.Ui(() => _app.Call("OnMsg", "监视停止时的消息", MsgLevel.Sys));
            Assert.Equal(shown, _app.ListLines().Length);
            Assert.Contains("监视停止时的消息", LogFile("Log"));

            // Monitoring is turned back on so J15 finds a line to select.
            _app.Ui(() => _app.Field<ToolStripButton>("ShowMsgButton").PerformClick());
            _app.Ui(() => _app.Call("OnMsg", "监视开始后的消息", MsgLevel.Sys));
            Assert.Contains(_app.ListLines(), l => l.EndsWith("监视开始后的消息"));
        }

        [Fact]
        public void J12_HideAndCloseGoToTheTrayAndTheIconShowsTheWindow()
        {
            NotifyIcon icon = _app.Field<NotifyIcon>("notifyIcon");
            _app.Ui(() => _app.Field<ToolStripButton>("HideSystem").PerformClick());
            Assert.False(_app.Ui(() => _app.Form.Visible));
            // The tray icon stays visible while the window is hidden.
            Assert.True(icon.Visible);
            _app.Ui(() => _app.Call("notifyIcon_Click", icon, EventArgs.Empty));
            Assert.True(_app.Ui(() => _app.Form.Visible));

            // Close is caught and only hides the window, so the program keeps running.
            _app.Ui(() => _app.Form.Close());
            Assert.False(_app.Ui(() => _app.Form.Visible));
            Assert.True(icon.Visible);
            // The window is shown again and monitoring turned on, so later tests start in the same
            // state as before.
            _app.Ui(() => _app.Call("notifyIcon_Click", icon, EventArgs.Empty));
            _app.Ui(() => _app.Field<ToolStripButton>("ShowMsgButton").PerformClick());
        }

        [Fact]
        public void J14_ErrorsGoToTheErrorLog()
        {
            _app.Ui(() => _app.Call("OnMsg", "测试错误消息", MsgLevel.Err));
            // An Err message goes to the Err log with the !Error! prefix and must not also go to
            // the ordinary log.
            Assert.Contains("!Error!：测试错误消息", LogFile("Err"));
            Assert.DoesNotContain("测试错误消息", LogFile("Log"));
        }

        [Fact]
        public void J15_DoubleClickShowsTheLineWhole()
        {
            string line = _app.Ui(() =>
            {
                ListBox list = _app.Field<ListBox>("MsgListBox");
                // The double-click handler works on the selected row, so row 0 is selected first
                // and its text kept for the comparison.
                list.SelectedIndex = 0;
                return list.Items[0].ToString();
            });
            // The handler opens a modal box, so it is posted instead of called through Ui.
            _app.Form.BeginInvoke((Action)(() => _app.Call("MsgListBox_DoubleClick", _app.Form, EventArgs.Empty)));
            Assert.Equal(line, _app.AnswerMessageBox("OK"));
        }

        [Fact]
        public void J99_ExitAsksSendsTerminateStopsEveryWorkerAndEnds()
        {
            Connected();
            _app.ClickLater("ExitButton");
            // Answering No must keep the program alive; the half-second sleep gives a wrong
            // shutdown time to begin.
            Assert.Equal("您确定要退出吗？", _app.AnswerMessageBox("No"));
            Thread.Sleep(500);
            Assert.True(_app.UiThread.IsAlive);

            _app.ClickLater("ExitButton");
            _app.AnswerMessageBox("Yes");
            // After Yes the UI thread must end by itself within 14 s.
            Assert.True(_app.UiThread.Join(14000), "the program did not end by itself");
            // The TERMINATE line can come slightly after the thread ends, so it gets its own 5 s
            // poll.
            Assert.True(AppFixture.Until(() => _app.IsmgLines("TERMINATE seq=").Count > 0, 5));
            // The labels are still readable after the UI thread has ended, and every one must show
            // the stopped text.
            Assert.All(WorkerLabels, l => Assert.Equal("停止！", _app.Field<Label>(l).Text));
        }
    }
}
