using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;
using FluentFTP;
using Renci.SshNet;

namespace BrileDor.Notifiers
{
    /// <summary>
    /// Notifier that sends the listed files, such as a File Composer's output, to the address.
    /// File copies them into a folder. FTP, FTPS (explicit TLS) and SFTP take the address as
    /// host[:port][/folder], the folder relative to the login folder.
    /// </summary>
    public class FileTransports : Notifier
    {
        private FileNotifierData fileData;

        private System.Windows.Forms.TabControl tabFileTransports;
        private System.Windows.Forms.TabPage tabFiles;
        private System.Windows.Forms.TabPage tabDestination;
        private System.Windows.Forms.ListBox listFiles;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.ComboBox comboProtocol;
        private System.Windows.Forms.TextBox textAddress;
        private System.Windows.Forms.TextBox textUser;
        private System.Windows.Forms.TextBox textPass;
        private System.Windows.Forms.TextBox textKeyPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;

        public FileTransports() : base()
        {
            InitializeComponent();
            this.comboProtocol.SelectedItem = "FTP";
        }

        public override string Type { get { return "File Transports"; } }

        //Public functions
        public FileNotifierData GetData()
        {
            FileNotifierData data;
            lock (NotifierLock)
            {
                data = fileData;
            }

            AddStationGuids(data.stationGuid);

            return data;
        }

        public void SetData(FileNotifierData notifierData)
        {
            lock (NotifierLock)
            {
                this.fileData = notifierData;

                this.conditions = this.fileData.conditions;
                this.suppressDuplicates = this.fileData.suppressDuplicates;
                this.listFiles.Items.Clear();
                if (this.fileData.fileList != null)
                    this.listFiles.Items.AddRange(this.fileData.fileList.ToArray());
                this.comboProtocol.SelectedItem = this.fileData.protocol;
                this.textAddress.Text = this.fileData.address;
                this.textUser.Text = this.fileData.user;
                this.textPass.Text = this.fileData.pass;
                this.textKeyPath.Text = this.fileData.keyPath;
            }
        }

        //Handler
        public override void Process(Station station, Conditions cond)
        {
            FileNotifierData data;
            lock (NotifierLock)
            {
                lastTrigger = DateTime.Now;
                data = this.fileData;
            }

            try
            {
                if (data.protocol == "File")
                {
                    foreach (string file in data.fileList)
                        File.Copy(file, Path.Combine(data.address, Path.GetFileName(file)), true);
                    Status = "Copy Success";
                    State = NotifierState.Success;
                    return;
                }

                var uri = new Uri(data.address.Contains("://") ? data.address : "ftp://" + data.address);
                int port = uri.IsDefaultPort ? (data.protocol == "SFTP" ? 22 : 21) : uri.Port;
                string folder = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
                if (folder.Length > 0)
                    folder += "/";

                if (data.protocol == "SFTP")
                {
                    // The key, when given, is tried first and the password after it.
                    var methods = new List<AuthenticationMethod> { new PasswordAuthenticationMethod(data.user, data.pass) };
                    if (!string.IsNullOrEmpty(data.keyPath))
                        methods.Insert(0, new PrivateKeyAuthenticationMethod(data.user, new PrivateKeyFile(data.keyPath)));
                    using (var sftp = new SftpClient(new ConnectionInfo(uri.Host, port, data.user, methods.ToArray())))
                    {
                        sftp.Connect();
                        foreach (string file in data.fileList)
                            using (var stream = File.OpenRead(file))
                                sftp.UploadFile(stream, folder + Path.GetFileName(file));
                    }
                }
                else if (data.protocol == "FTP" || data.protocol == "FTPS")
                {
                    using (var ftp = new FtpClient(uri.Host, data.user, data.pass, port))
                    {
                        if (data.protocol == "FTPS")
                            ftp.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                        ftp.Connect();
                        foreach (string file in data.fileList)
                            if (ftp.UploadFile(file, folder + Path.GetFileName(file), FtpRemoteExists.Overwrite, true) != FtpStatus.Success)
                                throw new InvalidOperationException("Failed uploading " + file);
                    }
                }
                else
                {
                    Status = "Error: Invalid Protocol";
                    State = NotifierState.Failure;
                    return;
                }
                Status = "Upload Success";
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
                fileData = new FileNotifierData
                {
                    Type = this.Type,
                    conditions = this.conditions,
                    stationGuid = new List<Guid>(),
                    suppressDuplicates = this.suppressDuplicates,
                    fileList = this.listFiles.Items.Cast<string>().ToList(),
                    protocol = this.comboProtocol.Text,
                    address = this.textAddress.Text,
                    user = this.textUser.Text,
                    pass = this.textPass.Text,
                    keyPath = this.textKeyPath.Text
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
            SetData(fileData);
            base.OnEditorClosing();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = "Select Files";
                ofd.Multiselect = true;
                if (ofd.ShowDialog() == DialogResult.OK)
                    listFiles.Items.AddRange(ofd.FileNames);
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            while (listFiles.SelectedItems.Count > 0)
                listFiles.Items.Remove(listFiles.SelectedItems[0]);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = "Select Key File";
                if (ofd.ShowDialog() == DialogResult.OK)
                    textKeyPath.Text = ofd.FileName;
            }
        }
        #endregion
        #region Validation
        private void listFiles_Validating(object sender, CancelEventArgs e)
        {
            if (listFiles.Items.Count < 1)
            {
                errorValidation.SetError(buttonAdd, "Must provide at least one file.");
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
                errorValidation.SetError(label2, "Must provide an address.");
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
            this.tabFileTransports = new System.Windows.Forms.TabControl();
            this.tabFiles = new System.Windows.Forms.TabPage();
            this.tabDestination = new System.Windows.Forms.TabPage();
            this.listFiles = new System.Windows.Forms.ListBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.comboProtocol = new System.Windows.Forms.ComboBox();
            this.textAddress = new System.Windows.Forms.TextBox();
            this.textUser = new System.Windows.Forms.TextBox();
            this.textPass = new System.Windows.Forms.TextBox();
            this.textKeyPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tabFileTransports.SuspendLayout();
            this.tabFiles.SuspendLayout();
            this.tabDestination.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFileTransports
            // 
            this.tabFileTransports.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabFileTransports.Controls.Add(this.tabFiles);
            this.tabFileTransports.Controls.Add(this.tabDestination);
            this.tabFileTransports.Location = new System.Drawing.Point(3, 3);
            this.tabFileTransports.Name = "tabFileTransports";
            this.tabFileTransports.Size = new System.Drawing.Size(278, 180);
            // 
            // tabFiles
            // 
            this.tabFiles.Controls.Add(this.listFiles);
            this.tabFiles.Controls.Add(this.buttonAdd);
            this.tabFiles.Controls.Add(this.buttonRemove);
            this.tabFiles.Location = new System.Drawing.Point(4, 22);
            this.tabFiles.Name = "tabFiles";
            this.tabFiles.Padding = new System.Windows.Forms.Padding(3);
            this.tabFiles.Size = new System.Drawing.Size(270, 154);
            this.tabFiles.Text = "Files";
            this.tabFiles.UseVisualStyleBackColor = true;
            // 
            // tabDestination
            // 
            this.tabDestination.Controls.Add(this.label1);
            this.tabDestination.Controls.Add(this.comboProtocol);
            this.tabDestination.Controls.Add(this.label2);
            this.tabDestination.Controls.Add(this.textAddress);
            this.tabDestination.Controls.Add(this.label3);
            this.tabDestination.Controls.Add(this.textUser);
            this.tabDestination.Controls.Add(this.label4);
            this.tabDestination.Controls.Add(this.textPass);
            this.tabDestination.Controls.Add(this.label5);
            this.tabDestination.Controls.Add(this.textKeyPath);
            this.tabDestination.Controls.Add(this.buttonBrowse);
            this.tabDestination.Location = new System.Drawing.Point(4, 22);
            this.tabDestination.Name = "tabDestination";
            this.tabDestination.Padding = new System.Windows.Forms.Padding(3);
            this.tabDestination.Size = new System.Drawing.Size(270, 154);
            this.tabDestination.Text = "Destination";
            this.tabDestination.UseVisualStyleBackColor = true;
            // 
            // listFiles
            // 
            this.listFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listFiles.HorizontalScrollbar = true;
            this.listFiles.Location = new System.Drawing.Point(6, 6);
            this.listFiles.Name = "listFiles";
            this.listFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listFiles.Size = new System.Drawing.Size(202, 141);
            this.listFiles.Validating += new System.ComponentModel.CancelEventHandler(this.listFiles_Validating);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdd.Location = new System.Drawing.Point(213, 6);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(50, 23);
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemove.Location = new System.Drawing.Point(213, 35);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(50, 23);
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 13);
            this.label1.Text = "Protocol:";
            // 
            // comboProtocol
            // 
            this.comboProtocol.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboProtocol.Items.AddRange(new object[] {
            "File",
            "FTP",
            "FTPS",
            "SFTP"});
            this.comboProtocol.Location = new System.Drawing.Point(57, 10);
            this.comboProtocol.Name = "comboProtocol";
            this.comboProtocol.Size = new System.Drawing.Size(207, 21);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 40);
            this.label2.Text = "Address:";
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
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 66);
            this.label3.Text = "User:";
            // 
            // textUser
            // 
            this.textUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textUser.Location = new System.Drawing.Point(57, 63);
            this.textUser.Name = "textUser";
            this.textUser.Size = new System.Drawing.Size(207, 20);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 92);
            this.label4.Text = "Pass:";
            // 
            // textPass
            // 
            this.textPass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPass.Location = new System.Drawing.Point(57, 89);
            this.textPass.Name = "textPass";
            this.textPass.Size = new System.Drawing.Size(207, 20);
            this.textPass.UseSystemPasswordChar = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 118);
            this.label5.Text = "Key:";
            // 
            // textKeyPath
            // 
            this.textKeyPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textKeyPath.Location = new System.Drawing.Point(57, 115);
            this.textKeyPath.Name = "textKeyPath";
            this.textKeyPath.Size = new System.Drawing.Size(152, 20);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Location = new System.Drawing.Point(213, 114);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(50, 21);
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // FileTransports
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabFileTransports);
            this.Size = new System.Drawing.Size(284, 186);
            this.tabFileTransports.ResumeLayout(false);
            this.tabFiles.ResumeLayout(false);
            this.tabDestination.ResumeLayout(false);
            this.tabDestination.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
