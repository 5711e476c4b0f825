/*
 * Moves connection settings between a property page's controls and a settings collection passed to
 * the constructor. The constructor copies each stored value into its control, and OnApply writes
 * the control values back under the same keys. The CheckedChanged handlers keep dependent inputs
 * enabled only when their controlling radio button or checkbox allows it, using paired Enable and
 * Disable helpers. InitializeComponent must run before any control is touched, and the handlers it
 * wires also fire while the constructor sets the initial check states.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector.Network;
using BrileDor.Properties;

namespace BrileDor.UI.Options
{
	public class ConnectionOptionsPage : PropertyPage
	{
		/// <summary>
		/// Read by the constructor and written by OnApply under the same keys, so applying changes
		/// the caller's collection.
		/// </summary>
		readonly SettingsPropertyValueCollection instSettings;

		private IContainer components;
        private GroupBox ProxySection;
        /// <summary>
        /// The three proxy radio buttons share ProxySection, so checking one unchecks the others
        /// and raises CheckedChanged on both.
        /// </summary>
        private RadioButton manualProxy;
        private RadioButton systemProxy;
        private RadioButton noProxy;
        private Label socksPortLabel;
        private Label httpProxyPortLabel;
        private Label socksProxyLabel;
        private NumericUpDown socksPort;
        private CheckBox useSystemHttpForStreaming;
        private NumericUpDown httpProxyPort;
        private TextBox socksHost;
        private TextBox httpProxyHost;
        private Label httpProxyLabel;
        private CheckBox useHttpForStreaming;
        private GroupBox TImeoutSection;
        private Label label2;
        private NumericUpDown ConnectionTimeout;
        private Label ConnectionTimeoutLabel;
        private GroupBox pingBeforeTest;
        private Label pingIPsLabel;
        private TextBox pingIPs;
        private CheckBox cancelCheckIfAllPingsFail;

        public ConnectionOptionsPage(SettingsPropertyValueCollection settings)
		{
			instSettings = settings;
			InitializeComponent();

			// The cast throws InvalidCastException if the stored value is not a ProxySelection,
			// and a value matching none of the three branches leaves every radio button unchecked.
			var instProxy = (ProxySelection)instSettings["proxySelection"].PropertyValue;
			if (instProxy == ProxySelection.None)
			{
				noProxy.Checked = true;

			}
			else if (instProxy == ProxySelection.System)
			{
				systemProxy.Checked = true;
			}
			else if (instProxy == ProxySelection.Manual)
			{
				manualProxy.Checked = true;
				EnableManualProxySettings();
			}

			// systemProxy_CheckedChanged only runs when the state changes, so when None is loaded
			// this line is what disables the checkbox.
			useSystemHttpForStreaming.Enabled = systemProxy.Checked;
			useSystemHttpForStreaming.Checked = (bool)instSettings["proxyStreamsThroughSystem"].PropertyValue;
			httpProxyHost.Text = (string)instSettings["httpProxyHost"].PropertyValue;
			// NumericUpDown throws ArgumentOutOfRangeException if the stored decimal is outside
			// the designer range of 0 to 65535.
			httpProxyPort.Value = (decimal)instSettings["httpProxyPort"].PropertyValue;
			// Assigned after the manual inputs were enabled, so useHttpForStreaming_CheckedChanged
			// can then disable the SOCKS inputs when the stored value is true.
			useHttpForStreaming.Checked = (bool)instSettings["proxyStreamsThroughHttp"].PropertyValue;

			cancelCheckIfAllPingsFail.Checked = (bool)instSettings["cancelOnPingFailure"].PropertyValue;
			pingIPs.Text = (string)instSettings["pingIPs"].PropertyValue;
			// Both branches are called because setting Checked to false on an already unchecked
			// box raises no event, and pingIPs starts out enabled.
			if(cancelCheckIfAllPingsFail.Checked) {
				EnablePingIPsInput();
			} else {
				DisablePingIPsInput();
			}

			// Stored as double, shown as decimal; for example 30.0 becomes 30m, while a value
			// above the default NumericUpDown maximum of 100 throws.
			ConnectionTimeout.Value = Convert.ToDecimal((double)instSettings["connectTimeout"].PropertyValue);
		}

		public override string Text
		{
			get { return "Connection"; }
		}

		public override Image Image
		{
			get { return Resources.options_connection; }
		}

		/// <summary>
		/// Always returns true, and if no radio button is checked proxySelection keeps its previous
		/// value.
		/// </summary>
		public override bool OnApply()
		{
			if (noProxy.Checked)
				instSettings["proxySelection"].PropertyValue = ProxySelection.None;
			else if (systemProxy.Checked)
				instSettings["proxySelection"].PropertyValue = ProxySelection.System;
			else if (manualProxy.Checked)
				instSettings["proxySelection"].PropertyValue = ProxySelection.Manual;

			instSettings["proxyStreamsThroughSystem"].PropertyValue = useSystemHttpForStreaming.Checked;
			instSettings["httpProxyHost"].PropertyValue = httpProxyHost.Text;
			instSettings["httpProxyPort"].PropertyValue = httpProxyPort.Value;
			instSettings["proxyStreamsThroughHttp"].PropertyValue = useHttpForStreaming.Checked;

			instSettings["cancelOnPingFailure"].PropertyValue = cancelCheckIfAllPingsFail.Checked;
			instSettings["pingIPs"].PropertyValue = pingIPs.Text;

			// Converted back to double to match the cast the constructor uses when the page is
			// built again.
			instSettings["connectTimeout"].PropertyValue = Convert.ToDouble(ConnectionTimeout.Value);

			return true;
		}

        private void systemProxy_CheckedChanged(object sender, EventArgs e)
        {
            useSystemHttpForStreaming.Enabled = systemProxy.Checked;
        }

        private void manualProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (manualProxy.Checked)
                EnableManualProxySettings();
            else
                DisableManualProxySettings();
        }

        private void useHttpForStreaming_CheckedChanged(object sender, EventArgs e)
        {
            if (useHttpForStreaming.Checked)
                DisableSocksProxySettings();
            else
                EnableSocksProxySettings();
        }

        private void EnableManualProxySettings()
        {
            httpProxyLabel.Enabled = true;
            httpProxyHost.Enabled = true;
            httpProxyPortLabel.Enabled = true;
            httpProxyPort.Enabled = true;
            useHttpForStreaming.Enabled = true;
            // Streaming through the HTTP proxy keeps the SOCKS inputs unavailable.
            if (!useHttpForStreaming.Checked)
                EnableSocksProxySettings();
        }

        /// <summary>
        /// The SOCKS controls are hidden by the designer, so these helpers change only their
        /// enabled state.
        /// </summary>
        private void EnableSocksProxySettings()
        {
            socksProxyLabel.Enabled = true;
            socksHost.Enabled = true;
            socksPortLabel.Enabled = true;
            socksPort.Enabled = true;
        }

        private void DisableManualProxySettings()
        {
            httpProxyLabel.Enabled = false;
            httpProxyHost.Enabled = false;
            httpProxyPortLabel.Enabled = false;
            httpProxyPort.Enabled = false;
            useHttpForStreaming.Enabled = false;
            // Leaving manual mode also disables the SOCKS inputs, whatever useHttpForStreaming
            // holds.
            DisableSocksProxySettings();
        }

        private void DisableSocksProxySettings()
        {
            socksProxyLabel.Enabled = false;
            socksHost.Enabled = false;
            socksPortLabel.Enabled = false;
            socksPort.Enabled = false;
        }

        private void cancelCheckIfAllPingsFail_CheckedChanged(object sender, EventArgs e)
        {
            if(cancelCheckIfAllPingsFail.Checked) {
                EnablePingIPsInput();
            } else  {
                DisablePingIPsInput();
            }
        }

        private void DisablePingIPsInput()
        {
            pingIPsLabel.Enabled = false;
            pingIPs.Enabled = false;
        }

        private void EnablePingIPsInput()
        {
            pingIPsLabel.Enabled = true;
            pingIPs.Enabled = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProxySection = new System.Windows.Forms.GroupBox();
            this.useHttpForStreaming = new System.Windows.Forms.CheckBox();
            this.socksPortLabel = new System.Windows.Forms.Label();
            this.useSystemHttpForStreaming = new System.Windows.Forms.CheckBox();
            this.httpProxyPortLabel = new System.Windows.Forms.Label();
            this.socksProxyLabel = new System.Windows.Forms.Label();
            this.socksPort = new System.Windows.Forms.NumericUpDown();
            this.httpProxyPort = new System.Windows.Forms.NumericUpDown();
            this.socksHost = new System.Windows.Forms.TextBox();
            this.httpProxyHost = new System.Windows.Forms.TextBox();
            this.httpProxyLabel = new System.Windows.Forms.Label();
            this.manualProxy = new System.Windows.Forms.RadioButton();
            this.systemProxy = new System.Windows.Forms.RadioButton();
            this.noProxy = new System.Windows.Forms.RadioButton();
            this.TImeoutSection = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ConnectionTimeout = new System.Windows.Forms.NumericUpDown();
            this.ConnectionTimeoutLabel = new System.Windows.Forms.Label();
            this.pingBeforeTest = new System.Windows.Forms.GroupBox();
            this.pingIPsLabel = new System.Windows.Forms.Label();
            this.pingIPs = new System.Windows.Forms.TextBox();
            this.cancelCheckIfAllPingsFail = new System.Windows.Forms.CheckBox();
            this.ProxySection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.socksPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpProxyPort)).BeginInit();
            this.TImeoutSection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionTimeout)).BeginInit();
            this.pingBeforeTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProxySection
            // 
            this.ProxySection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProxySection.Controls.Add(this.useHttpForStreaming);
            this.ProxySection.Controls.Add(this.socksPortLabel);
            this.ProxySection.Controls.Add(this.useSystemHttpForStreaming);
            this.ProxySection.Controls.Add(this.httpProxyPortLabel);
            this.ProxySection.Controls.Add(this.socksProxyLabel);
            this.ProxySection.Controls.Add(this.socksPort);
            this.ProxySection.Controls.Add(this.httpProxyPort);
            this.ProxySection.Controls.Add(this.socksHost);
            this.ProxySection.Controls.Add(this.httpProxyHost);
            this.ProxySection.Controls.Add(this.httpProxyLabel);
            this.ProxySection.Controls.Add(this.manualProxy);
            this.ProxySection.Controls.Add(this.systemProxy);
            this.ProxySection.Controls.Add(this.noProxy);
            this.ProxySection.Location = new System.Drawing.Point(4, 6);
            this.ProxySection.Margin = new System.Windows.Forms.Padding(6);
            this.ProxySection.Name = "ProxySection";
            this.ProxySection.Padding = new System.Windows.Forms.Padding(6);
            this.ProxySection.Size = new System.Drawing.Size(505, 301);
            this.ProxySection.TabIndex = 1;
            this.ProxySection.TabStop = false;
            this.ProxySection.Text = "Proxy Settings";
            // 
            // useHttpForStreaming
            // 
            this.useHttpForStreaming.AutoSize = true;
            this.useHttpForStreaming.Enabled = false;
            this.useHttpForStreaming.Location = new System.Drawing.Point(39, 221);
            this.useHttpForStreaming.Name = "useHttpForStreaming";
            this.useHttpForStreaming.Size = new System.Drawing.Size(313, 29);
            this.useHttpForStreaming.TabIndex = 18;
            this.useHttpForStreaming.Text = "Stream through HTTP Proxy";
            this.useHttpForStreaming.UseVisualStyleBackColor = true;
            this.useHttpForStreaming.CheckedChanged += new System.EventHandler(this.useHttpForStreaming_CheckedChanged);
            // 
            // socksPortLabel
            // 
            this.socksPortLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.socksPortLabel.AutoSize = true;
            this.socksPortLabel.Enabled = false;
            this.socksPortLabel.Location = new System.Drawing.Point(311, 258);
            this.socksPortLabel.Name = "socksPortLabel";
            this.socksPortLabel.Size = new System.Drawing.Size(57, 25);
            this.socksPortLabel.TabIndex = 17;
            this.socksPortLabel.Text = "Port:";
            this.socksPortLabel.Visible = false;
            // 
            // useSystemHttpForStreaming
            // 
            this.useSystemHttpForStreaming.AutoSize = true;
            this.useSystemHttpForStreaming.Location = new System.Drawing.Point(39, 103);
            this.useSystemHttpForStreaming.Name = "useSystemHttpForStreaming";
            this.useSystemHttpForStreaming.Size = new System.Drawing.Size(390, 29);
            this.useSystemHttpForStreaming.TabIndex = 13;
            this.useSystemHttpForStreaming.Text = "Stream through System HTTP Proxy";
            this.useSystemHttpForStreaming.UseVisualStyleBackColor = true;
            // 
            // httpProxyPortLabel
            // 
            this.httpProxyPortLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.httpProxyPortLabel.AutoSize = true;
            this.httpProxyPortLabel.Enabled = false;
            this.httpProxyPortLabel.Location = new System.Drawing.Point(311, 181);
            this.httpProxyPortLabel.Name = "httpProxyPortLabel";
            this.httpProxyPortLabel.Size = new System.Drawing.Size(57, 25);
            this.httpProxyPortLabel.TabIndex = 16;
            this.httpProxyPortLabel.Text = "Port:";
            // 
            // socksProxyLabel
            // 
            this.socksProxyLabel.AutoSize = true;
            this.socksProxyLabel.Enabled = false;
            this.socksProxyLabel.Location = new System.Drawing.Point(9, 258);
            this.socksProxyLabel.Name = "socksProxyLabel";
            this.socksProxyLabel.Size = new System.Drawing.Size(141, 25);
            this.socksProxyLabel.TabIndex = 15;
            this.socksProxyLabel.Text = "SOCKS Host:";
            this.socksProxyLabel.Visible = false;
            // 
            // socksPort
            // 
            this.socksPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.socksPort.Enabled = false;
            this.socksPort.Location = new System.Drawing.Point(374, 256);
            this.socksPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.socksPort.Name = "socksPort";
            this.socksPort.Size = new System.Drawing.Size(120, 31);
            this.socksPort.TabIndex = 14;
            this.socksPort.Value = new decimal(new int[] {
            1080,
            0,
            0,
            0});
            this.socksPort.Visible = false;
            // 
            // httpProxyPort
            // 
            this.httpProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.httpProxyPort.Enabled = false;
            this.httpProxyPort.Location = new System.Drawing.Point(374, 179);
            this.httpProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.httpProxyPort.Name = "httpProxyPort";
            this.httpProxyPort.Size = new System.Drawing.Size(120, 31);
            this.httpProxyPort.TabIndex = 12;
            this.httpProxyPort.Value = new decimal(new int[] {
            8888,
            0,
            0,
            0});
            // 
            // socksHost
            // 
            this.socksHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.socksHost.Enabled = false;
            this.socksHost.Location = new System.Drawing.Point(156, 256);
            this.socksHost.Name = "socksHost";
            this.socksHost.Size = new System.Drawing.Size(149, 31);
            this.socksHost.TabIndex = 11;
            this.socksHost.Text = "127.0.0.1";
            this.socksHost.Visible = false;
            // 
            // httpProxyHost
            // 
            this.httpProxyHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.httpProxyHost.Enabled = false;
            this.httpProxyHost.Location = new System.Drawing.Point(156, 178);
            this.httpProxyHost.Name = "httpProxyHost";
            this.httpProxyHost.Size = new System.Drawing.Size(149, 31);
            this.httpProxyHost.TabIndex = 10;
            this.httpProxyHost.Text = "127.0.0.1";
            // 
            // httpProxyLabel
            // 
            this.httpProxyLabel.AutoSize = true;
            this.httpProxyLabel.Enabled = false;
            this.httpProxyLabel.Location = new System.Drawing.Point(16, 181);
            this.httpProxyLabel.Name = "httpProxyLabel";
            this.httpProxyLabel.Size = new System.Drawing.Size(134, 25);
            this.httpProxyLabel.TabIndex = 9;
            this.httpProxyLabel.Text = "HTTP Proxy:";
            // 
            // manualProxy
            // 
            this.manualProxy.AutoSize = true;
            this.manualProxy.Location = new System.Drawing.Point(11, 137);
            this.manualProxy.Name = "manualProxy";
            this.manualProxy.Size = new System.Drawing.Size(175, 29);
            this.manualProxy.TabIndex = 8;
            this.manualProxy.TabStop = true;
            this.manualProxy.Text = "Manual Proxy";
            this.manualProxy.UseVisualStyleBackColor = true;
            this.manualProxy.CheckedChanged += new System.EventHandler(this.manualProxy_CheckedChanged);
            // 
            // systemProxy
            // 
            this.systemProxy.AutoSize = true;
            this.systemProxy.Location = new System.Drawing.Point(11, 68);
            this.systemProxy.Name = "systemProxy";
            this.systemProxy.Size = new System.Drawing.Size(303, 29);
            this.systemProxy.TabIndex = 7;
            this.systemProxy.TabStop = true;
            this.systemProxy.Text = "Use System Proxy Settings";
            this.systemProxy.UseVisualStyleBackColor = true;
            this.systemProxy.CheckedChanged += new System.EventHandler(this.systemProxy_CheckedChanged);
            // 
            // noProxy
            // 
            this.noProxy.AutoSize = true;
            this.noProxy.Location = new System.Drawing.Point(11, 33);
            this.noProxy.Name = "noProxy";
            this.noProxy.Size = new System.Drawing.Size(131, 29);
            this.noProxy.TabIndex = 6;
            this.noProxy.TabStop = true;
            this.noProxy.Text = "No Proxy";
            this.noProxy.UseVisualStyleBackColor = true;
            // 
            // TImeoutSection
            // 
            this.TImeoutSection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TImeoutSection.Controls.Add(this.label2);
            this.TImeoutSection.Controls.Add(this.ConnectionTimeout);
            this.TImeoutSection.Controls.Add(this.ConnectionTimeoutLabel);
            this.TImeoutSection.Location = new System.Drawing.Point(3, 469);
            this.TImeoutSection.Name = "TImeoutSection";
            this.TImeoutSection.Size = new System.Drawing.Size(505, 156);
            this.TImeoutSection.TabIndex = 2;
            this.TImeoutSection.TabStop = false;
            this.TImeoutSection.Text = "Timeout";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(320, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 25);
            this.label2.TabIndex = 2;
            this.label2.Text = "secs";
            // 
            // ConnectionTimeout
            // 
            this.ConnectionTimeout.Location = new System.Drawing.Point(222, 45);
            this.ConnectionTimeout.Name = "ConnectionTimeout";
            this.ConnectionTimeout.Size = new System.Drawing.Size(92, 31);
            this.ConnectionTimeout.TabIndex = 1;
            // 
            // ConnectionTimeoutLabel
            // 
            this.ConnectionTimeoutLabel.AutoSize = true;
            this.ConnectionTimeoutLabel.Location = new System.Drawing.Point(6, 47);
            this.ConnectionTimeoutLabel.Name = "ConnectionTimeoutLabel";
            this.ConnectionTimeoutLabel.Size = new System.Drawing.Size(210, 25);
            this.ConnectionTimeoutLabel.TabIndex = 0;
            this.ConnectionTimeoutLabel.Text = "Connection Timeout:";
            // 
            // pingBeforeTest
            // 
            this.pingBeforeTest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pingBeforeTest.Controls.Add(this.pingIPsLabel);
            this.pingBeforeTest.Controls.Add(this.pingIPs);
            this.pingBeforeTest.Controls.Add(this.cancelCheckIfAllPingsFail);
            this.pingBeforeTest.Location = new System.Drawing.Point(4, 316);
            this.pingBeforeTest.Name = "pingBeforeTest";
            this.pingBeforeTest.Size = new System.Drawing.Size(505, 147);
            this.pingBeforeTest.TabIndex = 3;
            this.pingBeforeTest.TabStop = false;
            this.pingBeforeTest.Text = "Ping Before Check";
            // 
            // pingIPsLabel
            // 
            this.pingIPsLabel.AutoSize = true;
            this.pingIPsLabel.Enabled = false;
            this.pingIPsLabel.Location = new System.Drawing.Point(6, 99);
            this.pingIPsLabel.Name = "pingIPsLabel";
            this.pingIPsLabel.Size = new System.Drawing.Size(97, 25);
            this.pingIPsLabel.TabIndex = 16;
            this.pingIPsLabel.Text = "Ping IPs:";
            // 
            // pingIPs
            // 
            this.pingIPs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pingIPs.Location = new System.Drawing.Point(109, 96);
            this.pingIPs.Name = "pingIPs";
            this.pingIPs.Size = new System.Drawing.Size(365, 31);
            this.pingIPs.TabIndex = 1;
            // 
            // cancelCheckIfAllPingsFail
            // 
            this.cancelCheckIfAllPingsFail.AutoSize = true;
            this.cancelCheckIfAllPingsFail.Location = new System.Drawing.Point(11, 46);
            this.cancelCheckIfAllPingsFail.Name = "cancelCheckIfAllPingsFail";
            this.cancelCheckIfAllPingsFail.Size = new System.Drawing.Size(311, 29);
            this.cancelCheckIfAllPingsFail.TabIndex = 0;
            this.cancelCheckIfAllPingsFail.Text = "Cancel check if all pings fail";
            this.cancelCheckIfAllPingsFail.UseVisualStyleBackColor = true;
            this.cancelCheckIfAllPingsFail.CheckedChanged += new System.EventHandler(this.cancelCheckIfAllPingsFail_CheckedChanged);
            // 
            // ConnectionOptionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pingBeforeTest);
            this.Controls.Add(this.TImeoutSection);
            this.Controls.Add(this.ProxySection);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "ConnectionOptionsPage";
            this.Size = new System.Drawing.Size(512, 628);
            this.ProxySection.ResumeLayout(false);
            this.ProxySection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.socksPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpProxyPort)).EndInit();
            this.TImeoutSection.ResumeLayout(false);
            this.TImeoutSection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionTimeout)).EndInit();
            this.pingBeforeTest.ResumeLayout(false);
            this.pingBeforeTest.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
