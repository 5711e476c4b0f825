using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Notifiers
{
    /// <summary>
    /// Notifier that calls a web address with the payload template filled for the triggering
    /// station. GET sends the payload as the query string, the other methods as the body.
    /// </summary>
    public class WebScripting : Notifier
    {
        /// <summary>
        /// Indexed by WebNotifierData.method.
        /// </summary>
        private static readonly string[] methods = { "GET", "POST", "PUT" };
        private WebNotifierData webData;

        private System.Windows.Forms.TabControl tabWebScripting;
        private System.Windows.Forms.TabPage tabScriptSettings;
        private System.Windows.Forms.TabPage tabSecurity;
        private System.Windows.Forms.TextBox textAddress;
        private System.Windows.Forms.ComboBox comboMethod;
        private System.Windows.Forms.TextBox textContentType;
        private System.Windows.Forms.TextBox textPayload;
        private System.Windows.Forms.TextBox textUser;
        private System.Windows.Forms.TextBox textPass;
        private System.Windows.Forms.CheckBox checkTLS12;
        private System.Windows.Forms.CheckBox checkDisableSSLVerification;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;

        public WebScripting() : base()
        {
            InitializeComponent();
            this.comboMethod.SelectedIndex = 0;
        }

        public override string Type { get { return "Web Scripting"; } }

        //Public functions
        public WebNotifierData GetData()
        {
            WebNotifierData data;
            lock (NotifierLock)
            {
                data = webData;
            }

            AddStationGuids(data.stationGuid);

            return data;
        }

        public void SetData(WebNotifierData notifierData)
        {
            lock (NotifierLock)
            {
                this.webData = notifierData;

                this.conditions = this.webData.conditions;
                this.suppressDuplicates = this.webData.suppressDuplicates;
                this.textAddress.Text = this.webData.address;
                this.comboMethod.SelectedIndex = this.webData.method;
                this.textContentType.Text = this.webData.contentType;
                this.textPayload.Text = this.webData.payload;
                this.textUser.Text = this.webData.user;
                this.textPass.Text = this.webData.pass;
                this.checkTLS12.Checked = this.webData.cipherTLS12;
                this.checkDisableSSLVerification.Checked = this.webData.disableSSLVerification;
            }
        }

        //Handler
        public override void Process(Station station, Conditions cond)
        {
            WebNotifierData data;
            lock (NotifierLock)
            {
                lastTrigger = DateTime.Now;
                data = this.webData;
            }

            string payload = new Templatizer(station, data.payload);

            try
            {
                string method = methods[data.method];
                if (data.cipherTLS12)
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                using (var client = new Client { NoVerify = data.disableSSLVerification, Method = method })
                {
                    if (!string.IsNullOrEmpty(data.user))
                        client.Credentials = new NetworkCredential(data.user, data.pass);
                    if (method == "GET")
                    {
                        client.DownloadString(payload.Length > 0 ? data.address + (data.address.Contains("?") ? "&" : "?") + payload : data.address);
                    }
                    else
                    {
                        client.Headers[HttpRequestHeader.ContentType] = data.contentType;
                        client.UploadString(data.address, method, payload);
                    }
                }
                // An error status from the server throws a WebException, so reaching here means
                // the call was accepted.
                Status = method + " Success";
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
                webData = new WebNotifierData
                {
                    Type = this.Type,
                    conditions = this.conditions,
                    stationGuid = new List<Guid>(),
                    suppressDuplicates = this.suppressDuplicates,
                    address = this.textAddress.Text,
                    method = this.comboMethod.SelectedIndex,
                    contentType = this.textContentType.Text,
                    payload = this.textPayload.Text,
                    user = this.textUser.Text,
                    pass = this.textPass.Text,
                    cipherTLS12 = this.checkTLS12.Checked,
                    disableSSLVerification = this.checkDisableSSLVerification.Checked
                };
            }
            base.Save();
        }

        /// <summary>
        /// The project's web client, with certificate checks turned off for its own requests only.
        /// </summary>
        private class Client : WebClientEx
        {
            public bool NoVerify;

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = (HttpWebRequest)base.GetWebRequest(address);
                if (NoVerify)
                    request.ServerCertificateValidationCallback = (s, c, ch, p) => true;
                return request;
            }
        }

        #region Events
        /// <summary>
        /// Reloads the controls from the last saved data, so edits not saved through Save are
        /// dropped.
        /// </summary>
        public override void OnEditorClosing()
        {
            SetData(webData);
            base.OnEditorClosing();
        }
        #endregion
        #region Validation
        private void textAddress_Validating(object sender, CancelEventArgs e)
        {
            if (!Uri.IsWellFormedUriString(textAddress.Text, UriKind.Absolute))
            {
                errorValidation.SetError(label1, "Must provide a valid web address.");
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
            this.tabWebScripting = new System.Windows.Forms.TabControl();
            this.tabScriptSettings = new System.Windows.Forms.TabPage();
            this.tabSecurity = new System.Windows.Forms.TabPage();
            this.textAddress = new System.Windows.Forms.TextBox();
            this.comboMethod = new System.Windows.Forms.ComboBox();
            this.textContentType = new System.Windows.Forms.TextBox();
            this.textPayload = new System.Windows.Forms.TextBox();
            this.textUser = new System.Windows.Forms.TextBox();
            this.textPass = new System.Windows.Forms.TextBox();
            this.checkTLS12 = new System.Windows.Forms.CheckBox();
            this.checkDisableSSLVerification = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tabWebScripting.SuspendLayout();
            this.tabScriptSettings.SuspendLayout();
            this.tabSecurity.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabWebScripting
            // 
            this.tabWebScripting.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabWebScripting.Controls.Add(this.tabScriptSettings);
            this.tabWebScripting.Controls.Add(this.tabSecurity);
            this.tabWebScripting.Location = new System.Drawing.Point(3, 3);
            this.tabWebScripting.Name = "tabWebScripting";
            this.tabWebScripting.Size = new System.Drawing.Size(278, 180);
            // 
            // tabScriptSettings
            // 
            this.tabScriptSettings.Controls.Add(this.label1);
            this.tabScriptSettings.Controls.Add(this.textAddress);
            this.tabScriptSettings.Controls.Add(this.label2);
            this.tabScriptSettings.Controls.Add(this.comboMethod);
            this.tabScriptSettings.Controls.Add(this.label3);
            this.tabScriptSettings.Controls.Add(this.textContentType);
            this.tabScriptSettings.Controls.Add(this.label4);
            this.tabScriptSettings.Controls.Add(this.textPayload);
            this.tabScriptSettings.Name = "tabScriptSettings";
            this.tabScriptSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabScriptSettings.Text = "Script Settings";
            this.tabScriptSettings.UseVisualStyleBackColor = true;
            // 
            // tabSecurity
            // 
            this.tabSecurity.Controls.Add(this.label5);
            this.tabSecurity.Controls.Add(this.textUser);
            this.tabSecurity.Controls.Add(this.label6);
            this.tabSecurity.Controls.Add(this.textPass);
            this.tabSecurity.Controls.Add(this.checkTLS12);
            this.tabSecurity.Controls.Add(this.checkDisableSSLVerification);
            this.tabSecurity.Name = "tabSecurity";
            this.tabSecurity.Padding = new System.Windows.Forms.Padding(3);
            this.tabSecurity.Text = "Security";
            this.tabSecurity.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 13);
            this.label1.Text = "Address:";
            // 
            // textAddress
            // 
            this.textAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textAddress.Location = new System.Drawing.Point(57, 11);
            this.textAddress.Name = "textAddress";
            this.textAddress.Size = new System.Drawing.Size(207, 20);
            this.textAddress.Validating += new System.ComponentModel.CancelEventHandler(this.textAddress_Validating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 40);
            this.label2.Text = "Method:";
            // 
            // comboMethod
            // 
            this.comboMethod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMethod.Items.AddRange(methods);
            this.comboMethod.Location = new System.Drawing.Point(57, 37);
            this.comboMethod.Name = "comboMethod";
            this.comboMethod.Size = new System.Drawing.Size(207, 21);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 66);
            this.label3.Text = "Type:";
            // 
            // textContentType
            // 
            this.textContentType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textContentType.Location = new System.Drawing.Point(57, 64);
            this.textContentType.Name = "textContentType";
            this.textContentType.Size = new System.Drawing.Size(207, 20);
            this.textContentType.Text = "application/x-www-form-urlencoded";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 93);
            this.label4.Text = "Payload:";
            // 
            // textPayload
            // 
            this.textPayload.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPayload.Location = new System.Drawing.Point(57, 90);
            this.textPayload.Multiline = true;
            this.textPayload.Name = "textPayload";
            this.textPayload.Size = new System.Drawing.Size(207, 58);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 13);
            this.label5.Text = "User:";
            // 
            // textUser
            // 
            this.textUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textUser.Location = new System.Drawing.Point(57, 11);
            this.textUser.Name = "textUser";
            this.textUser.Size = new System.Drawing.Size(207, 20);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 39);
            this.label6.Text = "Pass:";
            // 
            // textPass
            // 
            this.textPass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPass.Location = new System.Drawing.Point(57, 37);
            this.textPass.Name = "textPass";
            this.textPass.Size = new System.Drawing.Size(207, 20);
            this.textPass.UseSystemPasswordChar = true;
            // 
            // checkTLS12
            // 
            this.checkTLS12.AutoSize = true;
            this.checkTLS12.Location = new System.Drawing.Point(57, 63);
            this.checkTLS12.Name = "checkTLS12";
            this.checkTLS12.Text = "Use TLS 1.2";
            this.checkTLS12.UseVisualStyleBackColor = true;
            // 
            // checkDisableSSLVerification
            // 
            this.checkDisableSSLVerification.AutoSize = true;
            this.checkDisableSSLVerification.Location = new System.Drawing.Point(57, 86);
            this.checkDisableSSLVerification.Name = "checkDisableSSLVerification";
            this.checkDisableSSLVerification.Text = "Disable SSL Verification";
            this.checkDisableSSLVerification.UseVisualStyleBackColor = true;
            // 
            // WebScripting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabWebScripting);
            this.Size = new System.Drawing.Size(284, 186);
            this.tabWebScripting.ResumeLayout(false);
            this.tabScriptSettings.ResumeLayout(false);
            this.tabScriptSettings.PerformLayout();
            this.tabSecurity.ResumeLayout(false);
            this.tabSecurity.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
