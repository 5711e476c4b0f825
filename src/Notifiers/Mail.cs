using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;

namespace BrileDor.Notifiers
{
    /// <summary>
    /// Notifier that mails the subject and body templates, filled for the triggering station,
    /// through an SMTP server. emailFrom is the sender's display name and emailAddress its address.
    /// </summary>
    public class Mail : Notifier
    {
        private MailNotifierData mailData;

        private System.Windows.Forms.TabControl tabMail;
        private System.Windows.Forms.TabPage tabMessage;
        private System.Windows.Forms.TabPage tabServer;
        private System.Windows.Forms.TextBox textFrom;
        private System.Windows.Forms.TextBox textTo;
        private System.Windows.Forms.TextBox textSubject;
        private System.Windows.Forms.TextBox textTemplate;
        private System.Windows.Forms.TextBox textServer;
        private System.Windows.Forms.NumericUpDown numericPort;
        private System.Windows.Forms.TextBox textAddress;
        private System.Windows.Forms.TextBox textUsername;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.CheckBox checkSSL;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;

        public Mail() : base()
        {
            InitializeComponent();
        }

        public override string Type { get { return "Mail"; } }

        //Public functions
        public MailNotifierData GetData()
        {
            MailNotifierData data;
            lock (NotifierLock)
            {
                data = mailData;
            }

            AddStationGuids(data.stationGuid);

            return data;
        }

        public void SetData(MailNotifierData notifierData)
        {
            lock (NotifierLock)
            {
                this.mailData = notifierData;

                this.conditions = this.mailData.conditions;
                this.suppressDuplicates = this.mailData.suppressDuplicates;
                this.textFrom.Text = this.mailData.emailFrom;
                this.textTo.Text = this.mailData.emailTo;
                this.textSubject.Text = this.mailData.emailSubject;
                this.textTemplate.Text = this.mailData.emailTemplate;
                this.textServer.Text = this.mailData.emailServer;
                this.numericPort.Value = this.mailData.emailServerPort > 0 ? this.mailData.emailServerPort : 25;
                this.textAddress.Text = this.mailData.emailAddress;
                this.textUsername.Text = this.mailData.emailUsername;
                this.textPassword.Text = this.mailData.emailPassword;
                this.checkSSL.Checked = this.mailData.emailSSL;
            }
        }

        //Handler
        public override void Process(Station station, Conditions cond)
        {
            MailNotifierData data;
            lock (NotifierLock)
            {
                lastTrigger = DateTime.Now;
                data = this.mailData;
            }

            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(data.emailServer, data.emailServerPort))
                {
                    message.From = new MailAddress(data.emailAddress, data.emailFrom);
                    // emailTo may hold several addresses separated by commas.
                    message.To.Add(data.emailTo);
                    message.Subject = new Templatizer(station, data.emailSubject);
                    message.Body = new Templatizer(station, data.emailTemplate);
                    client.EnableSsl = data.emailSSL;
                    if (!string.IsNullOrEmpty(data.emailUsername))
                        client.Credentials = new NetworkCredential(data.emailUsername, data.emailPassword);
                    client.Send(message);
                }
                Status = "Mail Sent";
                State = NotifierState.Success;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                Status = ex.Message;
                State = NotifierState.Failure;
            }
        }

        /// <summary>
        /// stationGuid starts empty here and is filled from the current stations by GetData.
        /// </summary>
        public override void Save()
        {
            lock (NotifierLock)
            {
                mailData = new MailNotifierData
                {
                    Type = this.Type,
                    conditions = this.conditions,
                    stationGuid = new List<Guid>(),
                    suppressDuplicates = this.suppressDuplicates,
                    emailFrom = this.textFrom.Text,
                    emailTo = this.textTo.Text,
                    emailSubject = this.textSubject.Text,
                    emailTemplate = this.textTemplate.Text,
                    emailServer = this.textServer.Text,
                    emailServerPort = (int)this.numericPort.Value,
                    emailAddress = this.textAddress.Text,
                    emailUsername = this.textUsername.Text,
                    emailPassword = this.textPassword.Text,
                    emailSSL = this.checkSSL.Checked
                };
            }
            base.Save();
        }

        #region Events
        /// <summary>
        /// Reloads the controls from the last saved data, so edits not saved through Save are
        /// dropped.
        /// </summary>
        public override void OnEditorClosing()
        {
            SetData(mailData);
            base.OnEditorClosing();
        }
        #endregion
        #region Validation
        private void textTo_Validating(object sender, CancelEventArgs e)
        {
            if (textTo.Text.Length < 1)
            {
                errorValidation.SetError(label2, "Must provide at least one recipient.");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void textServer_Validating(object sender, CancelEventArgs e)
        {
            if (textServer.Text.Length < 1)
            {
                errorValidation.SetError(label5, "Must provide a mail server.");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void textAddress_Validating(object sender, CancelEventArgs e)
        {
            if (textAddress.Text.Length < 1)
            {
                errorValidation.SetError(label6, "Must provide the sender's address.");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }
        #endregion

        #region Designer
        private void InitializeComponent()
        {
            this.tabMail = new System.Windows.Forms.TabControl();
            this.tabMessage = new System.Windows.Forms.TabPage();
            this.tabServer = new System.Windows.Forms.TabPage();
            this.textFrom = new System.Windows.Forms.TextBox();
            this.textTo = new System.Windows.Forms.TextBox();
            this.textSubject = new System.Windows.Forms.TextBox();
            this.textTemplate = new System.Windows.Forms.TextBox();
            this.textServer = new System.Windows.Forms.TextBox();
            this.numericPort = new System.Windows.Forms.NumericUpDown();
            this.textAddress = new System.Windows.Forms.TextBox();
            this.textUsername = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.checkSSL = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tabMail.SuspendLayout();
            this.tabMessage.SuspendLayout();
            this.tabServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPort)).BeginInit();
            this.SuspendLayout();
            // 
            // tabMail
            // 
            this.tabMail.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMail.Controls.Add(this.tabMessage);
            this.tabMail.Controls.Add(this.tabServer);
            this.tabMail.Location = new System.Drawing.Point(3, 3);
            this.tabMail.Name = "tabMail";
            this.tabMail.Size = new System.Drawing.Size(278, 180);
            // 
            // tabMessage
            // 
            this.tabMessage.Controls.Add(this.label1);
            this.tabMessage.Controls.Add(this.textFrom);
            this.tabMessage.Controls.Add(this.label2);
            this.tabMessage.Controls.Add(this.textTo);
            this.tabMessage.Controls.Add(this.label3);
            this.tabMessage.Controls.Add(this.textSubject);
            this.tabMessage.Controls.Add(this.label4);
            this.tabMessage.Controls.Add(this.textTemplate);
            this.tabMessage.Location = new System.Drawing.Point(4, 22);
            this.tabMessage.Name = "tabMessage";
            this.tabMessage.Padding = new System.Windows.Forms.Padding(3);
            this.tabMessage.Size = new System.Drawing.Size(270, 154);
            this.tabMessage.Text = "Message";
            this.tabMessage.UseVisualStyleBackColor = true;
            // 
            // tabServer
            // 
            this.tabServer.Controls.Add(this.label5);
            this.tabServer.Controls.Add(this.textServer);
            this.tabServer.Controls.Add(this.numericPort);
            this.tabServer.Controls.Add(this.label6);
            this.tabServer.Controls.Add(this.textAddress);
            this.tabServer.Controls.Add(this.label7);
            this.tabServer.Controls.Add(this.textUsername);
            this.tabServer.Controls.Add(this.label8);
            this.tabServer.Controls.Add(this.textPassword);
            this.tabServer.Controls.Add(this.checkSSL);
            this.tabServer.Location = new System.Drawing.Point(4, 22);
            this.tabServer.Name = "tabServer";
            this.tabServer.Padding = new System.Windows.Forms.Padding(3);
            this.tabServer.Size = new System.Drawing.Size(270, 154);
            this.tabServer.Text = "Server";
            this.tabServer.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 13);
            this.label1.Text = "From:";
            // 
            // textFrom
            // 
            this.textFrom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textFrom.Location = new System.Drawing.Point(57, 11);
            this.textFrom.Name = "textFrom";
            this.textFrom.Size = new System.Drawing.Size(207, 20);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 39);
            this.label2.Text = "To:";
            // 
            // textTo
            // 
            this.textTo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textTo.Location = new System.Drawing.Point(57, 37);
            this.textTo.Name = "textTo";
            this.textTo.Size = new System.Drawing.Size(207, 20);
            this.textTo.Validating += new System.ComponentModel.CancelEventHandler(this.textTo_Validating);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 65);
            this.label3.Text = "Subject:";
            // 
            // textSubject
            // 
            this.textSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textSubject.Location = new System.Drawing.Point(57, 63);
            this.textSubject.Name = "textSubject";
            this.textSubject.Size = new System.Drawing.Size(207, 20);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 91);
            this.label4.Text = "Body:";
            // 
            // textTemplate
            // 
            this.textTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textTemplate.Location = new System.Drawing.Point(57, 89);
            this.textTemplate.Multiline = true;
            this.textTemplate.Name = "textTemplate";
            this.textTemplate.Size = new System.Drawing.Size(207, 58);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 13);
            this.label5.Text = "Server:";
            // 
            // textServer
            // 
            this.textServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textServer.Location = new System.Drawing.Point(57, 11);
            this.textServer.Name = "textServer";
            this.textServer.Size = new System.Drawing.Size(147, 20);
            this.textServer.Validating += new System.ComponentModel.CancelEventHandler(this.textServer_Validating);
            // 
            // numericPort
            // 
            this.numericPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericPort.Location = new System.Drawing.Point(209, 11);
            this.numericPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numericPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericPort.Name = "numericPort";
            this.numericPort.Size = new System.Drawing.Size(55, 20);
            this.numericPort.Value = new decimal(new int[] { 25, 0, 0, 0 });
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 39);
            this.label6.Text = "Address:";
            // 
            // textAddress
            // 
            this.textAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textAddress.Location = new System.Drawing.Point(57, 37);
            this.textAddress.Name = "textAddress";
            this.textAddress.Size = new System.Drawing.Size(207, 20);
            this.textAddress.Validating += new System.ComponentModel.CancelEventHandler(this.textAddress_Validating);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 65);
            this.label7.Text = "User:";
            // 
            // textUsername
            // 
            this.textUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textUsername.Location = new System.Drawing.Point(57, 63);
            this.textUsername.Name = "textUsername";
            this.textUsername.Size = new System.Drawing.Size(207, 20);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 91);
            this.label8.Text = "Pass:";
            // 
            // textPassword
            // 
            this.textPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPassword.Location = new System.Drawing.Point(57, 89);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(207, 20);
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // checkSSL
            // 
            this.checkSSL.AutoSize = true;
            this.checkSSL.Location = new System.Drawing.Point(57, 115);
            this.checkSSL.Name = "checkSSL";
            this.checkSSL.Text = "Use SSL";
            this.checkSSL.UseVisualStyleBackColor = true;
            // 
            // Mail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabMail);
            this.Size = new System.Drawing.Size(284, 186);
            this.tabMail.ResumeLayout(false);
            this.tabMessage.ResumeLayout(false);
            this.tabMessage.PerformLayout();
            this.tabServer.ResumeLayout(false);
            this.tabServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPort)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
