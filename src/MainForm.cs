/*
 * Runs the main window of a CMPP SMS gateway client: it builds one CMPPClient and a set of worker
 * threads, links them with shared queues and SyncEvents pairs, and shows their states and
 * messages. The constructor calls InitializeComponent and then InitData, which opens the day's
 * logs and wires every worker. Start only runs the database test thread; its DBTestEvent calls
 * ThreadAllStart, which starts every worker on success and suspends them on the first failure.
 * Every worker message goes through OnMsg into the log files and, while monitoring is on, into the
 * list box on the UI thread. Exit is two steps: Stop signals the workers, then exitTimer polls
 * once a second until they report stopped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;
using SysCon = System.Configuration.ConfigurationSettings;

namespace TalveLia.SMS.APPCMPP2
{
    public class MainForm : Form
    {
        #region Fields

        /// <summary>
        /// Raw packets from the client; the same instance and _cmppSyncEvents go to both CMPPClient
        /// and ReceiveThread. The 1000 is only an initial capacity, since Queue grows as needed.
        /// </summary>
        private Queue<byte[]> _cmppReceiveQueue = new Queue<byte[]>(1000);

        private SyncEvents _cmppSyncEvents = new SyncEvents();

        /// <summary>
        /// Set by the client's ErrorEvent handler to wake ConnectThread; SubmitThread gets the same
        /// object.
        /// </summary>
        private SyncEvents _connectEvents = new SyncEvents();

        /// <summary>
        /// Starts true so the first failed database test logs and suspends the workers; later
        /// failures in a row do nothing until a success sets it true again.
        /// </summary>
        private bool _dbTestLastResult = true;

        /// <summary>
        /// Shared by the database test, MT reset and GetMTWait threads.
        /// </summary>
        private SyncEvents _exitEvents = new SyncEvents();

        /// <summary>
        /// Only controls the list box display in OnMsg; the log files are written either way.
        /// </summary>
        private bool _isShow = true;

        private SyncEvents _moinfoEvents = new SyncEvents();

        /// <summary>
        /// Given to ReceiveThread and MOInfoThread, with _moinfoEvents as its signal.
        /// </summary>
        private Queue<MOInfo> _moinfoQueue = new Queue<MOInfo>(1000);

        private SyncEvents _reportEvents = new SyncEvents();

        /// <summary>
        /// Given to ReceiveThread and ReportThread, with _reportEvents as its signal.
        /// </summary>
        private Queue<ReportInfo> _reportQueue = new Queue<ReportInfo>(1000);

        /// <summary>
        /// Shared by SubmitThread and SubmitRespThread; each gets _syncSlidingWindowDicObject with
        /// it as the lock that guards it.
        /// </summary>
        private Dictionary<ulong, SubmitInfo> _slidingWindowDic = new Dictionary<ulong, SubmitInfo>(16);

        private SyncEvents _slidingWindowEvents = new SyncEvents();

        /// <summary>
        /// Shared by GetMTWaitThread, SubmitThread and every SmsForm opened from the toolbar.
        /// </summary>
        private SyncEvents _submitEvents = new SyncEvents();

        private SyncEvents _submitOKEvents = new SyncEvents();

        /// <summary>
        /// Given to SubmitRespThread and SubmitOKThread, with _submitOKEvents as its signal.
        /// </summary>
        private Queue<SubmitInfo> _submitOKQueue = new Queue<SubmitInfo>(1000);

        /// <summary>
        /// Filled by GetMTWaitThread and by SmsForm, and given to SubmitThread and SubmitOKThread.
        /// </summary>
        private Queue<SubmitInfo> _submitQueue = new Queue<SubmitInfo>(1000);

        private SyncEvents _submitRespEvents = new SyncEvents();

        /// <summary>
        /// Raw submit-response packets, given to ReceiveThread and SubmitRespThread, with
        /// _submitRespEvents as their signal.
        /// </summary>
        private Queue<byte[]> _submitRespQueue = new Queue<byte[]>(1000);

        /// <summary>
        /// Held both by AddErrLog and by OpenLogFile while it swaps the error writer, so a write
        /// never meets a writer half replaced.
        /// </summary>
        private object _SyncErrLogLockObject = new object();

        /// <summary>
        /// Same role as the error lock, for the message log writer.
        /// </summary>
        private object _SyncMsgLogLockObject = new object();

        private object _syncSlidingWindowDicObject = new object();

        /// <summary>
        /// Date string from Common.Utils.GetDate used in the error log file name; OpenLogFile sets
        /// it again on each roll.
        /// </summary>
        private string errfilename = Common.Utils.GetDate();

        /// <summary>
        /// Its Tick handler is attached in InitData, but only ExitButton_Click starts it.
        /// </summary>
        private System.Windows.Forms.Timer exitTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Day of the month only; OnLogTimer compares it to the current day to roll the logs.
        /// </summary>
        private int lastLogDate = DateTime.Now.Day;

        private string logfilename = Common.Utils.GetDate();

        /// <summary>
        /// Started in InitData and never stopped; it ticks every 10 seconds for the whole life of
        /// the form.
        /// </summary>
        private System.Windows.Forms.Timer logTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Null until the first OpenLogFile call and replaced on each daily roll; the same holds
        /// for the other three stream fields.
        /// </summary>
        private System.IO.FileStream errlogfile;

        private System.IO.StreamWriter errwrite;

        private System.IO.FileStream msglogfile;

        private System.IO.StreamWriter msgwrite;

        #endregion Fields

        #region Controls

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.BindingNavigator bindingNavigator;

        private System.Windows.Forms.ToolStripStatusLabel copyright;

        private System.Windows.Forms.ToolStripStatusLabel empty;

        private System.Windows.Forms.ToolStripButton ExitButton;

        private System.Windows.Forms.ToolStripButton HideMsgButton;

        private System.Windows.Forms.ToolStripButton HideSystem;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.Label label7;

        private System.Windows.Forms.ToolStripStatusLabel mail;

        private System.Windows.Forms.ListBox MsgListBox;

        private System.Windows.Forms.NotifyIcon notifyIcon;

        private System.Windows.Forms.Panel panel_stat1;

        private System.Windows.Forms.Panel panel1;

        private System.Windows.Forms.Panel panel10;

        private System.Windows.Forms.Panel panel11;

        private System.Windows.Forms.Panel panel2;

        private System.Windows.Forms.Panel panel3;

        private System.Windows.Forms.Panel panel4;

        private System.Windows.Forms.Panel panel5;

        private System.Windows.Forms.Panel panel6;

        private System.Windows.Forms.Panel panel7;

        private System.Windows.Forms.Panel panel8;

        private System.Windows.Forms.Panel panel9;

        private System.Windows.Forms.ToolStripButton SetSysButton;

        private System.Windows.Forms.ToolStripButton ShowMsgButton;

        private System.Windows.Forms.ToolStripButton SmsButton;

        private System.Windows.Forms.Splitter splitter1;

        private System.Windows.Forms.Splitter splitter2;

        private System.Windows.Forms.ToolStripButton StartButton;

        /// <summary>
        /// The STATE_ labels are changed only by OnSetState, chosen by OnThreadState.
        /// </summary>
        private System.Windows.Forms.Label STATE_CMPP;

        private System.Windows.Forms.Label STATE_CONNECT;

        private System.Windows.Forms.Label STATE_DBTEST;

        private System.Windows.Forms.Label STATE_GET;

        private System.Windows.Forms.Label STATE_MOINFO;

        private System.Windows.Forms.Label STATE_RECEIVE;

        private System.Windows.Forms.Label STATE_REPORT;

        private System.Windows.Forms.Label STATE_SUBMIT;

        private System.Windows.Forms.Label STATE_SUBMITOK;

        private System.Windows.Forms.Label STATE_SUBMITRESP;

        private System.Windows.Forms.StatusStrip statusStrip;

        private System.Windows.Forms.Label ThreadClearLable;

        private System.Windows.Forms.Label ThreadDealLable;

        private System.Windows.Forms.Label ThreadGetLable;

        private System.Windows.Forms.Label ThreadOnTimeLable;

        private System.Windows.Forms.Label ThreadScanLable;

        private System.Windows.Forms.Label ThreadSendLable;

        private System.Windows.Forms.Label ThreadServiceLable;

        private System.Windows.Forms.Label ThreadSynchLable;

        private System.Windows.Forms.ToolStripButton toolStripButton_Explain;

        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;

        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;

        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;

        private MyControls.VistaClock vistaClock1;

        #endregion Controls

        #region Constructors

        /// <summary>
        /// InitializeComponent must come first: InitData's OpenLogFile calls OnMsg, which writes to
        /// MsgListBox while _isShow is true.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            InitData();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// A failure to write is swallowed, including a null or closed writer before the first
        /// open, so logging never throws to a worker.
        /// </summary>
        private void AddErrLog(string msg)
        {
            try
            {
                lock (_SyncErrLogLockObject)
                {
                    errwrite.WriteLine(msg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like AddErrLog, but for the message log; all errors are ignored.
        /// </summary>
        private void AddMsgLog(string msg)
        {
            try
            {
                lock (_SyncMsgLogLockObject)
                {
                    msgwrite.WriteLine(msg);
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stop sets _allowExit and asks the workers to stop; the timer then waits for them in
        /// OnExitTime.
        /// </summary>
        private void ExitButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "您确定要退出吗？", "提示", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }
            // Stop must run before the timer starts, or the first ticks could find the workers
            // still running.
            Stop();
            exitTimer.Start();
        }

        /// <summary>
        /// Does nothing when monitoring is already off. ShowMsg is called directly, so the stop
        /// note still appears after _isShow goes false.
        /// </summary>
        private void HideMsgButton_Click(object sender, EventArgs e)
        {
            if (_isShow)
            {
                _isShow = false;

                string msg = string.Format("{0} ：停止监视", Common.Utils.GetDateTime());

                ShowMsg(msg);
            }
        }

        /// <summary>
        /// Hides the window, shows the tray icon so notifyIcon_Click can bring it back, and turns
        /// monitoring off.
        /// </summary>
        private void HideSystem_Click(object sender, EventArgs e)
        {
            this.Hide();
            this.notifyIcon.Visible = true;
            HideMsgButton_Click(sender, e);
        }

        /// <summary>
        /// Creates every worker and event link once; nothing here starts a worker except logTimer,
        /// which starts ticking at once.
        /// </summary>
        private void InitData()
        {
            //启动打开日志文件
            OpenLogFile();

            //退出定时器启动
            exitTimer.Interval = 1000;
            // The handler is attached here, but the timer stays off until the user confirms exit.
            exitTimer.Tick += new EventHandler(OnExitTime);

            //日志处理定时器启动
            logTimer.Interval = 10000;
            logTimer.Tick += new EventHandler(OnLogTimer);
            logTimer.Start();

            //判断数据库连接线程启动
            _dbTestThread = new MyThread.DataThread.DBTestThread(_exitEvents);
            // The database test result alone drives startup: true starts all workers and false
            // suspends them, through ThreadAllStart.
            _dbTestThread.DBTestEvent += (result) =>
                {
                    ThreadAllStart(result);
                };

            _cmppClient = new CMPPClient(_cmppReceiveQueue, _cmppSyncEvents);
            // Any client error is logged as Err and also wakes ConnectThread through
            // _connectEvents.
            _cmppClient.ErrorEvent += (err) =>
            {
                this.OnMsg("接口错误：" + err, MsgLevel.Err);
                _connectEvents.NewItemEvent.Set();
            };
            _cmppClient.MsgEvent += (msg) => { this.OnMsg(msg, MsgLevel.Msg); };

            // SysConf.Instance.ProgramID is passed both here and to GetMTWaitThread.
            _mtWaitResetThread = new MyThread.DataThread.MTWaitResetThread(_exitEvents, SysConf.Instance.ProgramID);

            _connectThread = new MyThread.CMPPThread.ConnectThread(_cmppClient, _connectEvents);
            // ReceiveThread gets the raw receive queue and the MO, report and submit-response
            // queues, each with its SyncEvents.
            _receiveThread = new MyThread.CMPPThread.ReceiveThread(_cmppClient, _cmppSyncEvents, _cmppReceiveQueue,
                _moinfoQueue, _moinfoEvents, _reportQueue, _reportEvents, _submitRespQueue, _submitRespEvents);
            _submitRespThread = new MyThread.CMPPThread.SubmitRespThread(_cmppClient, _submitRespEvents,
                _syncSlidingWindowDicObject, _slidingWindowDic, _slidingWindowEvents,
                _submitOKQueue, _submitOKEvents, _submitRespQueue);
            // SubmitThread shares the sliding window dictionary and lock with SubmitRespThread,
            // and gets _connectEvents so it can signal ConnectThread.
            _submitThread = new MyThread.CMPPThread.SubmitThread(_cmppClient, _submitEvents, _submitQueue,
                _syncSlidingWindowDicObject, _slidingWindowDic, _slidingWindowEvents, _connectEvents//连接线程的事件句柄
                , 1//初始发送速度
                , SysConf.Instance.SlidingWindowSize//窗口大小
                , SysConf.Instance.ReSubmitInterval//超时重发时间
                , SysConf.Instance.ActiveTestInterval//心跳间隔时间
                );
            //SMS库查询线程
            _getMTWaitThread = new MyThread.DataThread.GetMTWaitThread(_exitEvents, _submitQueue, _submitEvents, SysConf.Instance.ProgramID);
            _moinfoThread = new MyThread.DataThread.MOInfoThread(_moinfoEvents, _moinfoQueue);
            _reportThread = new MyThread.DataThread.ReportThread(_reportEvents, _reportQueue);
            // SubmitOKThread gets both the submit queue and the submit-OK queue.
            _submitOKThread = new MyThread.CMPPThread.SubmitOKThread(_submitOKEvents, _submitQueue, _submitOKQueue);

            // _dbTestThread gets no MsgEvent handler here; the client's messages come in through
            // the lambda above.
            _mtWaitResetThread.MsgEvent += this.OnMsg;
            _connectThread.MsgEvent += this.OnMsg;
            _receiveThread.MsgEvent += this.OnMsg;
            _moinfoThread.MsgEvent += this.OnMsg;
            _reportThread.MsgEvent += this.OnMsg;
            _submitRespThread.MsgEvent += this.OnMsg;
            _submitThread.MsgEvent += this.OnMsg;
            _getMTWaitThread.MsgEvent += this.OnMsg;
            _submitOKThread.MsgEvent += this.OnMsg;

            // OnThreadState picks a label by the sender's type name. _mtWaitResetThread gets no
            // handler, so it has no label.
            _connectThread.ThreadStateEvent += this.OnThreadState;
            _receiveThread.ThreadStateEvent += this.OnThreadState;
            _moinfoThread.ThreadStateEvent += this.OnThreadState;
            _reportThread.ThreadStateEvent += this.OnThreadState;
            _submitRespThread.ThreadStateEvent += this.OnThreadState;
            _submitThread.ThreadStateEvent += this.OnThreadState;
            _getMTWaitThread.ThreadStateEvent += this.OnThreadState;
            _submitOKThread.ThreadStateEvent += this.OnThreadState;
            _cmppClient.ThreadStateEvent += this.OnThreadState;
            _dbTestThread.ThreadStateEvent += this.OnThreadState;
        }

        /// <summary>
        /// 初始化软件相关参数
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));

            //分割线
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.splitter1 = new System.Windows.Forms.Splitter();

            //任务栏信息显示
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);

            this.ShowMsgButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.HideMsgButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigator = new System.Windows.Forms.BindingNavigator(this.components);

            //管理面板的参数设置
            this.SetSysButton = new System.Windows.Forms.ToolStripButton();

            this.SmsButton = new System.Windows.Forms.ToolStripButton();

            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();

            this.HideSystem = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_Explain = new System.Windows.Forms.ToolStripButton();
            this.StartButton = new System.Windows.Forms.ToolStripButton();
            this.ExitButton = new System.Windows.Forms.ToolStripButton();

            //状态条管理
            this.copyright = new System.Windows.Forms.ToolStripStatusLabel();
            this.empty = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.mail = new System.Windows.Forms.ToolStripStatusLabel();

            //右边部分业务线程信息界面相关设置
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel11 = new System.Windows.Forms.Panel();
            this.STATE_REPORT = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panel10 = new System.Windows.Forms.Panel();
            this.STATE_DBTEST = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel9 = new System.Windows.Forms.Panel();
            this.STATE_SUBMITOK = new System.Windows.Forms.Label();
            this.ThreadSynchLable = new System.Windows.Forms.Label();
            this.panel8 = new System.Windows.Forms.Panel();
            this.STATE_MOINFO = new System.Windows.Forms.Label();
            this.ThreadOnTimeLable = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.STATE_GET = new System.Windows.Forms.Label();
            this.ThreadScanLable = new System.Windows.Forms.Label();
            this.vistaClock1 = new MyControls.VistaClock();//时钟
            this.panel5 = new System.Windows.Forms.Panel();
            this.STATE_SUBMITRESP = new System.Windows.Forms.Label();
            this.ThreadServiceLable = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.STATE_SUBMIT = new System.Windows.Forms.Label();
            this.ThreadSendLable = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.STATE_RECEIVE = new System.Windows.Forms.Label();
            this.ThreadClearLable = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.STATE_CONNECT = new System.Windows.Forms.Label();
            this.ThreadDealLable = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.STATE_CMPP = new System.Windows.Forms.Label();
            this.ThreadGetLable = new System.Windows.Forms.Label();
            this.panel_stat1 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();

            //左边工作日志信息显示
            this.MsgListBox = new System.Windows.Forms.ListBox();

            ((System.ComponentModel.ISupportInitialize)(this.bindingNavigator)).BeginInit();
            this.bindingNavigator.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel_stat1.SuspendLayout();
            this.SuspendLayout();

            // 
            // splitter2
            // 
            this.splitter2.BackColor = System.Drawing.SystemColors.Control;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(0, 594);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(967, 3);
            this.splitter2.TabIndex = 38;
            this.splitter2.TabStop = false;

            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.Lavender;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(967, 38);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 559);
            this.splitter1.TabIndex = 36;
            this.splitter1.TabStop = false;

            //
            // notifyIcon
            // 
            this.notifyIcon.Text = "移动网关客户端";
            // Without an icon a NotifyIcon shows nothing in the tray, and the hidden window could not come back.
            this.notifyIcon.Icon = this.Icon;
            this.notifyIcon.Click += new System.EventHandler(this.notifyIcon_Click);

            // 
            // ShowMsgButton
            // 
            this.ShowMsgButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.ShowMsgButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ShowMsgButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ShowMsgButton.Name = "ShowMsgButton";
            this.ShowMsgButton.Size = new System.Drawing.Size(135, 35);
            this.ShowMsgButton.Text = "开始监视";
            this.ShowMsgButton.Click += new EventHandler(ShowMsgButton_Click);

            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 38);

            // 
            // HideMsgButton
            // 
            this.HideMsgButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.HideMsgButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.HideMsgButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.HideMsgButton.Name = "HideMsgButton";
            this.HideMsgButton.Size = new System.Drawing.Size(135, 35);
            this.HideMsgButton.Text = "停止监视";
            this.HideMsgButton.Click += new System.EventHandler(this.HideMsgButton_Click);

            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 38);

            // 
            // bindingNavigator
            // 
            this.bindingNavigator.AddNewItem = null;
            this.bindingNavigator.AutoSize = false;
            this.bindingNavigator.BackColor = System.Drawing.SystemColors.Control;
            this.bindingNavigator.CountItem = null;
            this.bindingNavigator.DeleteItem = null;
            this.bindingNavigator.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.bindingNavigator.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SetSysButton,
            this.SmsButton,//“短信”按钮
            this.toolStripSeparator1,
            this.ShowMsgButton,
            this.toolStripSeparator2,
            this.HideMsgButton,
            this.toolStripSeparator3,
            this.HideSystem,
            this.toolStripSeparator4,
            this.toolStripButton_Explain,//管理面板添加“帮助”
            this.StartButton,//管理面板添加“启动”
            this.ExitButton});//管理面板添加“退出”
            this.bindingNavigator.Location = new System.Drawing.Point(0, 0);
            this.bindingNavigator.MoveFirstItem = null;
            this.bindingNavigator.MoveLastItem = null;
            this.bindingNavigator.MoveNextItem = null;
            this.bindingNavigator.MovePreviousItem = null;
            this.bindingNavigator.Name = "bindingNavigator";
            this.bindingNavigator.PositionItem = null;
            this.bindingNavigator.Size = new System.Drawing.Size(970, 38);
            this.bindingNavigator.Stretch = true;
            this.bindingNavigator.TabIndex = 33;
            this.bindingNavigator.Text = "bindingNavigator1";

            // 
            // SetSysButton
            // 
            this.SetSysButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.SetSysButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.SetSysButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SetSysButton.Name = "SetSysButton";
            this.SetSysButton.Size = new System.Drawing.Size(135, 35);
            this.SetSysButton.Text = "参数设置";
            this.SetSysButton.Click += new System.EventHandler(this.SetSysButton_Click);

            // 
            // SmsButton
            // 
            this.SmsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.SmsButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.SmsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SmsButton.Name = "SmsButton";
            this.SmsButton.Size = new System.Drawing.Size(135, 35);
            this.SmsButton.Text = "测试短信";
            this.SmsButton.Click += new System.EventHandler(this.SmsButton_Click);

            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 38);

            // 
            // HideSystem
            // 
            this.HideSystem.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.HideSystem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.HideSystem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.HideSystem.Name = "HideSystem";
            this.HideSystem.Size = new System.Drawing.Size(135, 35);
            this.HideSystem.Text = "隐藏窗口";
            this.HideSystem.Click += new System.EventHandler(this.HideSystem_Click);

            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 38);

            // 
            // toolStripButton_Explain
            // 
            this.toolStripButton_Explain.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.toolStripButton_Explain.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_Explain.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Explain.Name = "toolStripButton_Explain";
            this.toolStripButton_Explain.Size = new System.Drawing.Size(135, 35);
            this.toolStripButton_Explain.Text = "帮助信息";
            this.toolStripButton_Explain.Click += new System.EventHandler(this.toolStripButton_Explain_Click);

            // 
            // StartButton
            // 
            this.StartButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.StartButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.StartButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(77, 35);
            this.StartButton.Text = "启动";
            this.StartButton.Click += new EventHandler(StartButton_Click);

            // 
            // ExitButton
            // 
            this.ExitButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.ExitButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ExitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(77, 37);
            this.ExitButton.Text = "退出";
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);

            // 
            // copyright
            // 
            this.copyright.AutoToolTip = true;
            this.copyright.LinkColor = System.Drawing.Color.Black;
            this.copyright.Name = "copyright";
            this.copyright.Size = new System.Drawing.Size(213, 24);
            this.copyright.Text = "版权所有：示例软件 ";
            this.copyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // empty
            // 
            this.empty.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.empty.Name = "empty";
            this.empty.Size = new System.Drawing.Size(621, 24);
            this.empty.Spring = true;

            // 
            // statusStrip
            // 
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyright,
            this.empty,
            this.mail
            });
            this.statusStrip.Location = new System.Drawing.Point(0, 597);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(970, 29);
            this.statusStrip.TabIndex = 34;
            this.statusStrip.Text = "statusStrip";

            // 
            // mail
            // 
            this.mail.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
            this.mail.Name = "mail";
            this.mail.Size = new System.Drawing.Size(121, 24);
            this.mail.Text = "www.vendor.example";

            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.panel11);
            this.panel1.Controls.Add(this.panel10);
            this.panel1.Controls.Add(this.panel9);
            this.panel1.Controls.Add(this.panel8);
            this.panel1.Controls.Add(this.panel6);
            this.panel1.Controls.Add(this.vistaClock1);//窗口右侧的“时钟”
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel7);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Controls.Add(this.panel_stat1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(777, 38);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(190, 556);
            this.panel1.TabIndex = 42;

            // 
            // panel11
            // 
            this.panel11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel11.BackColor = System.Drawing.Color.White;
            this.panel11.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel11.Controls.Add(this.STATE_REPORT);
            this.panel11.Controls.Add(this.label3);
            this.panel11.Location = new System.Drawing.Point(27, 518);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(158, 25);
            this.panel11.TabIndex = 35;

            // 
            // STATE_REPORT
            // 
            this.STATE_REPORT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_REPORT.AutoSize = true;
            this.STATE_REPORT.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_REPORT.ForeColor = System.Drawing.Color.Red;
            this.STATE_REPORT.Location = new System.Drawing.Point(110, 3);
            this.STATE_REPORT.Name = "STATE_REPORT";
            this.STATE_REPORT.Size = new System.Drawing.Size(64, 22);
            this.STATE_REPORT.TabIndex = 40;
            this.STATE_REPORT.Text = "未启动";
            this.STATE_REPORT.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label3.ForeColor = System.Drawing.Color.Blue;
            this.label3.Location = new System.Drawing.Point(2, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(154, 22);
            this.label3.TabIndex = 30;
            this.label3.Text = "数据库Report维护";

            // 
            // panel10
            // 
            this.panel10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panel10.BackColor = System.Drawing.Color.White;
            this.panel10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel10.Controls.Add(this.STATE_DBTEST);
            this.panel10.Controls.Add(this.label2);
            this.panel10.Location = new System.Drawing.Point(27, 394);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(158, 25);
            this.panel10.TabIndex = 34;

            // 
            // STATE_DBTEST
            // 
            this.STATE_DBTEST.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_DBTEST.AutoSize = true;
            this.STATE_DBTEST.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_DBTEST.ForeColor = System.Drawing.Color.Red;
            this.STATE_DBTEST.Location = new System.Drawing.Point(110, 3);
            this.STATE_DBTEST.Name = "STATE_DBTEST";
            this.STATE_DBTEST.Size = new System.Drawing.Size(64, 22);
            this.STATE_DBTEST.TabIndex = 38;
            this.STATE_DBTEST.Text = "未启动";
            this.STATE_DBTEST.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label2.ForeColor = System.Drawing.Color.Blue;
            this.label2.Location = new System.Drawing.Point(2, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 22);
            this.label2.TabIndex = 30;
            this.label2.Text = "数据库监视线程";

            // 
            // panel9
            // 
            this.panel9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel9.BackColor = System.Drawing.Color.White;
            this.panel9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel9.Controls.Add(this.STATE_SUBMITOK);
            this.panel9.Controls.Add(this.ThreadSynchLable);
            this.panel9.Location = new System.Drawing.Point(27, 456);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(158, 25);
            this.panel9.TabIndex = 33;

            // 
            // STATE_SUBMITOK
            // 
            this.STATE_SUBMITOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_SUBMITOK.AutoSize = true;
            this.STATE_SUBMITOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_SUBMITOK.ForeColor = System.Drawing.Color.Red;
            this.STATE_SUBMITOK.Location = new System.Drawing.Point(110, 3);
            this.STATE_SUBMITOK.Name = "STATE_SUBMITOK";
            this.STATE_SUBMITOK.Size = new System.Drawing.Size(64, 22);
            this.STATE_SUBMITOK.TabIndex = 39;
            this.STATE_SUBMITOK.Text = "未启动";
            this.STATE_SUBMITOK.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadSynchLable
            // 
            this.ThreadSynchLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadSynchLable.AutoSize = true;
            this.ThreadSynchLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadSynchLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadSynchLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadSynchLable.Name = "ThreadSynchLable";
            this.ThreadSynchLable.Size = new System.Drawing.Size(126, 22);
            this.ThreadSynchLable.TabIndex = 30;
            this.ThreadSynchLable.Text = "数据库MT维护";

            // 
            // panel8
            // 
            this.panel8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel8.BackColor = System.Drawing.Color.White;
            this.panel8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel8.Controls.Add(this.STATE_MOINFO);
            this.panel8.Controls.Add(this.ThreadOnTimeLable);
            this.panel8.Location = new System.Drawing.Point(27, 487);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(158, 25);
            this.panel8.TabIndex = 32;

            // 
            // STATE_MOINFO
            // 
            this.STATE_MOINFO.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_MOINFO.AutoSize = true;
            this.STATE_MOINFO.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_MOINFO.ForeColor = System.Drawing.Color.Red;
            this.STATE_MOINFO.Location = new System.Drawing.Point(110, 3);
            this.STATE_MOINFO.Name = "STATE_MOINFO";
            this.STATE_MOINFO.Size = new System.Drawing.Size(64, 22);
            this.STATE_MOINFO.TabIndex = 40;
            this.STATE_MOINFO.Text = "未启动";
            this.STATE_MOINFO.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadOnTimeLable
            // 
            this.ThreadOnTimeLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadOnTimeLable.AutoSize = true;
            this.ThreadOnTimeLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadOnTimeLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadOnTimeLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadOnTimeLable.Name = "ThreadOnTimeLable";
            this.ThreadOnTimeLable.Size = new System.Drawing.Size(128, 22);
            this.ThreadOnTimeLable.TabIndex = 30;
            this.ThreadOnTimeLable.Text = "数据库MO维护";

            // 
            // panel6
            // 
            this.panel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel6.BackColor = System.Drawing.Color.White;
            this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel6.Controls.Add(this.STATE_GET);
            this.panel6.Controls.Add(this.ThreadScanLable);
            this.panel6.Location = new System.Drawing.Point(27, 425);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(158, 25);
            this.panel6.TabIndex = 31;

            // 
            // STATE_GET
            // 
            this.STATE_GET.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_GET.AutoSize = true;
            this.STATE_GET.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_GET.ForeColor = System.Drawing.Color.Red;
            this.STATE_GET.Location = new System.Drawing.Point(110, 3);
            this.STATE_GET.Name = "STATE_GET";
            this.STATE_GET.Size = new System.Drawing.Size(64, 22);
            this.STATE_GET.TabIndex = 38;
            this.STATE_GET.Text = "未启动";
            this.STATE_GET.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadScanLable
            // 
            this.ThreadScanLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadScanLable.AutoSize = true;
            this.ThreadScanLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadScanLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadScanLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadScanLable.Name = "ThreadScanLable";
            this.ThreadScanLable.Size = new System.Drawing.Size(144, 22);
            this.ThreadScanLable.TabIndex = 30;
            this.ThreadScanLable.Text = "数据库MT数据源";
            // 
            // vistaClock1
            // 
            this.vistaClock1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vistaClock1.BackColor = System.Drawing.Color.Transparent;
            this.vistaClock1.Location = new System.Drawing.Point(18, 4);
            this.vistaClock1.Margin = new System.Windows.Forms.Padding(4);
            this.vistaClock1.Name = "vistaClock1";
            this.vistaClock1.PositionRect = ((MyControls.CustomRectangle)(resources.GetObject("vistaClock1.PositionRect")));
            this.vistaClock1.SecondSpring = true;
            this.vistaClock1.ShowSecond = true;
            this.vistaClock1.Size = new System.Drawing.Size(150, 150);
            this.vistaClock1.Style = MyControls.VistaClock.VistaClockStyle.WhiteDot;
            this.vistaClock1.TabIndex = 30;
            // 
            // panel5
            // 
            this.panel5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel5.BackColor = System.Drawing.Color.White;
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel5.Controls.Add(this.STATE_SUBMITRESP);
            this.panel5.Controls.Add(this.ThreadServiceLable);
            this.panel5.Location = new System.Drawing.Point(27, 363);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(158, 25);
            this.panel5.TabIndex = 29;

            // 
            // STATE_SUBMITRESP
            // 
            this.STATE_SUBMITRESP.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_SUBMITRESP.AutoSize = true;
            this.STATE_SUBMITRESP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_SUBMITRESP.ForeColor = System.Drawing.Color.Red;
            this.STATE_SUBMITRESP.Location = new System.Drawing.Point(110, 3);
            this.STATE_SUBMITRESP.Name = "STATE_SUBMITRESP";
            this.STATE_SUBMITRESP.Size = new System.Drawing.Size(64, 22);
            this.STATE_SUBMITRESP.TabIndex = 37;
            this.STATE_SUBMITRESP.Text = "未启动";
            this.STATE_SUBMITRESP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadServiceLable
            // 
            this.ThreadServiceLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadServiceLable.AutoSize = true;
            this.ThreadServiceLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadServiceLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadServiceLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadServiceLable.Name = "ThreadServiceLable";
            this.ThreadServiceLable.Size = new System.Drawing.Size(149, 22);
            this.ThreadServiceLable.TabIndex = 30;
            this.ThreadServiceLable.Text = "SUBMIT确认线程";
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.STATE_SUBMIT);
            this.panel2.Controls.Add(this.ThreadSendLable);
            this.panel2.Location = new System.Drawing.Point(27, 332);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(158, 25);
            this.panel2.TabIndex = 28;

            // 
            // STATE_SUBMIT
            // 
            this.STATE_SUBMIT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_SUBMIT.AutoSize = true;
            this.STATE_SUBMIT.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_SUBMIT.ForeColor = System.Drawing.Color.Red;
            this.STATE_SUBMIT.Location = new System.Drawing.Point(110, 3);
            this.STATE_SUBMIT.Name = "STATE_SUBMIT";
            this.STATE_SUBMIT.Size = new System.Drawing.Size(64, 22);
            this.STATE_SUBMIT.TabIndex = 36;
            this.STATE_SUBMIT.Text = "未启动";
            this.STATE_SUBMIT.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadSendLable
            // 
            this.ThreadSendLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadSendLable.AutoSize = true;
            this.ThreadSendLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadSendLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadSendLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadSendLable.Name = "ThreadSendLable";
            this.ThreadSendLable.Size = new System.Drawing.Size(113, 22);
            this.ThreadSendLable.TabIndex = 30;
            this.ThreadSendLable.Text = "SUBMIT线程";
            // 
            // panel7
            // 
            this.panel7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel7.BackColor = System.Drawing.Color.White;
            this.panel7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel7.Controls.Add(this.STATE_RECEIVE);
            this.panel7.Controls.Add(this.ThreadClearLable);
            this.panel7.Location = new System.Drawing.Point(27, 301);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(158, 25);
            this.panel7.TabIndex = 27;

            // 
            // STATE_RECEIVE
            // 
            this.STATE_RECEIVE.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_RECEIVE.AutoSize = true;
            this.STATE_RECEIVE.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_RECEIVE.ForeColor = System.Drawing.Color.Red;
            this.STATE_RECEIVE.Location = new System.Drawing.Point(110, 3);
            this.STATE_RECEIVE.Name = "STATE_RECEIVE";
            this.STATE_RECEIVE.Size = new System.Drawing.Size(64, 22);
            this.STATE_RECEIVE.TabIndex = 36;
            this.STATE_RECEIVE.Text = "未启动";
            this.STATE_RECEIVE.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadClearLable
            // 
            this.ThreadClearLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadClearLable.AutoSize = true;
            this.ThreadClearLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadClearLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadClearLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadClearLable.Name = "ThreadClearLable";
            this.ThreadClearLable.Size = new System.Drawing.Size(118, 22);
            this.ThreadClearLable.TabIndex = 30;
            this.ThreadClearLable.Text = "数据分发线程";
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.STATE_CONNECT);
            this.panel3.Controls.Add(this.ThreadDealLable);
            this.panel3.Location = new System.Drawing.Point(27, 270);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(158, 25);
            this.panel3.TabIndex = 24;

            // 
            // STATE_CONNECT
            // 
            this.STATE_CONNECT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_CONNECT.AutoSize = true;
            this.STATE_CONNECT.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_CONNECT.ForeColor = System.Drawing.Color.Red;
            this.STATE_CONNECT.Location = new System.Drawing.Point(110, 3);
            this.STATE_CONNECT.Name = "STATE_CONNECT";
            this.STATE_CONNECT.Size = new System.Drawing.Size(64, 22);
            this.STATE_CONNECT.TabIndex = 35;
            this.STATE_CONNECT.Text = "未启动";
            this.STATE_CONNECT.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadDealLable
            // 
            this.ThreadDealLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadDealLable.AutoSize = true;
            this.ThreadDealLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadDealLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadDealLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadDealLable.Name = "ThreadDealLable";
            this.ThreadDealLable.Size = new System.Drawing.Size(118, 22);
            this.ThreadDealLable.TabIndex = 30;
            this.ThreadDealLable.Text = "连接维护线程";
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.STATE_CMPP);
            this.panel4.Controls.Add(this.ThreadGetLable);
            this.panel4.Location = new System.Drawing.Point(27, 239);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(158, 25);
            this.panel4.TabIndex = 21;

            // 
            // STATE_CMPP
            // 
            this.STATE_CMPP.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.STATE_CMPP.AutoSize = true;
            this.STATE_CMPP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.STATE_CMPP.ForeColor = System.Drawing.Color.Red;
            this.STATE_CMPP.Location = new System.Drawing.Point(110, 3);
            this.STATE_CMPP.Name = "STATE_CMPP";
            this.STATE_CMPP.Size = new System.Drawing.Size(64, 22);
            this.STATE_CMPP.TabIndex = 34;
            this.STATE_CMPP.Text = "未启动";
            this.STATE_CMPP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // ThreadGetLable
            // 
            this.ThreadGetLable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ThreadGetLable.AutoSize = true;
            this.ThreadGetLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.ThreadGetLable.ForeColor = System.Drawing.Color.Blue;
            this.ThreadGetLable.Location = new System.Drawing.Point(2, 3);
            this.ThreadGetLable.Name = "ThreadGetLable";
            this.ThreadGetLable.Size = new System.Drawing.Size(151, 22);
            this.ThreadGetLable.TabIndex = 0;
            this.ThreadGetLable.Text = "CMPP客户端线程";
            // 
            // panel_stat1
            // 
            this.panel_stat1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.panel_stat1.BackColor = System.Drawing.Color.White;
            this.panel_stat1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_stat1.Controls.Add(this.label7);
            this.panel_stat1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.panel_stat1.Location = new System.Drawing.Point(1, 239);
            this.panel_stat1.Name = "panel_stat1";
            this.panel_stat1.Size = new System.Drawing.Size(24, 305);
            this.panel_stat1.TabIndex = 0;

            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label7.ForeColor = System.Drawing.Color.Blue;
            this.label7.Location = new System.Drawing.Point(1, 35);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(17, 239);
            this.label7.TabIndex = 0;
            this.label7.Text = "业 务 线 程 状 态";
            // 
            // MsgListBox
            // 
            this.MsgListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MsgListBox.FormattingEnabled = true;
            this.MsgListBox.HorizontalExtent = 200;
            this.MsgListBox.ItemHeight = 18;
            this.MsgListBox.Location = new System.Drawing.Point(0, 38);
            this.MsgListBox.Name = "MsgListBox";
            this.MsgListBox.ScrollAlwaysVisible = true;
            this.MsgListBox.Size = new System.Drawing.Size(777, 556);
            this.MsgListBox.TabIndex = 43;
            this.MsgListBox.DoubleClick += new System.EventHandler(this.MsgListBox_DoubleClick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(970, 626);
            this.Controls.Add(this.MsgListBox);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.bindingNavigator);
            this.Controls.Add(this.statusStrip);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "短信平台";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bindingNavigator)).EndInit();
            this.bindingNavigator.ResumeLayout(false);
            this.bindingNavigator.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel_stat1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// A null worker counts as stopped, so this also works before InitData has made everything.
        /// _mtWaitResetThread is not checked.
        /// </summary>
        private bool IsAllThreadStop()
        {
            if (_cmppClient != null && !_cmppClient.IsStop())
            {
                return false;
            }
            if (_connectThread != null && !_connectThread.IsStop())
            {
                return false;
            }
            if (_receiveThread != null && !_receiveThread.IsStop())
            {
                return false;
            }
            if (_moinfoThread != null && !_moinfoThread.IsStop())
            {
                return false;
            }
            if (_reportThread != null && !_reportThread.IsStop())
            {
                return false;
            }
            if (_submitThread != null && !_submitThread.IsStop())
            {
                return false;
            }
            if (_submitRespThread != null && !_submitRespThread.IsStop())
            {
                return false;
            }
            if (_getMTWaitThread != null && !_getMTWaitThread.IsStop())
            {
                return false;
            }
            if (_submitOKThread != null && !_submitOKThread.IsStop())
            {
                return false;
            }
            if (_dbTestThread != null && !_dbTestThread.IsStop())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Until _allowExit is true, a close request becomes a hide to the tray. Stop and the exit
        /// timer set the flag before Application.Exit.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_allowExit)
            {
                e.Cancel = true;
                this.HideSystem_Click(sender, e);
                return;
            }

            // Runs only on a real exit. Close errors are ignored so the form can still close.
            try
            {
                msgwrite.Close();
                msglogfile.Close();
                errwrite.Close();
                errlogfile.Close();
            }
            catch (Exception)
            {
                ;
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Adds the LONGSERVNO app setting to the title. DoEvents lets the window paint before
            // Start runs.
            this.Text = this.Text + "-" + SysCon.AppSettings["LONGSERVNO"];
            Application.DoEvents();
            // With AutoConnection set, startup behaves as if StartButton had been pressed.
            if (SysConf.Instance.AutoConnection)
            {
                Start();
                _isStart = true;
            }
        }

        /// <summary>
        /// Opens the full text of the selected row, since a row can be wider than the list box.
        /// </summary>
        private void MsgListBox_DoubleClick(object sender, EventArgs e)
        {
            if (MsgListBox.SelectedIndex >= 0)
            {
                MessageBox.Show(MsgListBox.Items[MsgListBox.SelectedIndex].ToString(), "信息");
            }
        }

        /// <summary>
        /// Reverses HideSystem_Click, but does not turn monitoring back on; ShowMsgButton does
        /// that.
        /// </summary>
        void notifyIcon_Click(object sender, EventArgs e)
        {
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.notifyIcon.Visible = false;
        }

        /// <summary>
        /// Counts ticks of one second each. Ticks 1-14 poll IsAllThreadStop and exit once all
        /// workers report stopped. Tick 15 forces StopAllThreadImmediately, and ticks 16-29 poll
        /// again. From tick 30 on there is no polling: only every 30th tick (30, 60, 90…) asks the
        /// user whether to force exit.
        /// </summary>
        private void OnExitTime(object sender, EventArgs e)
        {
            _exitWait++;
            // Tick 15 is excluded from polling so that exactly one forced stop happens.
            if (_exitWait < 15 || (_exitWait > 15 && _exitWait < 30))
            {
                if (IsAllThreadStop())
                {
                    _allowExit = true;
                    Application.Exit();
                }
            }
            else
            {
                if (_exitWait == 15)
                {
                    StopAllThreadImmediately();
                }
                else
                {
                    if (_exitWait % 30 == 0)
                    {
                        if (MessageBox.Show(this, "超时！是否强制退出软件？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            _allowExit = true;
                            Application.Exit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every 10 seconds and compares only the day of the month. When the day changes it
        /// rolls both logs to new dated files, then calls Start again if the user started the
        /// service and no exit is waiting for the workers.
        /// </summary>
        private void OnLogTimer(object sender, EventArgs e)
        {
            // Only the day number is compared, so any change of date within 10 seconds triggers a
            // roll.
            if (lastLogDate != DateTime.Now.Day)
            {
                lastLogDate = DateTime.Now.Day;
                // OpenLogFile closes the old writers under their locks before opening the new
                // dated files.
                OpenLogFile();
                // Start only runs the database test thread again; worker startup still waits for
                // its DBTestEvent.
                if (_isStart && !_allowExit)
                    Start();
            }
        }

        /// <summary>
        /// Passes a message only when its enum value is at most CurrentMsgLevel, so the config
        /// level sets an upper limit. Err and unknown levels go to the error log, all other levels
        /// go to the message log, and each gets a timestamp and a level tag.
        /// </summary>
        private void OnMsg(string msg, MsgLevel level)
        {
            if ((int)level <= (int)CurrentMsgLevel)
            {
                switch (level)
                {
                    case MsgLevel.Err:
                        msg = string.Format("{0} !Error!：{1}", Common.Utils.GetDateTime(), msg);
                        AddErrLog(msg);
                        break;
                    case MsgLevel.Sys:
                        msg = string.Format("{0} ~Sys~：{1}", Common.Utils.GetDateTime(), msg);
                        AddMsgLog(msg);
                        break;
                    case MsgLevel.Msg:
                        msg = string.Format("{0} ：{1}", Common.Utils.GetDateTime(), msg);
                        AddMsgLog(msg);
                        break;
                    case MsgLevel.Debug:
                        msg = string.Format("{0} *Debug*：{1}", Common.Utils.GetDateTime(), msg);
                        AddMsgLog(msg);
                        break;
                    default:
                        msg = string.Format("{0} ?Unknow?：{1}", Common.Utils.GetDateTime(), msg);
                        AddErrLog(msg);
                        break;
                }

                // The list box gets the same formatted text that was logged.
                if (_isShow)
                {
                    ShowMsg(msg);
                }
            }
        }

        /// <summary>
        /// Workers call this from their own threads, so it re-enters through a blocking Invoke on
        /// the UI thread. A state other than Running, Stopped or Suspended leaves the label as it
        /// is.
        /// </summary>
        private void OnSetState(Label label, ThreadState state)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetStateDelegate(OnSetState), label, state);
                return;
            }

            switch (state)
            {
                case ThreadState.Running:
                    label.Text = "运行中...";
                    label.ForeColor = System.Drawing.Color.Blue;
                    break;
                case ThreadState.Stopped:
                    label.Text = "停止！";
                    label.ForeColor = System.Drawing.Color.Red;
                    break;
                case ThreadState.Suspended:
                    label.Text = "挂起";
                    label.ForeColor = System.Drawing.Color.Yellow;
                    break;
            }
            // DoEvents repaints at once, even while the UI thread is busy in a long handler.
            Application.DoEvents();
        }

        /// <summary>
        /// Matches on the runtime type name as text, so a renamed or subclassed worker would no
        /// longer update any label.
        /// </summary>
        private void OnThreadState(object sender, ThreadState state)
        {
            switch (sender.GetType().Name)
            {
                case "ConnectThread":
                    OnSetState(STATE_CONNECT, state);
                    break;
                case "ReceiveThread":
                    OnSetState(STATE_RECEIVE, state);
                    break;
                case "SubmitRespThread":
                    OnSetState(STATE_SUBMITRESP, state);
                    break;
                case "SubmitThread":
                    OnSetState(STATE_SUBMIT, state);
                    break;
                case "GetMTWaitThread":
                    OnSetState(STATE_GET, state);
                    break;
                case "MOInfoThread":
                    OnSetState(STATE_MOINFO, state);
                    break;
                case "ReportThread":
                    OnSetState(STATE_REPORT, state);
                    break;
                case "SubmitOKThread":
                    OnSetState(STATE_SUBMITOK, state);
                    break;
                case "CMPPClient":
                    OnSetState(STATE_CMPP, state);
                    break;
                case "DBTestThread":
                    OnSetState(STATE_DBTEST, state);
                    break;
            }
        }

        /// <summary>
        /// On the first call the writers are still null, so the Close calls throw and the inner
        /// catch skips them. Files open in Append mode, so a restart on the same day continues the
        /// same file. The path is relative to the working directory.
        /// </summary>
        private void OpenLogFile()
        {
            try
            {
                string url = ".\\Syslog\\";
                if (!System.IO.Directory.Exists(url))
                {
                    System.IO.Directory.CreateDirectory(url);
                }

                //打开监视消息日志
                lock (_SyncMsgLogLockObject)
                {
                    try
                    {
                        msgwrite.Close();
                        msglogfile.Close();

                        msgwrite = null;
                        msglogfile = null;
                    }
                    catch (Exception)
                    {
                        ;
                    }

                    logfilename = Common.Utils.GetDate();
                    string msgfile = string.Format("{0}Log_{1}.log", url, logfilename);
                    // The name is "Log_" plus the GetDate string, inside the Syslog folder.
                    msglogfile = System.IO.File.Open(msgfile, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                    msgwrite = new System.IO.StreamWriter(msglogfile);
                    msgwrite.AutoFlush = true;
                }

                //打开监视错误日志
                lock (_SyncErrLogLockObject)
                {
                    try
                    {
                        errwrite.Close();
                        errlogfile.Close();

                        errwrite = null;
                        errlogfile = null;
                    }
                    catch (Exception)
                    {
                        ;
                    }

                    errfilename = Common.Utils.GetDate();
                    string errfile = string.Format("{0}Err_{1}.log", url, errfilename);
                    errlogfile = System.IO.File.Open(errfile, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                    errwrite = new System.IO.StreamWriter(errlogfile);
                    errwrite.AutoFlush = true;
                }

                // Written after both locks are released, through the newly opened writer.
                this.OnMsg("日志维护成功!", MsgLevel.Sys);
            }
            catch (Exception e)
            {
                // Any failure comes out as a new Exception carrying only the message text. On the
                // first call this fails the constructor; later it surfaces from the OnLogTimer
                // tick.
                throw new Exception("打开日志文件错误！" + e.Message);
            }
        }

        /// <summary>
        /// Each click opens another settings window; none is modal.
        /// </summary>
        private void SetSysButton_Click(object sender, EventArgs e)
        {
            SysForm sysform = new SysForm();
            sysform.Show();
        }

        /// <summary>
        /// count is taken before the add. With MsgListBoxMaxRow 100, the call that sees 101 rows
        /// clears the box, adds one row and selects row 0, so the box holds at most MaxRow+1 rows.
        /// Otherwise it selects the new row, which scrolls it into view.
        /// </summary>
        private void ShowMsg(string msg)
        {
            // Worker threads reach this through OnMsg, so it re-enters on the UI thread with a
            // blocking Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowMessageDelegate(ShowMsg), msg);
                return;
            }

            int count = MsgListBox.Items.Count;
            if (count > MsgListBoxMaxRow)
            {
                MsgListBox.Items.Clear();
            }
            MsgListBox.Items.Add(msg);
            if (count > MsgListBoxMaxRow)
            {
                MsgListBox.SelectedIndex = 0;
            }
            else
            {
                MsgListBox.SelectedIndex = count;
            }

            Application.DoEvents();
        }

        //显示模式切换
        private void ShowMsgButton_Click(object sender, EventArgs e)
        {
            // Adds the start note before setting the flag; ShowMsg is called directly either way.
            if (!_isShow)
            {
                string msg = string.Format("{0} ：开始监视", Common.Utils.GetDateTime());

                ShowMsg(msg);
                _isShow = true;
            }
        }

        /// <summary>
        /// The test form gets the live submit queue and events, so its messages take the same path
        /// as messages from GetMTWaitThread.
        /// </summary>
        private void SmsButton_Click(object sender, EventArgs e)
        {
            SmsForm sms = new SmsForm(_submitQueue, _submitEvents);
            sms.Show();
        }

        /// <summary>
        /// Starts only the database test thread, at highest priority. The other workers start when
        /// it reports success through ThreadAllStart.
        /// </summary>
        private void Start()
        {
            _dbTestThread.StartRun();
            _dbTestThread.SetThreadPriority(ThreadPriority.Highest);

            this.OnMsg("启动....", MsgLevel.Sys);
        }

        /// <summary>
        /// _isStart is set only here and in MainForm_Load, and never cleared, so a second start
        /// from the button is refused.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            if (_isStart)
            {
                MessageBox.Show("连接已经启动！");
            }
            else
            {
                Start();
                _isStart = true;
            }
        }

        /// <summary>
        /// Terminate is sent only while the client shows as connected. The workers are then asked
        /// to stop and the client is told to Exit. None of these calls is awaited; OnExitTime
        /// checks later whether the workers actually stopped.
        /// </summary>
        private void Stop()
        {
            this.OnMsg("退出等待......", MsgLevel.Sys);

            if (_cmppClient.IsConnected)
            {
                _cmppClient.Terminate(1);
            }

            _dbTestThread.Stop();
            _cmppClient.StopReceive();
            _connectThread.Stop();
            _getMTWaitThread.Stop();
            _submitThread.Stop();
            _receiveThread.Stop();
            _submitRespThread.Stop();
            _submitOKThread.Stop();
            _moinfoThread.Stop();
            _reportThread.Stop();

            _cmppClient.Exit();

            _mtWaitResetThread.Stop();

            // Set before the workers finish, so a close request after this is no longer turned
            // into a hide, and OnLogTimer no longer calls Start.
            _allowExit = true;
        }

        /// <summary>
        /// Called once, on the 15th exit tick. It calls StopImmediately only on workers that exist
        /// and do not yet report stopped.
        /// </summary>
        private void StopAllThreadImmediately()
        {
            if (_cmppClient != null && !_cmppClient.IsStop())
            {
                _cmppClient.StopImmediately();
            }
            if (_connectThread != null && !_connectThread.IsStop())
            {
                _connectThread.StopImmediately();
            }
            if (_receiveThread != null && !_receiveThread.IsStop())
            {
                _receiveThread.StopImmediately();
            }
            if (_moinfoThread != null && !_moinfoThread.IsStop())
            {
                _moinfoThread.StopImmediately();
            }
            if (_reportThread != null && !_reportThread.IsStop())
            {
                _reportThread.StopImmediately();
            }
            if (_submitThread != null && !_submitThread.IsStop())
            {
                _submitThread.StopImmediately();
            }
            if (_submitRespThread != null && !_submitRespThread.IsStop())
            {
                _submitRespThread.StopImmediately();
            }
            if (_getMTWaitThread != null && !_getMTWaitThread.IsStop())
            {
                _getMTWaitThread.StopImmediately();
            }
            if (_submitOKThread != null && !_submitOKThread.IsStop())
            {
                _submitOKThread.StopImmediately();
            }
            if (_dbTestThread != null && !_dbTestThread.IsStop())
            {
                _dbTestThread.StopImmediately();
            }
        }

        /// <summary>
        /// Called on every DBTestEvent. On success it calls StartRun on every worker each time; on
        /// failure it acts only on the first failure after a success.
        /// </summary>
        private void ThreadAllStart(bool result)
        {
            if (result)
            {
                // The MT reset thread runs at most once per process, because this flag is never
                // cleared.
                if (!_isMTWaitDataReset)
                {
                    _mtWaitResetThread.StartRun();
                    _isMTWaitDataReset = true;
                }

                _dbTestLastResult = true;

                _connectThread.StartRun();
                _receiveThread.StartRun();
                _moinfoThread.StartRun();
                _reportThread.StartRun();
                _submitRespThread.StartRun();
                _submitThread.StartRun();
                _getMTWaitThread.StartRun();
                _submitOKThread.StartRun();
            }
            else
            {
                // result is already false here, so only _dbTestLastResult decides whether to
                // suspend.
                if (!result && _dbTestLastResult)
                {
                    _dbTestLastResult = false;
                    this.OnMsg("数据库连接错误！请检查网络或数据库设置", MsgLevel.Err);

                    _cmppClient.Suspend();
                    _receiveThread.Suspend();
                    _submitRespThread.Suspend();
                    _submitThread.Suspend();
                    _getMTWaitThread.Suspend();
                    _submitOKThread.Suspend();
                    _moinfoThread.Suspend();
                    _reportThread.Suspend();
                    //先启动的后挂起
                    _connectThread.Suspend();

                    // Marked disconnected so that a later Stop skips Terminate.
                    _cmppClient.IsConnected = false;
                }
            }
        }

        /// <summary>
        /// Opens a new non-modal window on each click.
        /// </summary>
        private void toolStripButton_Explain_Click(object sender, EventArgs e)
        {
            AboutForm abt = new AboutForm();
            abt.Show();
        }

        #endregion Methods

        #region Delegates

        /// <summary>
        /// Used with Invoke by OnSetState; ShowMessageDelegate plays the same role for ShowMsg.
        /// </summary>
        private delegate void SetStateDelegate(Label label, ThreadState state);

        private delegate void ShowMessageDelegate(string msg);

        #endregion Delegates

        #region Others

        /// <summary>
        /// Read once from SysConf when the type initializes, so config changes made while running
        /// do not affect the filter. MsgListBoxMaxRow below works the same way.
        /// </summary>
        internal static MsgLevel CurrentMsgLevel = (MsgLevel)SysConf.Instance.CurrentMsgLevel;

        //用于存放显示消息的最大数量
        internal static int MsgListBoxMaxRow = SysConf.Instance.MsgListBoxMaxRow;

        /// <summary>
        /// False until Stop or OnExitTime sets it. It decides whether closing hides or really
        /// exits, and whether OnLogTimer restarts.
        /// </summary>
        private bool _allowExit;

        private CMPPClient _cmppClient;

        private MyThread.CMPPThread.ConnectThread _connectThread;

        private MyThread.DataThread.DBTestThread _dbTestThread;

        /// <summary>
        /// Counts exitTimer ticks since exit began; it is never reset.
        /// </summary>
        private int _exitWait;

        private MyThread.DataThread.GetMTWaitThread _getMTWaitThread;

        /// <summary>
        /// Set by ThreadAllStart the first time the database test succeeds.
        /// </summary>
        private bool _isMTWaitDataReset;

        /// <summary>
        /// True after the first Start from the button or from AutoConnection. OnLogTimer reads it
        /// to restart after a daily log roll.
        /// </summary>
        private bool _isStart;

        private MyThread.DataThread.MOInfoThread _moinfoThread;

        private MyThread.DataThread.MTWaitResetThread _mtWaitResetThread;

        private MyThread.CMPPThread.ReceiveThread _receiveThread;

        private MyThread.DataThread.ReportThread _reportThread;

        private MyThread.CMPPThread.SubmitOKThread _submitOKThread;

        private MyThread.CMPPThread.SubmitRespThread _submitRespThread;

        private MyThread.CMPPThread.SubmitThread _submitThread;

        #endregion Others
    }
}
