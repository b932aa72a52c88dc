/*
 * The controls and layout of the main window (MainForm).
 */
namespace AllaVia.UI
{
	partial class MainForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.console_output = new System.Windows.Forms.RichTextBox();
			this.groupBox_services = new System.Windows.Forms.GroupBox();
			this.label_webserver = new System.Windows.Forms.Label();
			this.status_webserver = new System.Windows.Forms.Label();
			this.btn_webserver = new System.Windows.Forms.Button();
			this.label_twitch = new System.Windows.Forms.Label();
			this.status_twitch = new System.Windows.Forms.Label();
			this.btn_twitch = new System.Windows.Forms.Button();
			this.label_discord = new System.Windows.Forms.Label();
			this.status_discord = new System.Windows.Forms.Label();
			this.btn_discord = new System.Windows.Forms.Button();
			this.groupBox_obs = new System.Windows.Forms.GroupBox();
			this.label_chatbox = new System.Windows.Forms.Label();
			this.obs_chatbox = new System.Windows.Forms.TextBox();
			this.label_alertbox = new System.Windows.Forms.Label();
			this.obs_alertbox = new System.Windows.Forms.TextBox();
			this.btn_twitch_panel = new System.Windows.Forms.Button();
			this.alert_type = new System.Windows.Forms.ComboBox();
			this.btn_test_alert = new System.Windows.Forms.Button();
			this.groupBox_services.SuspendLayout();
			this.groupBox_obs.SuspendLayout();
			this.SuspendLayout();
			// 
			// console_output
			// 
			this.console_output.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.console_output.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.console_output.Font = new System.Drawing.Font("Consolas", 9.75F);
			this.console_output.ForeColor = System.Drawing.Color.White;
			this.console_output.Location = new System.Drawing.Point(12, 12);
			this.console_output.ReadOnly = true;
			this.console_output.Size = new System.Drawing.Size(736, 300);
			this.console_output.TabIndex = 0;
			this.console_output.TabStop = false;
			this.console_output.Text = "";
			this.console_output.Name = "console_output";
			// 
			// groupBox_services
			// 
			this.groupBox_services.Controls.Add(this.label_webserver);
			this.groupBox_services.Controls.Add(this.status_webserver);
			this.groupBox_services.Controls.Add(this.btn_webserver);
			this.groupBox_services.Controls.Add(this.label_twitch);
			this.groupBox_services.Controls.Add(this.status_twitch);
			this.groupBox_services.Controls.Add(this.btn_twitch);
			this.groupBox_services.Controls.Add(this.label_discord);
			this.groupBox_services.Controls.Add(this.status_discord);
			this.groupBox_services.Controls.Add(this.btn_discord);
			this.groupBox_services.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.groupBox_services.ForeColor = System.Drawing.Color.White;
			this.groupBox_services.Location = new System.Drawing.Point(12, 320);
			this.groupBox_services.Size = new System.Drawing.Size(360, 122);
			this.groupBox_services.TabIndex = 1;
			this.groupBox_services.TabStop = false;
			this.groupBox_services.Text = "Services";
			this.groupBox_services.Name = "groupBox_services";
			// 
			// label_webserver
			// 
			this.label_webserver.AutoSize = true;
			this.label_webserver.Location = new System.Drawing.Point(10, 29);
			this.label_webserver.Size = new System.Drawing.Size(80, 17);
			this.label_webserver.Text = "Web Server:";
			this.label_webserver.Name = "label_webserver";
			// 
			// status_webserver
			// 
			this.status_webserver.AutoSize = true;
			this.status_webserver.ForeColor = System.Drawing.Color.FromArgb(255, 96, 96);
			this.status_webserver.Location = new System.Drawing.Point(120, 29);
			this.status_webserver.Size = new System.Drawing.Size(60, 17);
			this.status_webserver.Text = "Stopped";
			this.status_webserver.Name = "status_webserver";
			// 
			// btn_webserver
			// 
			this.btn_webserver.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_webserver.Location = new System.Drawing.Point(250, 26);
			this.btn_webserver.Size = new System.Drawing.Size(96, 27);
			this.btn_webserver.TabIndex = 2;
			this.btn_webserver.Text = "Start";
			this.btn_webserver.UseVisualStyleBackColor = true;
			this.btn_webserver.Click += new System.EventHandler(this.btn_webserver_Click);
			this.btn_webserver.Name = "btn_webserver";
			// 
			// label_twitch
			// 
			this.label_twitch.AutoSize = true;
			this.label_twitch.Location = new System.Drawing.Point(10, 60);
			this.label_twitch.Size = new System.Drawing.Size(80, 17);
			this.label_twitch.Text = "Twitch:";
			this.label_twitch.Name = "label_twitch";
			// 
			// status_twitch
			// 
			this.status_twitch.AutoSize = true;
			this.status_twitch.ForeColor = System.Drawing.Color.FromArgb(255, 96, 96);
			this.status_twitch.Location = new System.Drawing.Point(120, 60);
			this.status_twitch.Size = new System.Drawing.Size(60, 17);
			this.status_twitch.Text = "Stopped";
			this.status_twitch.Name = "status_twitch";
			// 
			// btn_twitch
			// 
			this.btn_twitch.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_twitch.Location = new System.Drawing.Point(250, 57);
			this.btn_twitch.Size = new System.Drawing.Size(96, 27);
			this.btn_twitch.TabIndex = 3;
			this.btn_twitch.Text = "Start";
			this.btn_twitch.UseVisualStyleBackColor = true;
			this.btn_twitch.Click += new System.EventHandler(this.btn_twitch_Click);
			this.btn_twitch.Name = "btn_twitch";
			// 
			// label_discord
			// 
			this.label_discord.AutoSize = true;
			this.label_discord.Location = new System.Drawing.Point(10, 91);
			this.label_discord.Size = new System.Drawing.Size(80, 17);
			this.label_discord.Text = "Discord:";
			this.label_discord.Name = "label_discord";
			// 
			// status_discord
			// 
			this.status_discord.AutoSize = true;
			this.status_discord.ForeColor = System.Drawing.Color.FromArgb(255, 96, 96);
			this.status_discord.Location = new System.Drawing.Point(120, 91);
			this.status_discord.Size = new System.Drawing.Size(60, 17);
			this.status_discord.Text = "Stopped";
			this.status_discord.Name = "status_discord";
			// 
			// btn_discord
			// 
			this.btn_discord.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_discord.Location = new System.Drawing.Point(250, 88);
			this.btn_discord.Size = new System.Drawing.Size(96, 27);
			this.btn_discord.TabIndex = 4;
			this.btn_discord.Text = "Start";
			this.btn_discord.UseVisualStyleBackColor = true;
			this.btn_discord.Click += new System.EventHandler(this.btn_discord_Click);
			this.btn_discord.Name = "btn_discord";
			// 
			// groupBox_obs
			// 
			this.groupBox_obs.Controls.Add(this.label_chatbox);
			this.groupBox_obs.Controls.Add(this.obs_chatbox);
			this.groupBox_obs.Controls.Add(this.label_alertbox);
			this.groupBox_obs.Controls.Add(this.obs_alertbox);
			this.groupBox_obs.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.groupBox_obs.ForeColor = System.Drawing.Color.White;
			this.groupBox_obs.Location = new System.Drawing.Point(384, 320);
			this.groupBox_obs.Size = new System.Drawing.Size(364, 122);
			this.groupBox_obs.TabIndex = 5;
			this.groupBox_obs.TabStop = false;
			this.groupBox_obs.Text = "OBS Browser URLs";
			this.groupBox_obs.Name = "groupBox_obs";
			// 
			// label_chatbox
			// 
			this.label_chatbox.AutoSize = true;
			this.label_chatbox.Location = new System.Drawing.Point(10, 30);
			this.label_chatbox.Size = new System.Drawing.Size(70, 17);
			this.label_chatbox.Text = "Chat box:";
			this.label_chatbox.Name = "label_chatbox";
			// 
			// obs_chatbox
			// 
			this.obs_chatbox.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.obs_chatbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.obs_chatbox.ForeColor = System.Drawing.Color.White;
			this.obs_chatbox.Location = new System.Drawing.Point(90, 28);
			this.obs_chatbox.ReadOnly = true;
			this.obs_chatbox.Size = new System.Drawing.Size(264, 23);
			this.obs_chatbox.TabIndex = 6;
			this.obs_chatbox.Name = "obs_chatbox";
			// 
			// label_alertbox
			// 
			this.label_alertbox.AutoSize = true;
			this.label_alertbox.Location = new System.Drawing.Point(10, 66);
			this.label_alertbox.Size = new System.Drawing.Size(70, 17);
			this.label_alertbox.Text = "Alert box:";
			this.label_alertbox.Name = "label_alertbox";
			// 
			// obs_alertbox
			// 
			this.obs_alertbox.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.obs_alertbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.obs_alertbox.ForeColor = System.Drawing.Color.White;
			this.obs_alertbox.Location = new System.Drawing.Point(90, 64);
			this.obs_alertbox.ReadOnly = true;
			this.obs_alertbox.Size = new System.Drawing.Size(264, 23);
			this.obs_alertbox.TabIndex = 7;
			this.obs_alertbox.Name = "obs_alertbox";
			// 
			// btn_twitch_panel
			// 
			this.btn_twitch_panel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_twitch_panel.Location = new System.Drawing.Point(12, 452);
			this.btn_twitch_panel.Size = new System.Drawing.Size(120, 27);
			this.btn_twitch_panel.TabIndex = 8;
			this.btn_twitch_panel.Text = "Twitch Panel";
			this.btn_twitch_panel.UseVisualStyleBackColor = true;
			this.btn_twitch_panel.Click += new System.EventHandler(this.btn_twitch_panel_Click);
			this.btn_twitch_panel.Name = "btn_twitch_panel";
			// 
			// alert_type
			// 
			this.alert_type.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.alert_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.alert_type.ForeColor = System.Drawing.Color.White;
			this.alert_type.Location = new System.Drawing.Point(430, 454);
			this.alert_type.Size = new System.Drawing.Size(190, 21);
			this.alert_type.TabIndex = 9;
			this.alert_type.Name = "alert_type";
			// 
			// btn_test_alert
			// 
			this.btn_test_alert.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_test_alert.Location = new System.Drawing.Point(628, 452);
			this.btn_test_alert.Size = new System.Drawing.Size(120, 27);
			this.btn_test_alert.TabIndex = 10;
			this.btn_test_alert.Text = "Test Alert";
			this.btn_test_alert.UseVisualStyleBackColor = true;
			this.btn_test_alert.Click += new System.EventHandler(this.btn_test_alert_Click);
			this.btn_test_alert.Name = "btn_test_alert";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.ClientSize = new System.Drawing.Size(760, 491);
			this.Controls.Add(this.console_output);
			this.Controls.Add(this.groupBox_services);
			this.Controls.Add(this.groupBox_obs);
			this.Controls.Add(this.btn_twitch_panel);
			this.Controls.Add(this.alert_type);
			this.Controls.Add(this.btn_test_alert);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "AllaVia";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.groupBox_services.ResumeLayout(false);
			this.groupBox_services.PerformLayout();
			this.groupBox_obs.ResumeLayout(false);
			this.groupBox_obs.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.RichTextBox console_output;
		private System.Windows.Forms.GroupBox groupBox_services;
		private System.Windows.Forms.Label label_webserver;
		private System.Windows.Forms.Label status_webserver;
		private System.Windows.Forms.Button btn_webserver;
		private System.Windows.Forms.Label label_twitch;
		private System.Windows.Forms.Label status_twitch;
		private System.Windows.Forms.Button btn_twitch;
		private System.Windows.Forms.Label label_discord;
		private System.Windows.Forms.Label status_discord;
		private System.Windows.Forms.Button btn_discord;
		private System.Windows.Forms.GroupBox groupBox_obs;
		private System.Windows.Forms.Label label_chatbox;
		private System.Windows.Forms.TextBox obs_chatbox;
		private System.Windows.Forms.Label label_alertbox;
		private System.Windows.Forms.TextBox obs_alertbox;
		private System.Windows.Forms.Button btn_twitch_panel;
		private System.Windows.Forms.ComboBox alert_type;
		private System.Windows.Forms.Button btn_test_alert;
	}
}
