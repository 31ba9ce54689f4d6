/*
 * Builds a fixed-size help dialog that shows the program name, the assembly version read at
 * runtime, and a read-only list describing each toolbar button. The single OK button is both the
 * accept and cancel button, so Enter and Esc also dismiss it.
 */
using System;
using System.Windows.Forms;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 帮助信息：程序名称、版本和工具栏按钮的说明
    /// </summary>
    public class AboutForm : Form
    {
        #region Controls

        private System.Windows.Forms.Label NameLabel;

        private System.Windows.Forms.Label VersionLabel;

        private System.Windows.Forms.TextBox HelpTextBox;

        private System.Windows.Forms.Button OKButton;

        #endregion Controls

        #region Constructors

        public AboutForm()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void InitializeComponent()
        {
            this.NameLabel = new System.Windows.Forms.Label();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.HelpTextBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.NameLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 12F, System.Drawing.FontStyle.Bold);
            this.NameLabel.Location = new System.Drawing.Point(12, 12);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(400, 25);
            this.NameLabel.Text = "短信平台 APPCMPP2";

            this.VersionLabel.Location = new System.Drawing.Point(12, 42);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(400, 20);
            this.VersionLabel.Text = "版本：" + typeof(AboutForm).Assembly.GetName().Version;

            this.HelpTextBox.Location = new System.Drawing.Point(12, 68);
            this.HelpTextBox.Multiline = true;
            this.HelpTextBox.Name = "HelpTextBox";
            this.HelpTextBox.ReadOnly = true;
            this.HelpTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.HelpTextBox.Size = new System.Drawing.Size(440, 140);
            this.HelpTextBox.TabStop = false;
            this.HelpTextBox.Text = string.Join(Environment.NewLine, new string[]
            {
                "参数设置：查看和修改系统参数，保存后重新启动程序生效。",
                "测试短信：输入手机号码和内容，把一条测试短信加入发送队列，连接网关后发出。",
                "开始监视：在消息列表中显示运行信息。",
                "停止监视：消息列表不再显示运行信息，日志文件照常记录。",
                "隐藏窗口：隐藏到任务栏通知区域并停止监视，单击通知区域图标重新显示。",
                "帮助信息：显示本窗口。",
                "启动：检查数据库连接，连接短信网关并开始收发短信。",
                "退出：确认后停止所有线程，退出程序。",
            });

            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(377, 218);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 25);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "确定";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);

            this.AcceptButton = this.OKButton;
            this.CancelButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(464, 255);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.HelpTextBox);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "帮助信息";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Close is called explicitly because DialogResult.OK alone only ends the form when it
            // is shown with ShowDialog.
            this.Close();
        }

        #endregion Methods
    }
}
