namespace PRIRETIA.Admin
{
    partial class PRIRETIAUserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ConnectViaGroup = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.UseSSHButton = new System.Windows.Forms.RadioButton();
            this.UseTelnetButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxSwitchName = new System.Windows.Forms.TextBox();
            this.textBoxIPAddress = new System.Windows.Forms.TextBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.PortHeading = new System.Windows.Forms.Label();
            this.CameraHeading = new System.Windows.Forms.Label();
            this.RefreshButton = new System.Windows.Forms.Button();
            this.PortTableHeading = new System.Windows.Forms.Label();
            this.AssignCamerasButton = new System.Windows.Forms.Button();
            this.ErrorMessageLabel = new System.Windows.Forms.Label();
            this.ClearButton = new System.Windows.Forms.Button();
            this.LoginTestButton = new System.Windows.Forms.Button();
            this.LoginTestResult = new System.Windows.Forms.Label();
            this.LaunchBrowserButton = new System.Windows.Forms.Button();
            this.UACLabel = new System.Windows.Forms.Label();
            this.AllowedRoleComboBox = new System.Windows.Forms.ComboBox();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.ConnectViaGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // ConnectViaGroup
            // 
            this.ConnectViaGroup.Controls.Add(this.label5);
            this.ConnectViaGroup.Controls.Add(this.UseSSHButton);
            this.ConnectViaGroup.Controls.Add(this.UseTelnetButton);
            this.ConnectViaGroup.Location = new System.Drawing.Point(12, 146);
            this.ConnectViaGroup.Margin = new System.Windows.Forms.Padding(0);
            this.ConnectViaGroup.Name = "ConnectViaGroup";
            this.ConnectViaGroup.Padding = new System.Windows.Forms.Padding(0);
            this.ConnectViaGroup.Size = new System.Drawing.Size(359, 32);
            this.ConnectViaGroup.TabIndex = 20;
            this.ConnectViaGroup.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1, 11);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "Connect Via:";
            // 
            // UseSSHButton
            // 
            this.UseSSHButton.AutoSize = true;
            this.UseSSHButton.Location = new System.Drawing.Point(102, 9);
            this.UseSSHButton.Margin = new System.Windows.Forms.Padding(0);
            this.UseSSHButton.Name = "UseSSHButton";
            this.UseSSHButton.Size = new System.Drawing.Size(88, 17);
            this.UseSSHButton.TabIndex = 9;
            this.UseSSHButton.Text = "HTTPS/SSH";
            this.UseSSHButton.UseVisualStyleBackColor = true;
            this.UseSSHButton.CheckedChanged += new System.EventHandler(this.ConnectionModeButtonChanged);
            // 
            // UseTelnetButton
            // 
            this.UseTelnetButton.AutoSize = true;
            this.UseTelnetButton.Checked = true;
            this.UseTelnetButton.Location = new System.Drawing.Point(231, 9);
            this.UseTelnetButton.Margin = new System.Windows.Forms.Padding(0);
            this.UseTelnetButton.Name = "UseTelnetButton";
            this.UseTelnetButton.Size = new System.Drawing.Size(96, 17);
            this.UseTelnetButton.TabIndex = 10;
            this.UseTelnetButton.TabStop = true;
            this.UseTelnetButton.Text = "HTTPS/Telnet";
            this.UseTelnetButton.UseVisualStyleBackColor = true;
            this.UseTelnetButton.CheckedChanged += new System.EventHandler(this.ConnectionModeButtonChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Switch Name:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "IP Address:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Username:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 95);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Password:";
            // 
            // textBoxSwitchName
            // 
            this.textBoxSwitchName.Location = new System.Drawing.Point(123, 14);
            this.textBoxSwitchName.Name = "textBoxSwitchName";
            this.textBoxSwitchName.Size = new System.Drawing.Size(248, 20);
            this.textBoxSwitchName.TabIndex = 1;
            this.textBoxSwitchName.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Location = new System.Drawing.Point(123, 40);
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new System.Drawing.Size(248, 20);
            this.textBoxIPAddress.TabIndex = 3;
            this.textBoxIPAddress.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(123, 66);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(248, 20);
            this.textBoxUsername.TabIndex = 5;
            this.textBoxUsername.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(123, 92);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(248, 20);
            this.textBoxPassword.TabIndex = 7;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // PortHeading
            // 
            this.PortHeading.AutoSize = true;
            this.PortHeading.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PortHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PortHeading.Location = new System.Drawing.Point(16, 292);
            this.PortHeading.MaximumSize = new System.Drawing.Size(100, 20);
            this.PortHeading.MinimumSize = new System.Drawing.Size(100, 20);
            this.PortHeading.Name = "PortHeading";
            this.PortHeading.Size = new System.Drawing.Size(100, 20);
            this.PortHeading.TabIndex = 8;
            this.PortHeading.Text = "Port";
            this.PortHeading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CameraHeading
            // 
            this.CameraHeading.AutoSize = true;
            this.CameraHeading.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CameraHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CameraHeading.Location = new System.Drawing.Point(114, 292);
            this.CameraHeading.MaximumSize = new System.Drawing.Size(260, 20);
            this.CameraHeading.MinimumSize = new System.Drawing.Size(260, 20);
            this.CameraHeading.Name = "CameraHeading";
            this.CameraHeading.Size = new System.Drawing.Size(260, 20);
            this.CameraHeading.TabIndex = 9;
            this.CameraHeading.Text = "Camera";
            this.CameraHeading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RefreshButton
            // 
            this.RefreshButton.CausesValidation = false;
            this.RefreshButton.Location = new System.Drawing.Point(16, 261);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(125, 23);
            this.RefreshButton.TabIndex = 13;
            this.RefreshButton.Text = "Query Ports";
            this.RefreshButton.UseVisualStyleBackColor = true;
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // PortTableHeading
            // 
            this.PortTableHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PortTableHeading.Location = new System.Drawing.Point(14, 233);
            this.PortTableHeading.Name = "PortTableHeading";
            this.PortTableHeading.Size = new System.Drawing.Size(360, 20);
            this.PortTableHeading.TabIndex = 11;
            this.PortTableHeading.Text = "Configured and Discovered Cameras";
            this.PortTableHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // AssignCamerasButton
            // 
            this.AssignCamerasButton.CausesValidation = false;
            this.AssignCamerasButton.Enabled = false;
            this.AssignCamerasButton.Location = new System.Drawing.Point(158, 261);
            this.AssignCamerasButton.Name = "AssignCamerasButton";
            this.AssignCamerasButton.Size = new System.Drawing.Size(125, 23);
            this.AssignCamerasButton.TabIndex = 14;
            this.AssignCamerasButton.Text = "Auto-Assign Cameras";
            this.AssignCamerasButton.UseVisualStyleBackColor = true;
            this.AssignCamerasButton.Click += new System.EventHandler(this.AssignCamerasButton_Click);
            // 
            // ErrorMessageLabel
            // 
            this.ErrorMessageLabel.AutoSize = true;
            this.ErrorMessageLabel.ForeColor = System.Drawing.Color.Red;
            this.ErrorMessageLabel.Location = new System.Drawing.Point(19, 321);
            this.ErrorMessageLabel.Name = "ErrorMessageLabel";
            this.ErrorMessageLabel.Size = new System.Drawing.Size(50, 13);
            this.ErrorMessageLabel.TabIndex = 13;
            this.ErrorMessageLabel.Text = "Message";
            this.ErrorMessageLabel.Visible = false;
            // 
            // ClearButton
            // 
            this.ClearButton.Enabled = false;
            this.ClearButton.Location = new System.Drawing.Point(299, 261);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(75, 23);
            this.ClearButton.TabIndex = 15;
            this.ClearButton.Text = "Clear";
            this.ClearButton.UseVisualStyleBackColor = true;
            this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // LoginTestButton
            // 
            this.LoginTestButton.Location = new System.Drawing.Point(158, 180);
            this.LoginTestButton.Name = "LoginTestButton";
            this.LoginTestButton.Size = new System.Drawing.Size(124, 22);
            this.LoginTestButton.TabIndex = 12;
            this.LoginTestButton.Text = "Test Connection";
            this.LoginTestButton.UseVisualStyleBackColor = true;
            this.LoginTestButton.Click += new System.EventHandler(this.LoginTestButton_Click);
            // 
            // LoginTestResult
            // 
            this.LoginTestResult.AutoSize = true;
            this.LoginTestResult.Location = new System.Drawing.Point(288, 185);
            this.LoginTestResult.Name = "LoginTestResult";
            this.LoginTestResult.Size = new System.Drawing.Size(0, 13);
            this.LoginTestResult.TabIndex = 16;
            // 
            // LaunchBrowserButton
            // 
            this.LaunchBrowserButton.Location = new System.Drawing.Point(12, 180);
            this.LaunchBrowserButton.Name = "LaunchBrowserButton";
            this.LaunchBrowserButton.Size = new System.Drawing.Size(124, 22);
            this.LaunchBrowserButton.TabIndex = 11;
            this.LaunchBrowserButton.Text = "Open in Browser";
            this.LaunchBrowserButton.UseVisualStyleBackColor = true;
            this.LaunchBrowserButton.Click += new System.EventHandler(this.LaunchBrowserButton_Click);
            // 
            // UACLabel
            // 
            this.UACLabel.AutoSize = true;
            this.UACLabel.Location = new System.Drawing.Point(13, 121);
            this.UACLabel.Name = "UACLabel";
            this.UACLabel.Size = new System.Drawing.Size(104, 13);
            this.UACLabel.TabIndex = 22;
            this.UACLabel.Text = "Smart Client Access:";
            // 
            // AllowedRoleComboBox
            // 
            this.AllowedRoleComboBox.FormattingEnabled = true;
            this.AllowedRoleComboBox.Items.AddRange(new object[] {
            "Everyone"});
            this.AllowedRoleComboBox.Location = new System.Drawing.Point(123, 118);
            this.AllowedRoleComboBox.Name = "AllowedRoleComboBox";
            this.AllowedRoleComboBox.Size = new System.Drawing.Size(248, 21);
            this.AllowedRoleComboBox.TabIndex = 8;
            this.AllowedRoleComboBox.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // VersionLabel
            // 
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VersionLabel.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.VersionLabel.Location = new System.Drawing.Point(311, 207);
            this.VersionLabel.MinimumSize = new System.Drawing.Size(60, 0);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(60, 13);
            this.VersionLabel.TabIndex = 23;
            this.VersionLabel.Text = "v0.0.0.0";
            this.VersionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // PRIRETIAUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.AllowedRoleComboBox);
            this.Controls.Add(this.UACLabel);
            this.Controls.Add(this.LaunchBrowserButton);
            this.Controls.Add(this.ConnectViaGroup);
            this.Controls.Add(this.LoginTestResult);
            this.Controls.Add(this.LoginTestButton);
            this.Controls.Add(this.ClearButton);
            this.Controls.Add(this.ErrorMessageLabel);
            this.Controls.Add(this.AssignCamerasButton);
            this.Controls.Add(this.PortTableHeading);
            this.Controls.Add(this.RefreshButton);
            this.Controls.Add(this.CameraHeading);
            this.Controls.Add(this.PortHeading);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxSwitchName);
            this.Controls.Add(this.textBoxIPAddress);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.textBoxPassword);
            this.Name = "PRIRETIAUserControl";
            this.Size = new System.Drawing.Size(718, 534);
            this.ConnectViaGroup.ResumeLayout(false);
            this.ConnectViaGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxSwitchName;
        private System.Windows.Forms.TextBox textBoxIPAddress;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label PortHeading;
        private System.Windows.Forms.Label CameraHeading;
        private System.Windows.Forms.Button RefreshButton;
        private System.Windows.Forms.Label PortTableHeading;
        private System.Windows.Forms.Button AssignCamerasButton;
        private System.Windows.Forms.Label ErrorMessageLabel;
        private System.Windows.Forms.Button ClearButton;
        private System.Windows.Forms.Button LoginTestButton;
        private System.Windows.Forms.Label LoginTestResult;
        private System.Windows.Forms.RadioButton UseTelnetButton;
        private System.Windows.Forms.RadioButton UseSSHButton;
        private System.Windows.Forms.GroupBox ConnectViaGroup;
        private System.Windows.Forms.Button LaunchBrowserButton;
        private System.Windows.Forms.Label UACLabel;
        private System.Windows.Forms.ComboBox AllowedRoleComboBox;
        private System.Windows.Forms.Label VersionLabel;
    }
}
