using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.Entity;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 测试短信：把一条短信加入发送队列，由SubmitThread发出
    /// </summary>
    public class SmsForm : Form
    {
        #region Fields

        private Queue<SubmitInfo> _submitQueue;

        private SyncEvents _submitEvents;

        #endregion Fields

        #region Controls

        private System.Windows.Forms.Label MobileLabel;

        private System.Windows.Forms.TextBox MobileTextBox;

        private System.Windows.Forms.Label ContentLabel;

        private System.Windows.Forms.TextBox ContentTextBox;

        private System.Windows.Forms.Button SendButton;

        private System.Windows.Forms.Label StatusLabel;

        #endregion Controls

        #region Constructors

        public SmsForm(Queue<SubmitInfo> submitQueue, SyncEvents submitEvents)
        {
            _submitQueue = submitQueue;
            _submitEvents = submitEvents;
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void InitializeComponent()
        {
            this.MobileLabel = new System.Windows.Forms.Label();
            this.MobileTextBox = new System.Windows.Forms.TextBox();
            this.ContentLabel = new System.Windows.Forms.Label();
            this.ContentTextBox = new System.Windows.Forms.TextBox();
            this.SendButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.MobileLabel.Location = new System.Drawing.Point(12, 15);
            this.MobileLabel.Name = "MobileLabel";
            this.MobileLabel.Size = new System.Drawing.Size(80, 20);
            this.MobileLabel.Text = "手机号码：";

            this.MobileTextBox.Location = new System.Drawing.Point(95, 12);
            this.MobileTextBox.Name = "MobileTextBox";
            this.MobileTextBox.Size = new System.Drawing.Size(200, 21);
            this.MobileTextBox.TabIndex = 0;

            this.ContentLabel.Location = new System.Drawing.Point(12, 45);
            this.ContentLabel.Name = "ContentLabel";
            this.ContentLabel.Size = new System.Drawing.Size(80, 20);
            this.ContentLabel.Text = "短信内容：";

            this.ContentTextBox.Location = new System.Drawing.Point(95, 42);
            this.ContentTextBox.Multiline = true;
            this.ContentTextBox.Name = "ContentTextBox";
            this.ContentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ContentTextBox.Size = new System.Drawing.Size(280, 100);
            this.ContentTextBox.TabIndex = 1;

            this.SendButton.Location = new System.Drawing.Point(300, 152);
            this.SendButton.Name = "SendButton";
            this.SendButton.Size = new System.Drawing.Size(75, 25);
            this.SendButton.TabIndex = 2;
            this.SendButton.Text = "发送";
            this.SendButton.Click += new System.EventHandler(this.SendButton_Click);

            this.StatusLabel.Location = new System.Drawing.Point(12, 157);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(280, 20);

            this.ClientSize = new System.Drawing.Size(390, 190);
            this.Controls.Add(this.MobileLabel);
            this.Controls.Add(this.MobileTextBox);
            this.Controls.Add(this.ContentLabel);
            this.Controls.Add(this.ContentTextBox);
            this.Controls.Add(this.SendButton);
            this.Controls.Add(this.StatusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "SmsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "测试短信";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 与GetMTWaitThread一样生成MT短信，加入发送队列并通知SubmitThread
        /// </summary>
        private void SendButton_Click(object sender, EventArgs e)
        {
            string mobile = MobileTextBox.Text.Trim();
            string content = ContentTextBox.Text;

            if (mobile.Length == 0)
            {
                MessageBox.Show("请输入手机号码！", "提示");
                return;
            }
            if (content.Trim().Length == 0)
            {
                MessageBox.Show("请输入短信内容！", "提示");
                return;
            }

            MTWaitInfo mt = new MTWaitInfo();
            mt.Guid = Guid.NewGuid().ToString();
            mt.MOBILE_NO = mobile;
            mt.SMS_CONTENT = content;
            mt.LONG_SERV_NO = ConfigurationManager.AppSettings["LONGSERVNO"];
            mt.SERV_CODE = "";
            mt.FEE_TYPE = "01";
            mt.FEE = "0";
            mt.WapURL = "";
            mt.MSG_SUM = 1;
            mt.MSG_SUB = 1;

            SubmitInfo submitInfo = new SubmitInfo(mt, ShareData.SeqID, 1);
            lock (((System.Collections.ICollection)_submitQueue).SyncRoot)
            {
                _submitQueue.Enqueue(submitInfo);
            }
            _submitEvents.NewItemEvent.Set();

            StatusLabel.Text = "已加入发送队列：" + mobile;
        }

        #endregion Methods
    }
}
