using System;
using System.Configuration;
using System.Windows.Forms;

namespace TalveLia.SMS.APPCMPP2
{
    /// <summary>
    /// 参数设置：显示配置文件appSettings中的系统参数，保存后重新启动程序生效
    /// </summary>
    public class SysForm : Form
    {
        #region Fields

        /// <summary>
        /// 参数名和显示的中文名，每个参数一个以参数名命名的TextBox（AutoConnection为CheckBox）
        /// </summary>
        private static readonly string[,] _settings = new string[,]
        {
            { "ServerIP", "ISMG地址" },
            { "ServerPort", "ISMG端口" },
            { "SPID", "SP企业代码" },
            { "PASSWD", "登录密码" },
            { "ProgramID", "网关编号" },
            { "LONGSERVNO", "长号码" },
            { "SlidingWindowSize", "滑动窗口大小" },
            { "ReSubmitInterval", "超时重发时间（秒）" },
            { "ActiveTestInterval", "链路检测间隔（秒）" },
            { "CurrentMsgLevel", "消息级别（0-3）" },
            { "MsgListBoxMaxRow", "消息列表最多行数" },
            { "AutoConnection", "启动时自动连接" },
        };

        /// <summary>
        /// 必须是整数的参数
        /// </summary>
        private static readonly string[] _intKeys = new string[]
        {
            "ServerPort", "SlidingWindowSize", "ReSubmitInterval", "ActiveTestInterval", "CurrentMsgLevel", "MsgListBoxMaxRow"
        };

        #endregion Fields

        #region Controls

        private System.Windows.Forms.CheckBox AutoConnection;

        private System.Windows.Forms.Button SaveButton;

        #endregion Controls

        #region Constructors

        public SysForm()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // The file that 保存 writes: ConfigurationManager.AppSettings keeps the values of the program's start.
            KeyValueConfigurationCollection saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            int count = _settings.GetLength(0);
            for (int i = 0; i < count; i++)
            {
                string key = _settings[i, 0];
                string value = saved[key] == null ? null : saved[key].Value;
                int y = 12 + i * 28;

                if (key == "AutoConnection")
                {
                    bool auto;
                    this.AutoConnection = new System.Windows.Forms.CheckBox();
                    this.AutoConnection.Location = new System.Drawing.Point(150, y);
                    this.AutoConnection.Name = key;
                    this.AutoConnection.Size = new System.Drawing.Size(200, 22);
                    this.AutoConnection.TabIndex = i;
                    this.AutoConnection.Text = _settings[i, 1];
                    this.AutoConnection.Checked = Boolean.TryParse(value, out auto) && auto;
                    this.Controls.Add(this.AutoConnection);
                    continue;
                }

                Label label = new System.Windows.Forms.Label();
                label.Location = new System.Drawing.Point(12, y + 3);
                label.Name = key + "Label";
                label.Size = new System.Drawing.Size(135, 20);
                label.Text = _settings[i, 1] + "：";
                this.Controls.Add(label);

                TextBox textBox = new System.Windows.Forms.TextBox();
                textBox.Location = new System.Drawing.Point(150, y);
                textBox.Name = key;
                textBox.Size = new System.Drawing.Size(200, 21);
                textBox.TabIndex = i;
                textBox.Text = value;
                this.Controls.Add(textBox);
            }

            this.SaveButton = new System.Windows.Forms.Button();
            this.SaveButton.Location = new System.Drawing.Point(275, 12 + count * 28 + 5);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(75, 25);
            this.SaveButton.TabIndex = count;
            this.SaveButton.Text = "保存";
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            this.Controls.Add(this.SaveButton);

            this.ClientSize = new System.Drawing.Size(365, 12 + count * 28 + 45);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "SysForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "参数设置";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 先检查全部整数参数，有一个不是整数就不写；再写入程序的配置文件
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            int number;
            for (int i = 0; i < _settings.GetLength(0); i++)
            {
                string key = _settings[i, 0];
                if (Array.IndexOf(_intKeys, key) >= 0 && !Int32.TryParse(this.Controls[key].Text, out number))
                {
                    MessageBox.Show(string.Format("参数“{0}”（{1}）必须是整数！", _settings[i, 1], key), "提示");
                    this.Controls[key].Focus();
                    return;
                }
            }

            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                for (int i = 0; i < _settings.GetLength(0); i++)
                {
                    string key = _settings[i, 0];
                    string value = key == "AutoConnection" ? (AutoConnection.Checked ? "true" : "false") : this.Controls[key].Text;
                    if (config.AppSettings.Settings[key] == null)
                    {
                        config.AppSettings.Settings.Add(key, value);
                    }
                    else
                    {
                        config.AppSettings.Settings[key].Value = value;
                    }
                }
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存参数失败！" + ex.Message, "提示");
                return;
            }

            MessageBox.Show("参数已保存，重新启动程序后生效。", "提示");
        }

        #endregion Methods
    }
}
