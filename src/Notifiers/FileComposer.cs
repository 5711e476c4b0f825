/*
 * A settings control that turns a template into a text line and writes it to a file each time
 * Process is called. SetData loads a ComposerNotifierData into the base fields and the editor
 * controls, and Save builds a new one from the controls. Process reads that snapshot under
 * NotifierLock and then uses it without holding the lock. A static list shared by every instance
 * maps each file name to a lock object, so writes to the same path from different notifiers are
 * serialized. The mode picks how the file is written: Append adds the line, Update rewrites the
 * header and the line, and Session truncates the file on first use and then appends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;

namespace BrileDor.Notifiers
{
    public class FileComposer : Notifier
    {

        /// <summary>
        /// Shared by every FileComposer instance. Entries are only ever added here, so a path's
        /// lock object lasts as long as the process.
        /// </summary>
        private static List<KeyValuePair<string, object>> fileLockList = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// Replaced as a whole object by SetData and Save under NotifierLock, so a reader that
        /// takes the reference under that lock sees one consistent set of settings.
        /// </summary>
        private ComposerNotifierData composerData;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabWebScripting;
        private System.Windows.Forms.TabPage tabScriptSettings;
        private System.Windows.Forms.TabPage tabFormatting;
        private System.Windows.Forms.TextBox textPayload;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textFile;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboMode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textHeader;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textEscapeSequence;
        private System.Windows.Forms.ComboBox comboEscapeMethod;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textEscapeSearch;
        private System.Windows.Forms.Label label5;

        public FileComposer() : base()
        {
            InitializeComponent();
            // Defaults that apply until SetData runs. comboEscapeMethod stays disabled until text
            // is typed into textEscapeSearch.
            this.comboMode.SelectedItem = "Append";
            this.comboEscapeMethod.SelectedItem = "Double";
        }

        public override string Type { get { return "File Composer"; } }

        //Public functions
        public ComposerNotifierData GetData()
        {
            ComposerNotifierData data;
            lock (NotifierLock)
            {
                data = composerData;
            }

            // Runs outside the lock and adds to the snapshot's own list, so the returned object
            // and the stored snapshot both gain the guids. For example, [A] with stations A and B
            // becomes [A, B].
            AddStationGuids(data.stationGuid);

            return data;
        }

        public void SetData(ComposerNotifierData notifierData)
        {
            lock (NotifierLock)
            {
                this.composerData = notifierData;

                this.conditions = this.composerData.conditions;
                this.suppressDuplicates = this.composerData.suppressDuplicates;
                this.textFile.Text = this.composerData.fileName;
                // comboMode is set by SelectedItem but comboEscapeMethod by Text. Setting
                // textEscapeSearch first raises TextChanged, which enables the method combo when
                // the search text is non-empty. Setting the method then raises
                // SelectedIndexChanged, which sets whether the sequence box is enabled.
                this.comboMode.SelectedItem = this.composerData.fileMode;
                this.textHeader.Text = this.composerData.header;
                this.textPayload.Text = this.composerData.payload;

                this.textEscapeSearch.Text = this.composerData.escapeSearch;
                this.comboEscapeMethod.Text = this.composerData.escapeMode;
                this.textEscapeSequence.Text = this.composerData.escapeSequence;
            }
        }

        //Handler
        public override void Process(Station station, Conditions cond)
        {
            ComposerNotifierData data;
            lock (NotifierLock)
            {
                // Set on every call, even one whose write later fails. The base LastTrigger
                // property measures elapsed time from this value.
                lastTrigger = DateTime.Now;
                // Later SetData or Save calls do not affect a Process run already in progress.
                data = this.composerData;
            }

            // Any escape mode other than "Double", including "Char Before", becomes Before.
            string compiled = new Templatizer(station, data.payload)
            {
                EscapeSearch = data.escapeSearch,
                EscapeMethod = data.escapeMode.Equals("Double") ? EscapeMode.Double : EscapeMode.Before,
                EscapeSequence = data.escapeSequence
            }.ToString();

            // Only the file work is inside the try. An exception thrown while building the line
            // above reaches the caller instead of setting Status.
            try
            {
                // When no entry matches, Find returns a default pair with a null key and null
                // value. That is why the result is compared with a new, empty pair. The list is
                // locked until a new path's lock is added and its file created, so notifiers on the
                // same new path share one lock and truncate it once.
                KeyValuePair<string, object> fileLock;
                lock (fileLockList)
                {
                    // Keys are matched with ordinal string equality, so paths that differ only in
                    // case or form get separate locks.
                    fileLock = fileLockList.Find(x => x.Key == data.fileName);
                    if (fileLock.Equals(new KeyValuePair<string, object>()))
                    {
                        // Create the lock.
                        fileLock = new KeyValuePair<string, object>(data.fileName, new object());
                        fileLockList.Add(fileLock);

                        // Runs only when the lock is first created for this path in the process.
                        // Session truncates the file then. Any mode creates a missing file with
                        // the header, but an existing Append or Update file is left alone here.
                        if ((data.fileMode.Equals("Session") ||
                             !File.Exists(data.fileName)))
                        {
                            // Locks are always taken in the order list first, then path. The path
                            // lock is taken again below only after the list lock is released.
                            lock (fileLock.Value)
                            {
                                using (var file = File.CreateText(data.fileName)
                                                  ?? throw new InvalidOperationException("Failed opening " + data.fileName))
                                {
                                    // An empty header writes nothing, so no blank first line
                                    // appears.
                                    if (data.header.Length > 0)
                                        file.WriteLine(data.header);
                                    file.Close();
                                }
                            }
                        }
                    }
                }

                // Held without the list lock, so notifiers writing to different paths do not block
                // each other.
                lock (fileLock.Value)
                {
                    // Session also appends here. For example, its first trigger leaves the header
                    // followed by one line, and each later trigger adds one line.
                    if ((data.fileMode.Equals("Append") ||
                         data.fileMode.Equals("Session")))
                    {
                        using (var file = File.AppendText(data.fileName)
                                          ?? throw new InvalidOperationException("Failed opening " + data.fileName))
                        {
                            file.WriteLine(compiled);
                            file.Close();
                        }
                        Status = "Append Success";
                        State = NotifierState.Success;
                    }
                    else if (data.fileMode.Equals("Update"))
                    {
                        // Rewrites the whole file on every trigger, so it holds only the header
                        // and the latest compiled text. On a path that was just created above, the
                        // file is written twice.
                        using (var file = File.CreateText(data.fileName)
                                          ?? throw new InvalidOperationException("Failed opening " + data.fileName))
                        {
                            if (data.header.Length > 0)
                                file.WriteLine(data.header);
                            file.WriteLine(compiled);
                            file.Close();
                        }
                        Status = "Update Success";
                        State = NotifierState.Success;
                    }
                    else
                    {
                        // Reached for any mode string outside the three names, for example an
                        // empty or unknown fileMode supplied through SetData.
                        Status = "Error: Invalid Mode";
                        State = NotifierState.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and its message becomes the visible Status.
                Logger.Write(ex);
                Status = ex.Message;
                State = NotifierState.Failure;
            }
        }

        public override void Save()
        {
            lock (NotifierLock)
            {
                // stationGuid starts empty and is filled later by GetData. The mode and escape
                // method are read from the combos' Text.
                composerData = new ComposerNotifierData
                {
                    Type = this.Type,
                    conditions = this.conditions,
                    stationGuid = new List<Guid>(),
                    suppressDuplicates = this.suppressDuplicates,
                    header = this.textHeader.Text,
                    payload = this.textPayload.Text,
                    fileName = this.textFile.Text,
                    fileMode = this.comboMode.Text,
                    escapeSearch = this.textEscapeSearch.Text,
                    escapeMode = this.comboEscapeMethod.Text,
                    escapeSequence = this.textEscapeSequence.Text
                };
            }
            // Notifier.Save has an empty body.
            base.Save();
        }
        
        private bool ValidateForm()
        {
            // ValidateChildren raises Validating on the child controls and returns false if any
            // handler sets Cancel.
            return this.ValidateChildren();
        }
        
        #region Events
        public override void OnEditorClosing()
        {
            // Reloads the controls from the last stored snapshot, which discards edits made since
            // the last Save, then clears IsEditing.
            SetData(composerData);
            base.OnEditorClosing();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog())
            {
                sfd.Title = "Select File";
                if (sfd.ShowDialog() == DialogResult.OK)
                    textFile.Text = sfd.FileName;
            }
        }
        
        private void textEscapeSearch_TextChanged(object sender, EventArgs e)
        {
            // This only enables the combo. Clearing the text leaves it enabled.
            if (this.textEscapeSearch.Text.Length > 0)
                this.comboEscapeMethod.Enabled = true;
        }

        private void comboEscapeMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The sequence box is used only by the "Char Before" method.
            this.textEscapeSequence.Enabled = this.comboEscapeMethod.Text.Equals("Char Before");
        }

        #endregion
        #region Validation
        private void textFile_Validating(object sender, CancelEventArgs e)
        {
            // Only emptiness is checked here. Any non-empty text passes.
            if (textFile.Text.Length < 1)
            {
                errorValidation.SetError(label2, "Must provide a valid file path.");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void textPayload_Validating(object sender, CancelEventArgs e)
        {
            if (textPayload.Text.Length < 1)
            {
                errorValidation.SetError(label3, "Must provide at least 1 character for line.");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void textEscapeSequence_Validating(object sender, CancelEventArgs e)
        {
            // An empty sequence is rejected only when "Char Before" is selected.
            if (this.comboEscapeMethod.SelectedItem.Equals("Char Before") &&
                this.textEscapeSequence.Text.Length < 1)
            {
                errorValidation.SetError(label6, "Must provide at least 1 character for escape sequence when method is \"By Char\".");
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }
        #endregion

        #region Designer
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
            this.tabWebScripting = new System.Windows.Forms.TabControl();
            this.tabScriptSettings = new System.Windows.Forms.TabPage();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textFile = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboMode = new System.Windows.Forms.ComboBox();
            this.textPayload = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textHeader = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabFormatting = new System.Windows.Forms.TabPage();
            this.textEscapeSequence = new System.Windows.Forms.TextBox();
            this.comboEscapeMethod = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textEscapeSearch = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tabWebScripting.SuspendLayout();
            this.tabScriptSettings.SuspendLayout();
            this.tabFormatting.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabWebScripting
            // 
            this.tabWebScripting.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabWebScripting.Controls.Add(this.tabScriptSettings);
            this.tabWebScripting.Controls.Add(this.tabFormatting);
            this.tabWebScripting.Location = new System.Drawing.Point(3, 3);
            this.tabWebScripting.Name = "tabWebScripting";
            this.tabWebScripting.SelectedIndex = 0;
            this.tabWebScripting.Size = new System.Drawing.Size(278, 180);
            this.tabWebScripting.TabIndex = 0;
            // 
            // tabScriptSettings
            // 
            this.tabScriptSettings.Controls.Add(this.buttonBrowse);
            this.tabScriptSettings.Controls.Add(this.textFile);
            this.tabScriptSettings.Controls.Add(this.label4);
            this.tabScriptSettings.Controls.Add(this.comboMode);
            this.tabScriptSettings.Controls.Add(this.textPayload);
            this.tabScriptSettings.Controls.Add(this.label3);
            this.tabScriptSettings.Controls.Add(this.label2);
            this.tabScriptSettings.Controls.Add(this.textHeader);
            this.tabScriptSettings.Controls.Add(this.label1);
            this.tabScriptSettings.Location = new System.Drawing.Point(4, 22);
            this.tabScriptSettings.Name = "tabScriptSettings";
            this.tabScriptSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabScriptSettings.Size = new System.Drawing.Size(270, 154);
            this.tabScriptSettings.TabIndex = 0;
            this.tabScriptSettings.Text = "File Details";
            this.tabScriptSettings.UseVisualStyleBackColor = true;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Location = new System.Drawing.Point(213, 11);
            this.buttonBrowse.Margin = new System.Windows.Forms.Padding(2);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(50, 21);
            this.buttonBrowse.TabIndex = 9;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textFile
            // 
            this.textFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textFile.Location = new System.Drawing.Point(57, 11);
            this.textFile.Name = "textFile";
            this.textFile.Size = new System.Drawing.Size(152, 20);
            this.textFile.TabIndex = 8;
            this.textFile.Validating += new System.ComponentModel.CancelEventHandler(this.textFile_Validating);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Header:";
            // 
            // comboMode
            // 
            this.comboMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMode.FormattingEnabled = true;
            this.comboMode.Items.AddRange(new object[] {
            "Append",
            "Update",
            "Session"});
            this.comboMode.Location = new System.Drawing.Point(57, 38);
            this.comboMode.Name = "comboMode";
            this.comboMode.Size = new System.Drawing.Size(207, 21);
            this.comboMode.TabIndex = 6;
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
            this.textPayload.TabIndex = 5;
            this.textPayload.Validating += new System.ComponentModel.CancelEventHandler(this.textPayload_Validating);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 93);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(30, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Line:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "File:";
            // 
            // textHeader
            // 
            this.textHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textHeader.Location = new System.Drawing.Point(57, 64);
            this.textHeader.Name = "textHeader";
            this.textHeader.Size = new System.Drawing.Size(207, 20);
            this.textHeader.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Mode:";
            // 
            // tabFormatting
            // 
            this.tabFormatting.Controls.Add(this.textEscapeSequence);
            this.tabFormatting.Controls.Add(this.comboEscapeMethod);
            this.tabFormatting.Controls.Add(this.label6);
            this.tabFormatting.Controls.Add(this.textEscapeSearch);
            this.tabFormatting.Controls.Add(this.label5);
            this.tabFormatting.Location = new System.Drawing.Point(4, 22);
            this.tabFormatting.Name = "tabFormatting";
            this.tabFormatting.Padding = new System.Windows.Forms.Padding(3);
            this.tabFormatting.Size = new System.Drawing.Size(270, 154);
            this.tabFormatting.TabIndex = 1;
            this.tabFormatting.Text = "Formatting";
            this.tabFormatting.UseVisualStyleBackColor = true;
            // 
            // textEscapeSequence
            // 
            this.textEscapeSequence.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textEscapeSequence.Enabled = false;
            this.textEscapeSequence.Location = new System.Drawing.Point(209, 38);
            this.textEscapeSequence.Name = "textEscapeSequence";
            this.textEscapeSequence.Size = new System.Drawing.Size(55, 20);
            this.textEscapeSequence.TabIndex = 12;
            this.textEscapeSequence.Validating += new System.ComponentModel.CancelEventHandler(this.textEscapeSequence_Validating);
            // 
            // comboEscapeMethod
            // 
            this.comboEscapeMethod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboEscapeMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboEscapeMethod.Enabled = false;
            this.comboEscapeMethod.FormattingEnabled = true;
            this.comboEscapeMethod.Items.AddRange(new object[] {
            "Double",
            "Char Before"});
            this.comboEscapeMethod.Location = new System.Drawing.Point(57, 38);
            this.comboEscapeMethod.Name = "comboEscapeMethod";
            this.comboEscapeMethod.Size = new System.Drawing.Size(147, 21);
            this.comboEscapeMethod.TabIndex = 11;
            this.comboEscapeMethod.SelectedIndexChanged += new System.EventHandler(this.comboEscapeMethod_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(22, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "By:";
            // 
            // textEscapeSearch
            // 
            this.textEscapeSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textEscapeSearch.Location = new System.Drawing.Point(57, 11);
            this.textEscapeSearch.Name = "textEscapeSearch";
            this.textEscapeSearch.Size = new System.Drawing.Size(207, 20);
            this.textEscapeSearch.TabIndex = 9;
            this.textEscapeSearch.TextChanged += new System.EventHandler(this.textEscapeSearch_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(46, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Escape:";
            // 
            // FileComposer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabWebScripting);
            this.Size = new System.Drawing.Size(284, 186);
            this.tabWebScripting.ResumeLayout(false);
            this.tabScriptSettings.ResumeLayout(false);
            this.tabScriptSettings.PerformLayout();
            this.tabFormatting.ResumeLayout(false);
            this.tabFormatting.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
