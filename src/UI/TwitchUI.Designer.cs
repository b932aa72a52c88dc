namespace AllaVia.UI
{
	partial class TwitchUI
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TwitchUI));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.bot_auth_key_reveal = new System.Windows.Forms.CheckBox();
			this.twitch_channel_connect_reveal = new System.Windows.Forms.CheckBox();
			this.bot_client_id_reveal = new System.Windows.Forms.CheckBox();
			this.bot_username_reveal = new System.Windows.Forms.CheckBox();
			this.bot_access_token_reveal = new System.Windows.Forms.CheckBox();
			this.botauth_save = new System.Windows.Forms.Button();
			this.twitch_channel_connect = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.bot_username = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.bot_client_id = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.bot_auth_key = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.bot_access_token = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.menuStrip2 = new System.Windows.Forms.MenuStrip();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.listBox_styles = new System.Windows.Forms.ListBox();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.addQuoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.quote_delete_btn = new System.Windows.Forms.Button();
			this.revert_alerts = new System.Windows.Forms.Button();
			this.applychanges_alerts = new System.Windows.Forms.Button();
			this.txt_alert = new System.Windows.Forms.RichTextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.alert_box_title = new System.Windows.Forms.Label();
			this.chat_list = new System.Windows.Forms.ListBox();
			this.btn_chat_delete = new System.Windows.Forms.Button();
			this.btn_chat_revert = new System.Windows.Forms.Button();
			this.btn_chat_apply = new System.Windows.Forms.Button();
			this.chat_command = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.chat_hlp = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.chat_response = new System.Windows.Forms.TextBox();
			this.twitch_error = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label10 = new System.Windows.Forms.Label();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.quote_syntx = new System.Windows.Forms.TextBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.menuStrip2.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(1171, 599);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.FromArgb(55, 55, 55);
			this.tabPage1.Controls.Add(this.groupBox4);
			this.tabPage1.Controls.Add(this.bot_auth_key_reveal);
			this.tabPage1.Controls.Add(this.twitch_channel_connect_reveal);
			this.tabPage1.Controls.Add(this.bot_client_id_reveal);
			this.tabPage1.Controls.Add(this.bot_username_reveal);
			this.tabPage1.Controls.Add(this.bot_access_token_reveal);
			this.tabPage1.Controls.Add(this.botauth_save);
			this.tabPage1.Controls.Add(this.twitch_channel_connect);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.quote_syntx);
			this.tabPage1.Controls.Add(this.bot_username);
			this.tabPage1.Controls.Add(this.label12);
			this.tabPage1.Controls.Add(this.label4);
			this.tabPage1.Controls.Add(this.bot_client_id);
			this.tabPage1.Controls.Add(this.label3);
			this.tabPage1.Controls.Add(this.bot_auth_key);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.bot_access_token);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.groupBox1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Margin = new System.Windows.Forms.Padding(2);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(2);
			this.tabPage1.Size = new System.Drawing.Size(1163, 573);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Settings";
			// 
			// bot_auth_key_reveal
			// 
			this.bot_auth_key_reveal.AutoSize = true;
			this.bot_auth_key_reveal.Location = new System.Drawing.Point(1105, 193);
			this.bot_auth_key_reveal.Name = "bot_auth_key_reveal";
			this.bot_auth_key_reveal.Size = new System.Drawing.Size(15, 14);
			this.bot_auth_key_reveal.TabIndex = 14;
			this.bot_auth_key_reveal.UseVisualStyleBackColor = true;
			this.bot_auth_key_reveal.CheckedChanged += new System.EventHandler(this.bot_auth_key_reveal_CheckedChanged);
			// 
			// twitch_channel_connect_reveal
			// 
			this.twitch_channel_connect_reveal.AutoSize = true;
			this.twitch_channel_connect_reveal.Checked = true;
			this.twitch_channel_connect_reveal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.twitch_channel_connect_reveal.Location = new System.Drawing.Point(1105, 118);
			this.twitch_channel_connect_reveal.Name = "twitch_channel_connect_reveal";
			this.twitch_channel_connect_reveal.Size = new System.Drawing.Size(15, 14);
			this.twitch_channel_connect_reveal.TabIndex = 14;
			this.twitch_channel_connect_reveal.UseVisualStyleBackColor = true;
			this.twitch_channel_connect_reveal.CheckedChanged += new System.EventHandler(this.twitch_channel_connect_reveal_CheckedChanged);
			// 
			// bot_client_id_reveal
			// 
			this.bot_client_id_reveal.AutoSize = true;
			this.bot_client_id_reveal.Location = new System.Drawing.Point(1105, 45);
			this.bot_client_id_reveal.Name = "bot_client_id_reveal";
			this.bot_client_id_reveal.Size = new System.Drawing.Size(15, 14);
			this.bot_client_id_reveal.TabIndex = 14;
			this.bot_client_id_reveal.UseVisualStyleBackColor = true;
			this.bot_client_id_reveal.CheckedChanged += new System.EventHandler(this.bot_client_id_reveal_CheckedChanged);
			// 
			// bot_username_reveal
			// 
			this.bot_username_reveal.AutoSize = true;
			this.bot_username_reveal.Checked = true;
			this.bot_username_reveal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.bot_username_reveal.Location = new System.Drawing.Point(832, 118);
			this.bot_username_reveal.Name = "bot_username_reveal";
			this.bot_username_reveal.Size = new System.Drawing.Size(15, 14);
			this.bot_username_reveal.TabIndex = 14;
			this.bot_username_reveal.UseVisualStyleBackColor = true;
			this.bot_username_reveal.CheckedChanged += new System.EventHandler(this.bot_username_reveal_CheckedChanged);
			// 
			// bot_access_token_reveal
			// 
			this.bot_access_token_reveal.AutoSize = true;
			this.bot_access_token_reveal.Location = new System.Drawing.Point(832, 45);
			this.bot_access_token_reveal.Name = "bot_access_token_reveal";
			this.bot_access_token_reveal.Size = new System.Drawing.Size(15, 14);
			this.bot_access_token_reveal.TabIndex = 14;
			this.bot_access_token_reveal.UseVisualStyleBackColor = true;
			this.bot_access_token_reveal.CheckedChanged += new System.EventHandler(this.bot_access_token_reveal_CheckedChanged);
			// 
			// botauth_save
			// 
			this.botauth_save.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.botauth_save.Location = new System.Drawing.Point(1053, 542);
			this.botauth_save.Name = "botauth_save";
			this.botauth_save.Size = new System.Drawing.Size(102, 23);
			this.botauth_save.TabIndex = 13;
			this.botauth_save.Text = "Save Changes";
			this.botauth_save.UseVisualStyleBackColor = true;
			this.botauth_save.Click += new System.EventHandler(this.botauth_save_Click);
			// 
			// twitch_channel_connect
			// 
			this.twitch_channel_connect.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.twitch_channel_connect.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.twitch_channel_connect.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.twitch_channel_connect.ForeColor = System.Drawing.Color.White;
			this.twitch_channel_connect.Location = new System.Drawing.Point(867, 117);
			this.twitch_channel_connect.Name = "twitch_channel_connect";
			this.twitch_channel_connect.Size = new System.Drawing.Size(234, 16);
			this.twitch_channel_connect.TabIndex = 12;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label5.Location = new System.Drawing.Point(863, 94);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(108, 17);
			this.label5.TabIndex = 11;
			this.label5.Text = "Twitch Channel:";
			// 
			// bot_username
			// 
			this.bot_username.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.bot_username.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.bot_username.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.bot_username.ForeColor = System.Drawing.Color.White;
			this.bot_username.Location = new System.Drawing.Point(594, 117);
			this.bot_username.Name = "bot_username";
			this.bot_username.Size = new System.Drawing.Size(234, 16);
			this.bot_username.TabIndex = 10;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label4.Location = new System.Drawing.Point(590, 94);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(102, 17);
			this.label4.TabIndex = 9;
			this.label4.Text = "Bot Username:";
			// 
			// bot_client_id
			// 
			this.bot_client_id.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.bot_client_id.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.bot_client_id.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.bot_client_id.ForeColor = System.Drawing.Color.White;
			this.bot_client_id.Location = new System.Drawing.Point(867, 44);
			this.bot_client_id.Name = "bot_client_id";
			this.bot_client_id.PasswordChar = '*';
			this.bot_client_id.Size = new System.Drawing.Size(234, 16);
			this.bot_client_id.TabIndex = 8;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label3.Location = new System.Drawing.Point(863, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 17);
			this.label3.TabIndex = 7;
			this.label3.Text = "Client ID:";
			// 
			// bot_auth_key
			// 
			this.bot_auth_key.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.bot_auth_key.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.bot_auth_key.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.bot_auth_key.ForeColor = System.Drawing.Color.White;
			this.bot_auth_key.Location = new System.Drawing.Point(594, 192);
			this.bot_auth_key.Name = "bot_auth_key";
			this.bot_auth_key.PasswordChar = '*';
			this.bot_auth_key.Size = new System.Drawing.Size(507, 16);
			this.bot_auth_key.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label2.Location = new System.Drawing.Point(590, 169);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 17);
			this.label2.TabIndex = 5;
			this.label2.Text = "Bot Authkey:";
			// 
			// bot_access_token
			// 
			this.bot_access_token.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.bot_access_token.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.bot_access_token.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.bot_access_token.ForeColor = System.Drawing.Color.White;
			this.bot_access_token.Location = new System.Drawing.Point(594, 44);
			this.bot_access_token.Name = "bot_access_token";
			this.bot_access_token.PasswordChar = '*';
			this.bot_access_token.Size = new System.Drawing.Size(234, 16);
			this.bot_access_token.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label1.Location = new System.Drawing.Point(590, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(101, 17);
			this.label1.TabIndex = 3;
			this.label1.Text = "Access Token:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.richTextBox1);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft PhagsPa", 12.5F, System.Drawing.FontStyle.Bold);
			this.groupBox1.ForeColor = System.Drawing.Color.White;
			this.groupBox1.Location = new System.Drawing.Point(7, 4);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
			this.groupBox1.Size = new System.Drawing.Size(564, 343);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Twitch Settings";
			// 
			// richTextBox1
			// 
			this.richTextBox1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.richTextBox1.DetectUrls = false;
			this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox1.Font = new System.Drawing.Font("Microsoft PhagsPa", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox1.ForeColor = System.Drawing.Color.White;
			this.richTextBox1.Location = new System.Drawing.Point(2, 24);
			this.richTextBox1.Margin = new System.Windows.Forms.Padding(7);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(560, 317);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.TabStop = false;
			this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.Color.FromArgb(55, 55, 55);
			this.tabPage3.Controls.Add(this.groupBox2);
			this.tabPage3.Controls.Add(this.twitch_error);
			this.tabPage3.Controls.Add(this.chat_response);
			this.tabPage3.Controls.Add(this.chat_hlp);
			this.tabPage3.Controls.Add(this.chat_command);
			this.tabPage3.Controls.Add(this.chat_list);
			this.tabPage3.Controls.Add(this.btn_chat_delete);
			this.tabPage3.Controls.Add(this.btn_chat_revert);
			this.tabPage3.Controls.Add(this.btn_chat_apply);
			this.tabPage3.Controls.Add(this.label7);
			this.tabPage3.Controls.Add(this.label9);
			this.tabPage3.Controls.Add(this.label8);
			this.tabPage3.Controls.Add(this.menuStrip2);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Margin = new System.Windows.Forms.Padding(2);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(2);
			this.tabPage3.Size = new System.Drawing.Size(1163, 573);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Chat Commands";
			// 
			// menuStrip2
			// 
			this.menuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newToolStripMenuItem,
			this.refreshToolStripMenuItem1});
			this.menuStrip2.Location = new System.Drawing.Point(2, 2);
			this.menuStrip2.Name = "menuStrip2";
			this.menuStrip2.Size = new System.Drawing.Size(1159, 24);
			this.menuStrip2.TabIndex = 0;
			this.menuStrip2.Text = "menuStrip2";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
			this.newToolStripMenuItem.Text = "New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.Color.FromArgb(55, 55, 55);
			this.tabPage2.Controls.Add(this.groupBox3);
			this.tabPage2.Controls.Add(this.listBox_styles);
			this.tabPage2.Controls.Add(this.menuStrip1);
			this.tabPage2.Controls.Add(this.quote_delete_btn);
			this.tabPage2.Controls.Add(this.revert_alerts);
			this.tabPage2.Controls.Add(this.applychanges_alerts);
			this.tabPage2.Controls.Add(this.txt_alert);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Controls.Add(this.alert_box_title);
			this.tabPage2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Margin = new System.Windows.Forms.Padding(2);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(2);
			this.tabPage2.Size = new System.Drawing.Size(1163, 573);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Quotes";
			// 
			// listBox_styles
			// 
			this.listBox_styles.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.listBox_styles.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox_styles.Dock = System.Windows.Forms.DockStyle.Left;
			this.listBox_styles.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.listBox_styles.ForeColor = System.Drawing.Color.White;
			this.listBox_styles.FormattingEnabled = true;
			this.listBox_styles.ItemHeight = 21;
			this.listBox_styles.Items.AddRange(new object[] {
			"#1 Test Message",
			"#2 Another Message"});
			this.listBox_styles.Location = new System.Drawing.Point(2, 26);
			this.listBox_styles.Name = "listBox_styles";
			this.listBox_styles.Size = new System.Drawing.Size(385, 545);
			this.listBox_styles.TabIndex = 14;
			// 
			// menuStrip1
			// 
			this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addQuoteToolStripMenuItem,
			this.refreshToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(2, 2);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1159, 24);
			this.menuStrip1.TabIndex = 13;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// addQuoteToolStripMenuItem
			// 
			this.addQuoteToolStripMenuItem.Name = "addQuoteToolStripMenuItem";
			this.addQuoteToolStripMenuItem.Size = new System.Drawing.Size(77, 20);
			this.addQuoteToolStripMenuItem.Text = "&Add Quote";
			this.addQuoteToolStripMenuItem.Click += new System.EventHandler(this.addQuoteToolStripMenuItem_Click);
			// 
			// quote_delete_btn
			// 
			this.quote_delete_btn.Enabled = false;
			this.quote_delete_btn.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.quote_delete_btn.Location = new System.Drawing.Point(413, 343);
			this.quote_delete_btn.Name = "quote_delete_btn";
			this.quote_delete_btn.Size = new System.Drawing.Size(119, 27);
			this.quote_delete_btn.TabIndex = 12;
			this.quote_delete_btn.Text = "Delete Quote";
			this.quote_delete_btn.UseVisualStyleBackColor = true;
			this.quote_delete_btn.Click += new System.EventHandler(this.quote_delete_btn_Click);
			// 
			// revert_alerts
			// 
			this.revert_alerts.Enabled = false;
			this.revert_alerts.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.revert_alerts.Location = new System.Drawing.Point(587, 343);
			this.revert_alerts.Name = "revert_alerts";
			this.revert_alerts.Size = new System.Drawing.Size(119, 27);
			this.revert_alerts.TabIndex = 10;
			this.revert_alerts.Text = "Revert Changes";
			this.revert_alerts.UseVisualStyleBackColor = true;
			this.revert_alerts.Click += new System.EventHandler(this.revert_alerts_Click);
			// 
			// applychanges_alerts
			// 
			this.applychanges_alerts.Enabled = false;
			this.applychanges_alerts.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.applychanges_alerts.Location = new System.Drawing.Point(724, 343);
			this.applychanges_alerts.Name = "applychanges_alerts";
			this.applychanges_alerts.Size = new System.Drawing.Size(119, 27);
			this.applychanges_alerts.TabIndex = 11;
			this.applychanges_alerts.Text = "Apply Changes";
			this.applychanges_alerts.UseVisualStyleBackColor = true;
			this.applychanges_alerts.Click += new System.EventHandler(this.applychanges_alerts_Click);
			// 
			// txt_alert
			// 
			this.txt_alert.BackColor = System.Drawing.Color.FromArgb(25, 25, 25);
			this.txt_alert.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txt_alert.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.5F);
			this.txt_alert.ForeColor = System.Drawing.SystemColors.InactiveBorder;
			this.txt_alert.Location = new System.Drawing.Point(413, 147);
			this.txt_alert.Name = "txt_alert";
			this.txt_alert.Size = new System.Drawing.Size(430, 171);
			this.txt_alert.TabIndex = 8;
			this.txt_alert.Text = "";
			this.txt_alert.TextChanged += new System.EventHandler(this.txt_alert_TextChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F);
			this.label6.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.label6.Location = new System.Drawing.Point(408, 109);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(74, 21);
			this.label6.TabIndex = 6;
			this.label6.Text = "Message:";
			// 
			// alert_box_title
			// 
			this.alert_box_title.AutoSize = true;
			this.alert_box_title.Font = new System.Drawing.Font("Microsoft PhagsPa", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alert_box_title.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.alert_box_title.Location = new System.Drawing.Point(408, 57);
			this.alert_box_title.Name = "alert_box_title";
			this.alert_box_title.Size = new System.Drawing.Size(106, 23);
			this.alert_box_title.TabIndex = 7;
			this.alert_box_title.Text = "ITEM_NAME";
			// 
			// chat_list
			// 
			this.chat_list.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.chat_list.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.chat_list.Dock = System.Windows.Forms.DockStyle.Left;
			this.chat_list.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chat_list.ForeColor = System.Drawing.Color.White;
			this.chat_list.FormattingEnabled = true;
			this.chat_list.ItemHeight = 21;
			this.chat_list.Items.AddRange(new object[] {
			"#1 Test Message",
			"#2 Another Message"});
			this.chat_list.Location = new System.Drawing.Point(2, 26);
			this.chat_list.Name = "chat_list";
			this.chat_list.Size = new System.Drawing.Size(385, 545);
			this.chat_list.TabIndex = 21;
			// 
			// btn_chat_delete
			// 
			this.btn_chat_delete.Enabled = false;
			this.btn_chat_delete.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_chat_delete.Location = new System.Drawing.Point(1028, 104);
			this.btn_chat_delete.Name = "btn_chat_delete";
			this.btn_chat_delete.Size = new System.Drawing.Size(119, 27);
			this.btn_chat_delete.TabIndex = 20;
			this.btn_chat_delete.Text = "Delete Command";
			this.btn_chat_delete.UseVisualStyleBackColor = true;
			this.btn_chat_delete.Click += new System.EventHandler(this.btn_chat_delete_Click);
			// 
			// btn_chat_revert
			// 
			this.btn_chat_revert.Enabled = false;
			this.btn_chat_revert.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_chat_revert.Location = new System.Drawing.Point(891, 66);
			this.btn_chat_revert.Name = "btn_chat_revert";
			this.btn_chat_revert.Size = new System.Drawing.Size(119, 27);
			this.btn_chat_revert.TabIndex = 18;
			this.btn_chat_revert.Text = "Revert Changes";
			this.btn_chat_revert.UseVisualStyleBackColor = true;
			this.btn_chat_revert.Click += new System.EventHandler(this.btn_chat_revert_Click);
			// 
			// btn_chat_apply
			// 
			this.btn_chat_apply.Enabled = false;
			this.btn_chat_apply.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.btn_chat_apply.Location = new System.Drawing.Point(1028, 66);
			this.btn_chat_apply.Name = "btn_chat_apply";
			this.btn_chat_apply.Size = new System.Drawing.Size(119, 27);
			this.btn_chat_apply.TabIndex = 19;
			this.btn_chat_apply.Text = "Apply Changes";
			this.btn_chat_apply.UseVisualStyleBackColor = true;
			this.btn_chat_apply.Click += new System.EventHandler(this.btn_chat_apply_Click);
			// 
			// chat_command
			// 
			this.chat_command.BackColor = System.Drawing.Color.FromArgb(25, 25, 25);
			this.chat_command.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.chat_command.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.5F);
			this.chat_command.ForeColor = System.Drawing.SystemColors.InactiveBorder;
			this.chat_command.Location = new System.Drawing.Point(524, 66);
			this.chat_command.MaxLength = 126;
			this.chat_command.Name = "chat_command";
			this.chat_command.Size = new System.Drawing.Size(354, 19);
			this.chat_command.TabIndex = 22;
			this.chat_command.TextChanged += new System.EventHandler(this.chat_command_TextChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F);
			this.label8.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.label8.Location = new System.Drawing.Point(408, 66);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(86, 21);
			this.label8.TabIndex = 15;
			this.label8.Text = "Command:";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F);
			this.label9.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.label9.Location = new System.Drawing.Point(408, 110);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(110, 21);
			this.label9.TabIndex = 15;
			this.label9.Text = "Help Message:";
			// 
			// chat_hlp
			// 
			this.chat_hlp.BackColor = System.Drawing.Color.FromArgb(25, 25, 25);
			this.chat_hlp.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.chat_hlp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.5F);
			this.chat_hlp.ForeColor = System.Drawing.SystemColors.InactiveBorder;
			this.chat_hlp.Location = new System.Drawing.Point(524, 110);
			this.chat_hlp.MaxLength = 126;
			this.chat_hlp.Name = "chat_hlp";
			this.chat_hlp.Size = new System.Drawing.Size(354, 19);
			this.chat_hlp.TabIndex = 22;
			this.chat_hlp.TextChanged += new System.EventHandler(this.chat_command_TextChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new System.Drawing.Font("Microsoft PhagsPa", 12F);
			this.label7.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.label7.Location = new System.Drawing.Point(408, 153);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(80, 21);
			this.label7.TabIndex = 15;
			this.label7.Text = "Response:";
			// 
			// chat_response
			// 
			this.chat_response.BackColor = System.Drawing.Color.FromArgb(25, 25, 25);
			this.chat_response.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.chat_response.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.5F);
			this.chat_response.ForeColor = System.Drawing.SystemColors.InactiveBorder;
			this.chat_response.Location = new System.Drawing.Point(524, 153);
			this.chat_response.MaxLength = 126;
			this.chat_response.Name = "chat_response";
			this.chat_response.Size = new System.Drawing.Size(354, 19);
			this.chat_response.TabIndex = 22;
			this.chat_response.TextChanged += new System.EventHandler(this.chat_command_TextChanged);
			// 
			// twitch_error
			// 
			this.twitch_error.AutoSize = true;
			this.twitch_error.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.twitch_error.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
			this.twitch_error.Location = new System.Drawing.Point(406, 475);
			this.twitch_error.Name = "twitch_error";
			this.twitch_error.Size = new System.Drawing.Size(718, 31);
			this.twitch_error.TabIndex = 23;
			this.twitch_error.Text = "The Twitch service needs to be running to use this feature!";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label10);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox2.ForeColor = System.Drawing.Color.White;
			this.groupBox2.Location = new System.Drawing.Point(412, 197);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(218, 236);
			this.groupBox2.TabIndex = 24;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Response special syntax";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(22, 30);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(178, 180);
			this.label10.TabIndex = 0;
			this.label10.Text = "%name%\r\n%target%\r\n%subscribe_months%\r\n%cmd_bucket%\r\n%cmd_8ball%\r\n%watching:days%\r\n%watching:hours%\r\n%watching:minutes%\r\n%watching:seconds%\r\n%watching:milliseconds%";
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			this.refreshToolStripMenuItem.Size = new System.Drawing.Size(58, 20);
			this.refreshToolStripMenuItem.Text = "Refresh";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// refreshToolStripMenuItem1
			// 
			this.refreshToolStripMenuItem1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.refreshToolStripMenuItem1.Name = "refreshToolStripMenuItem1";
			this.refreshToolStripMenuItem1.Size = new System.Drawing.Size(58, 20);
			this.refreshToolStripMenuItem1.Text = "Refresh";
			this.refreshToolStripMenuItem1.Click += new System.EventHandler(this.refreshToolStripMenuItem1_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label11);
			this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox3.ForeColor = System.Drawing.Color.White;
			this.groupBox3.Location = new System.Drawing.Point(876, 147);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(218, 124);
			this.groupBox3.TabIndex = 25;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Message special syntax";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(22, 30);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(125, 72);
			this.label11.TabIndex = 0;
			this.label11.Text = "%date%\r\n%stream_user%\r\n%stream_title%\r\n%stream_game%";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.label12.Location = new System.Drawing.Point(818, 232);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(97, 17);
			this.label12.TabIndex = 9;
			this.label12.Text = "Quote Syntax:";
			// 
			// quote_syntx
			// 
			this.quote_syntx.BackColor = System.Drawing.Color.FromArgb(24, 24, 24);
			this.quote_syntx.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.quote_syntx.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.quote_syntx.ForeColor = System.Drawing.Color.White;
			this.quote_syntx.Location = new System.Drawing.Point(822, 255);
			this.quote_syntx.Name = "quote_syntx";
			this.quote_syntx.Size = new System.Drawing.Size(279, 16);
			this.quote_syntx.TabIndex = 10;
			this.toolTip.SetToolTip(this.quote_syntx, "This will be the output from the \"!quote add\" twich chat command.");
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox4.ForeColor = System.Drawing.Color.White;
			this.groupBox4.Location = new System.Drawing.Point(594, 221);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(218, 241);
			this.groupBox4.TabIndex = 25;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Quote syntax";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(22, 30);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(178, 198);
			this.label13.TabIndex = 0;
			this.label13.Text = "%quote%\r\n%name%\r\n%target%\r\n%subscribe_months%\r\n%cmd_bucket%\r\n%cmd_8ball%\r\n%watching:days%\r\n%watching:hours%\r\n%watching:minutes%\r\n%watching:seconds%\r\n%watching:milliseconds%";
			// 
			// TwitchUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.ClientSize = new System.Drawing.Size(1171, 599);
			this.Controls.Add(this.tabControl1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
			this.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip2;
			this.MaximizeBox = false;
			this.Name = "TwitchUI";
			this.Text = "Twitch Panel";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TwitchUI_FormClosed);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.menuStrip2.ResumeLayout(false);
			this.menuStrip2.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.TextBox bot_access_token;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox bot_auth_key;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox twitch_channel_connect;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox bot_username;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox bot_client_id;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button botauth_save;
		private System.Windows.Forms.RichTextBox txt_alert;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label alert_box_title;
		private System.Windows.Forms.Button quote_delete_btn;
		private System.Windows.Forms.Button revert_alerts;
		private System.Windows.Forms.Button applychanges_alerts;
		private System.Windows.Forms.ListBox listBox_styles;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem addQuoteToolStripMenuItem;
		private System.Windows.Forms.CheckBox bot_access_token_reveal;
		private System.Windows.Forms.CheckBox bot_auth_key_reveal;
		private System.Windows.Forms.CheckBox twitch_channel_connect_reveal;
		private System.Windows.Forms.CheckBox bot_client_id_reveal;
		private System.Windows.Forms.CheckBox bot_username_reveal;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.MenuStrip menuStrip2;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ListBox chat_list;
		private System.Windows.Forms.Button btn_chat_delete;
		private System.Windows.Forms.Button btn_chat_revert;
		private System.Windows.Forms.Button btn_chat_apply;
		private System.Windows.Forms.TextBox chat_command;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox chat_hlp;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox chat_response;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label twitch_error;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox quote_syntx;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ToolTip toolTip;
	}
}
