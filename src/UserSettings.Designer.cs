namespace DalnoVia
{
    partial class UserSettings
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserSettings));
            this.Settings = new System.Windows.Forms.TabControl();
            this.NormalSettings = new System.Windows.Forms.TabPage();
            this.IsStartup = new System.Windows.Forms.CheckBox();
            this.StartupLable = new System.Windows.Forms.Label();
            this.WebInSettings = new System.Windows.Forms.TabPage();
            this.HttpPort = new System.Windows.Forms.TextBox();
            this.Socks5Port = new System.Windows.Forms.TextBox();
            this.HttpLabel = new System.Windows.Forms.Label();
            this.socks5Label = new System.Windows.Forms.Label();
            this.LocalShare = new System.Windows.Forms.CheckBox();
            this.LocalShareLable = new System.Windows.Forms.Label();
            this.Save = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ListenAddr = new System.Windows.Forms.TextBox();
            this.Settings.SuspendLayout();
            this.NormalSettings.SuspendLayout();
            this.WebInSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // Settings
            // 
            this.Settings.Controls.Add(this.NormalSettings);
            this.Settings.Controls.Add(this.WebInSettings);
            this.Settings.Location = new System.Drawing.Point(12, 12);
            this.Settings.Name = "Settings";
            this.Settings.SelectedIndex = 0;
            this.Settings.Size = new System.Drawing.Size(408, 244);
            this.Settings.TabIndex = 0;
            this.Settings.SelectedIndexChanged += new System.EventHandler(this.Settings_SelectedIndexChanged);
            // 
            // NormalSettings
            // 
            this.NormalSettings.Controls.Add(this.IsStartup);
            this.NormalSettings.Controls.Add(this.StartupLable);
            this.NormalSettings.Location = new System.Drawing.Point(4, 22);
            this.NormalSettings.Name = "NormalSettings";
            this.NormalSettings.Padding = new System.Windows.Forms.Padding(3);
            this.NormalSettings.Size = new System.Drawing.Size(400, 218);
            this.NormalSettings.TabIndex = 0;
            this.NormalSettings.Text = "常规设置";
            this.NormalSettings.UseVisualStyleBackColor = true;
            // 
            // IsStartup
            // 
            this.IsStartup.AutoSize = true;
            this.IsStartup.Location = new System.Drawing.Point(63, 21);
            this.IsStartup.Name = "IsStartup";
            this.IsStartup.Size = new System.Drawing.Size(48, 16);
            this.IsStartup.TabIndex = 1;
            this.IsStartup.Text = "开启";
            this.IsStartup.UseVisualStyleBackColor = true;
            // 
            // StartupLable
            // 
            this.StartupLable.AutoSize = true;
            this.StartupLable.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.StartupLable.Location = new System.Drawing.Point(4, 22);
            this.StartupLable.Name = "StartupLable";
            this.StartupLable.Size = new System.Drawing.Size(53, 12);
            this.StartupLable.TabIndex = 0;
            this.StartupLable.Text = "开机启动";
            // 
            // WebInSettings
            // 
            this.WebInSettings.Controls.Add(this.ListenAddr);
            this.WebInSettings.Controls.Add(this.label1);
            this.WebInSettings.Controls.Add(this.HttpPort);
            this.WebInSettings.Controls.Add(this.Socks5Port);
            this.WebInSettings.Controls.Add(this.HttpLabel);
            this.WebInSettings.Controls.Add(this.socks5Label);
            this.WebInSettings.Controls.Add(this.LocalShare);
            this.WebInSettings.Controls.Add(this.LocalShareLable);
            this.WebInSettings.Location = new System.Drawing.Point(4, 22);
            this.WebInSettings.Name = "WebInSettings";
            this.WebInSettings.Padding = new System.Windows.Forms.Padding(3);
            this.WebInSettings.Size = new System.Drawing.Size(400, 218);
            this.WebInSettings.TabIndex = 1;
            this.WebInSettings.Text = "入站设置";
            this.WebInSettings.UseVisualStyleBackColor = true;
            // 
            // HttpPort
            // 
            this.HttpPort.Enabled = false;
            this.HttpPort.Location = new System.Drawing.Point(100, 114);
            this.HttpPort.Name = "HttpPort";
            this.HttpPort.Size = new System.Drawing.Size(278, 21);
            this.HttpPort.TabIndex = 6;
            // 
            // Socks5Port
            // 
            this.Socks5Port.Location = new System.Drawing.Point(100, 87);
            this.Socks5Port.Name = "Socks5Port";
            this.Socks5Port.Size = new System.Drawing.Size(278, 21);
            this.Socks5Port.TabIndex = 5;
            this.Socks5Port.TextChanged += new System.EventHandler(this.Socks5Port_TextChanged);
            // 
            // HttpLabel
            // 
            this.HttpLabel.AutoSize = true;
            this.HttpLabel.Location = new System.Drawing.Point(41, 117);
            this.HttpLabel.Name = "HttpLabel";
            this.HttpLabel.Size = new System.Drawing.Size(53, 12);
            this.HttpLabel.TabIndex = 3;
            this.HttpLabel.Text = "Http端口";
            // 
            // socks5Label
            // 
            this.socks5Label.AutoSize = true;
            this.socks5Label.Location = new System.Drawing.Point(29, 90);
            this.socks5Label.Name = "socks5Label";
            this.socks5Label.Size = new System.Drawing.Size(65, 12);
            this.socks5Label.TabIndex = 2;
            this.socks5Label.Text = "Socks5端口";
            // 
            // LocalShare
            // 
            this.LocalShare.AutoSize = true;
            this.LocalShare.Location = new System.Drawing.Point(100, 19);
            this.LocalShare.Name = "LocalShare";
            this.LocalShare.Size = new System.Drawing.Size(48, 16);
            this.LocalShare.TabIndex = 1;
            this.LocalShare.Text = "开启";
            this.LocalShare.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LocalShare.UseVisualStyleBackColor = true;
            this.LocalShare.CheckStateChanged += new System.EventHandler(this.LocalShare_CheckStateChanged);
            // 
            // LocalShareLable
            // 
            this.LocalShareLable.AutoSize = true;
            this.LocalShareLable.Location = new System.Drawing.Point(29, 19);
            this.LocalShareLable.Name = "LocalShareLable";
            this.LocalShareLable.Size = new System.Drawing.Size(65, 12);
            this.LocalShareLable.TabIndex = 0;
            this.LocalShareLable.Text = "局域网共享";
            // 
            // Save
            // 
            this.Save.Location = new System.Drawing.Point(296, 262);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(60, 25);
            this.Save.TabIndex = 1;
            this.Save.Text = "确定";
            this.Save.UseVisualStyleBackColor = true;
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(362, 262);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(60, 25);
            this.Cancel.TabIndex = 2;
            this.Cancel.Text = "取消";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "服务监听地址";
            // 
            // ListenAddr
            // 
            this.ListenAddr.Enabled = false;
            this.ListenAddr.Location = new System.Drawing.Point(100, 43);
            this.ListenAddr.Name = "ListenAddr";
            this.ListenAddr.Size = new System.Drawing.Size(278, 21);
            this.ListenAddr.TabIndex = 13;
            // 
            // UserSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 297);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.Save);
            this.Controls.Add(this.Settings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UserSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "系统设置";
            this.Load += new System.EventHandler(this.UserSettings_Load);
            this.Settings.ResumeLayout(false);
            this.NormalSettings.ResumeLayout(false);
            this.NormalSettings.PerformLayout();
            this.WebInSettings.ResumeLayout(false);
            this.WebInSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl Settings;
        private System.Windows.Forms.TabPage NormalSettings;
        private System.Windows.Forms.TabPage WebInSettings;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.CheckBox IsStartup;
        private System.Windows.Forms.Label StartupLable;
        private System.Windows.Forms.Label HttpLabel;
        private System.Windows.Forms.Label socks5Label;
        private System.Windows.Forms.CheckBox LocalShare;
        private System.Windows.Forms.Label LocalShareLable;
        private System.Windows.Forms.TextBox HttpPort;
        private System.Windows.Forms.TextBox Socks5Port;
        private System.Windows.Forms.TextBox ListenAddr;
        private System.Windows.Forms.Label label1;
    }
}
