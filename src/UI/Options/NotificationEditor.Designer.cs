using System;
using System.Windows.Forms;

namespace BrileDor.UI.Options
{
    public class NotificationEditor : Form
    {
        private System.ComponentModel.IContainer components;
        private TabControl tabPropertyPages;
        private TabPage tabStation;
        private TabPage tabConditions;
        private ListView listStations;
        private TabPage tabNotificationType;
        private Button buttonSave;
        private Button buttonCancel;
        private SplitContainer splitContainer1;
        private TextBox textHelp;
        private ColumnHeader columnStationName;
        private Button buttonSelectNone;
        private Button buttonSelectInverse;
        private Button buttonSelectAll;
        private ListView listCondtions;
        private ColumnHeader columnCondition;
        private ComboBox comboNotifications;
        private Panel typePanel;
        private Button buttonBack;
        private CheckBox checkSupressDuplicates;
        private ErrorProvider errorProviderNotificationEditor;
        public NotificationEditor()
        {
            notifier = new BrileDor.Notifiers.Notifier();
            AutoValidate = AutoValidate.Disable;
            InitializeComponent();
            IsSaved = false;
            try
            {
                if (BrileDor.Inspector.Audio.Player.CanPlay == false)
                {
                    listCondtions.Items.RemoveAt(4);
                }
            }
            catch
            {
                listCondtions.Items.RemoveAt(4);
            }

            foreach (var st in BrileDor.Inspector.StationList.GetStationListCopy(false))
            {
                lock (st)
                    listStations.Items.Add(st.Name).Tag = st;
            }

            foreach (ListViewItem cond in listCondtions.Items)
            {
                if (cond.Text == "Listener Count Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.ListenerCountChange];
                }
                else if (cond.Text == "Track Title Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.TrackTitleChange];
                }
                else if (cond.Text == "Station Status Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.StationStatusChange];
                }
                else if (cond.Text == "Server Status Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.ServerStatusChange];
                }
            }

            checkSupressDuplicates.Checked = notifier.suppressDuplicates;

            UpdateHelp();
        }

        public Notifiers.Notifier notifier;

        public bool IsSaved { get; private set; }

        // The notifier opened for editing; another kind chosen for it replaces it on the stations.
        private readonly Notifiers.Notifier edited;

        private readonly System.Collections.Generic.List<Notifiers.Notifier> _notifytype_pages = new System.Collections.Generic.List<Notifiers.Notifier>();

        public NotificationEditor(Notifiers.Notifier notifier)
        {
            this.notifier = edited = notifier;
            AutoValidate = AutoValidate.Disable;
            InitializeComponent();

            IsSaved = false;

            foreach (var station in BrileDor.Inspector.StationList.GetStationListCopy(false))
            {
                ListViewItem lvi;
                lock (station)
                    lvi = new ListViewItem(station.Name) { Tag = station };

                foreach (var s in notifier.Stations)
                {
                    lock (s)
                        if (s.UniqueID == station.UniqueID)
                        {
                            lvi.Checked = true;
                            break;
                        }
                }
                listStations.Items.Add(lvi);
            }

            foreach (ListViewItem cond in listCondtions.Items)
            {
                if (cond.Text == "Listener Count Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.ListenerCountChange];
                }
                else if (cond.Text == "Track Title Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.TrackTitleChange];
                }
                else if (cond.Text == "Station Status Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.StationStatusChange];
                }
                else if (cond.Text == "Server Status Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.ServerStatusChange];
                }
                else if (cond.Text == "Audio Check Result Change")
                {
                    cond.Checked = notifier.conditions[(int)Notifiers.Notifier.Conditions.AirCheckTrigger];
                }
            }

            checkSupressDuplicates.Checked = notifier.suppressDuplicates;

            UpdateHelp();
        }

        public System.Collections.IList TypePages
        {
            get
            {
                return _notifytype_pages;
            }
        }

        /// <summary>
        /// Updates the Help Text Box to the current page
        /// </summary>
        private void UpdateHelp()
        {
            if (tabPropertyPages.SelectedTab.Name == "tabStation")
            {
                textHelp.Text = "Select the Stations that will trigger the notification.";
                buttonSave.DialogResult = DialogResult.None;
                buttonSave.Text = "Next >";
                buttonBack.Enabled = false;
                buttonSave.Enabled = listStations.CheckedItems.Count > 0;

            }
            else if (tabPropertyPages.SelectedTab.Name == "tabConditions")
            {
                textHelp.Text = "Select which conditions must be met to trigger the notification.";
                buttonSave.DialogResult = DialogResult.None;
                buttonSave.Text = "Next >";
                buttonBack.Enabled = true;
                buttonSave.Enabled = listCondtions.CheckedItems.Count > 0;
            }
            else if (tabPropertyPages.SelectedTab.Name == "tabNotificationType")
            {
                textHelp.Text = "Select the notification to be performed.";
                buttonSave.Text = "Save";
                buttonBack.Enabled = true;
                buttonSave.Enabled = comboNotifications.SelectedIndex >= 0;
                buttonSave.CausesValidation = true;
            }
        }

        private void tabPropertyPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            //If we do not have any stations selected, force the user to select a station
            if (listStations.CheckedItems.Count <= 0 && tabPropertyPages.SelectedTab != tabStation)
            {
                tabPropertyPages.SelectedTab = tabStation;
                MessageBox.Show("You must select a station to apply the notification to.");
            } //if we have no conditions selected, force the user to select a condition
            else if (listCondtions.CheckedItems.Count <= 0 && tabPropertyPages.SelectedTab != tabConditions && tabPropertyPages.SelectedTab != tabStation)
            {
                tabPropertyPages.SelectedTab = tabConditions;
                MessageBox.Show("You must select a condition for the notification.");
            }//otherwise just update the help text
            else
            {
                UpdateHelp();
            }

        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            foreach (var station in listStations.Items)
                ((ListViewItem)station).Checked = true;
        }

        private void buttonSelectInverse_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem station in listStations.Items)
                station.Checked = !station.Checked;
        }

        private void buttonSelectNone_Click(object sender, EventArgs e)
        {
            foreach (var station in listStations.Items)
                ((ListViewItem)station).Checked = false;
        }

        private void NotificationEditor_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            //if the editor closes and the notifier is not saved, prompt the user if they would like to
            //if they do not wish to save, ditch the changes to the notification.
            if (!IsSaved)
            {
                if (MessageBox.Show(this, "Any unsaved changes will be lost.  Are you sure you do not wish to save your changes?", "Cancel?", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            notifier.OnEditorClosing();
            // The notifier outlives this window, so it must not be disposed with it.
            typePanel.Controls.Clear();
        }

        private void comboNotifications_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (notifier != null)
                notifier.Visible = false;

            if (comboNotifications.SelectedIndex >= 0)
            {
                foreach (var not in _notifytype_pages)
                {
                    if ((string)comboNotifications.SelectedItem == not.Type)
                    {
                        notifier = not;
                        typePanel.Controls.Clear();

                        typePanel.Controls.Add(notifier);
                        notifier.Dock = DockStyle.Fill;
                    }
                }
            }

            if (notifier != null)
                notifier.Visible = true;

            UpdateHelp();
        }

        private void NotificationEditor_Load(object sender, EventArgs e)
        {
            notifier.OnEditorOpening();
            _notifytype_pages.Add(notifier.Type == "File Transports" ? notifier : new Notifiers.FileTransports());
            _notifytype_pages.Add(notifier.Type == "Mail" ? notifier : new Notifiers.Mail());
            _notifytype_pages.Add(notifier.Type == "Web Scripting" ? notifier : new Notifiers.WebScripting());
            _notifytype_pages.Add(notifier.Type == "File Composer" ? notifier : new Notifiers.FileComposer());

            var first = "";

            foreach (Notifiers.Notifier not in _notifytype_pages)
            {
                comboNotifications.Items.Add(not.Type);
                if (not.Type == notifier.Type)
                    first = not.Type;
            }

            comboNotifications.SelectedItem = first;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (tabPropertyPages.SelectedTab.Name == "tabStation")
            {
                tabPropertyPages.SelectedTab = tabPropertyPages.TabPages[1];
            }
            else if (tabPropertyPages.SelectedTab.Name == "tabConditions")
            {
                tabPropertyPages.SelectedTab = tabPropertyPages.TabPages[2];
            }
            else if (buttonSave.Text == "Save")
            {
                bool isok = false;
                errorProviderNotificationEditor.Clear();
                if (notifier != null)
                {
                    notifier.ClearError();
                }

                if (!ValidateChildren())
                {
                    DialogResult = DialogResult.None;
                    return;
                }

                foreach (ListViewItem condition in listCondtions.Items)
                {
                    if (condition.Text == "Listener Count Change")
                    {
                        notifier.conditions[(int)Notifiers.Notifier.Conditions.ListenerCountChange] = condition.Checked;
                    }
                    else if (condition.Text == "Track Title Change")
                    {
                        notifier.conditions[(int)Notifiers.Notifier.Conditions.TrackTitleChange] = condition.Checked;
                    }
                    else if (condition.Text == "Station Status Change")
                    {
                        notifier.conditions[(int)Notifiers.Notifier.Conditions.StationStatusChange] = condition.Checked;
                    }
                    else if (condition.Text == "Server Status Change")
                    {
                        notifier.conditions[(int)Notifiers.Notifier.Conditions.ServerStatusChange] = condition.Checked;
                    }
                    else if (condition.Text == "Audio Check Result Change")
                    {
                        notifier.conditions[(int)Notifiers.Notifier.Conditions.AirCheckTrigger] = condition.Checked;
                    }

                    if (!isok)
                        isok = condition.Checked;
                }

                notifier.suppressDuplicates = checkSupressDuplicates.Checked;

                isok = false;
                notifier.Stations.Clear();
                foreach (ListViewItem station in listStations.Items)
                {
                    Inspector.Station tag = (Inspector.Station)station.Tag;
                    lock (tag)
                    {
                        tag.NotificationList.Remove(notifier);
                        tag.NotificationList.Remove(edited);
                        if (station.Checked)
                        {
                            notifier.Stations.Add(tag);
                            if (!tag.NotificationList.Contains(notifier))
                                tag.NotificationList.Add(notifier);
                            if (!isok)
                                isok = station.Checked;
                        }
                    }
                }

                notifier.Save();

                IsSaved = true;
                // Set only once saved: Mono raises FormClosing as soon as DialogResult is set.
                DialogResult = DialogResult.OK;
            }

            UpdateHelp();
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            if (tabPropertyPages.SelectedTab.Name == "tabConditions")
            {
                tabPropertyPages.SelectedTab = tabPropertyPages.TabPages[0];
            }
            else if (tabPropertyPages.SelectedTab.Name == "tabNotificationType")
            {
                tabPropertyPages.SelectedTab = tabPropertyPages.TabPages[1];
            }
            UpdateHelp();
        }

        private void listCondtions_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateHelp();
        }

        private void listStations_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateHelp();
        }

        private void listStations_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (listStations.CheckedItems.Count < 1)
            {
                MessageBox.Show(this, "You must select at least one station.", "Unable to Save");
                tabPropertyPages.SelectedTab = tabStation;
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void listCondtions_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (listCondtions.CheckedItems.Count < 1)
            {
                MessageBox.Show(this, "You must select at least one condition.", "Unable to Save");
                tabPropertyPages.SelectedTab = tabConditions;
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void listStations_MouseUp(object sender, MouseEventArgs e)
        {
            foreach (ListViewItem item in listStations.SelectedItems)
                item.Checked = !item.Checked;
            listStations.SelectedItems.Clear();
        }

        private void listCondtions_MouseUp(object sender, MouseEventArgs e)
        {
            foreach (ListViewItem item in listCondtions.SelectedItems)
                item.Checked = !item.Checked;
            listCondtions.SelectedItems.Clear();
        }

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
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Server Status Change");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Station Status Change");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Track Title Change");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Listener Count Change");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("Audio Check Result Change");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationEditor));
            this.tabPropertyPages = new System.Windows.Forms.TabControl();
            this.tabStation = new System.Windows.Forms.TabPage();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.buttonSelectNone = new System.Windows.Forms.Button();
            this.buttonSelectInverse = new System.Windows.Forms.Button();
            this.listStations = new System.Windows.Forms.ListView();
            this.columnStationName = new System.Windows.Forms.ColumnHeader();
            this.tabConditions = new System.Windows.Forms.TabPage();
            this.checkSupressDuplicates = new System.Windows.Forms.CheckBox();
            this.listCondtions = new System.Windows.Forms.ListView();
            this.columnCondition = new System.Windows.Forms.ColumnHeader();
            this.tabNotificationType = new System.Windows.Forms.TabPage();
            this.typePanel = new System.Windows.Forms.Panel();
            this.comboNotifications = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.textHelp = new System.Windows.Forms.TextBox();
            this.buttonBack = new System.Windows.Forms.Button();
            this.errorProviderNotificationEditor = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabPropertyPages.SuspendLayout();
            this.tabStation.SuspendLayout();
            this.tabConditions.SuspendLayout();
            this.tabNotificationType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderNotificationEditor)).BeginInit();
            this.SuspendLayout();
            // 
            // tabPropertyPages
            // 
            this.tabPropertyPages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabPropertyPages.Controls.Add(this.tabStation);
            this.tabPropertyPages.Controls.Add(this.tabConditions);
            this.tabPropertyPages.Controls.Add(this.tabNotificationType);
            this.tabPropertyPages.Location = new System.Drawing.Point(0, 0);
            this.tabPropertyPages.Name = "tabPropertyPages";
            this.tabPropertyPages.SelectedIndex = 0;
            this.tabPropertyPages.Size = new System.Drawing.Size(300, 252);
            this.tabPropertyPages.TabIndex = 0;
            this.tabPropertyPages.SelectedIndexChanged += new System.EventHandler(this.tabPropertyPages_SelectedIndexChanged);
            // 
            // tabStation
            // 
            this.tabStation.Controls.Add(this.buttonSelectAll);
            this.tabStation.Controls.Add(this.buttonSelectNone);
            this.tabStation.Controls.Add(this.buttonSelectInverse);
            this.tabStation.Controls.Add(this.listStations);
            this.tabStation.Location = new System.Drawing.Point(4, 22);
            this.tabStation.Name = "tabStation";
            this.tabStation.Padding = new System.Windows.Forms.Padding(3);
            this.tabStation.Size = new System.Drawing.Size(292, 226);
            this.tabStation.TabIndex = 0;
            this.tabStation.Text = "Stations";
            this.tabStation.UseVisualStyleBackColor = true;
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSelectAll.Location = new System.Drawing.Point(8, 197);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(54, 23);
            this.buttonSelectAll.TabIndex = 4;
            this.buttonSelectAll.Text = "All";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // buttonSelectNone
            // 
            this.buttonSelectNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectNone.Location = new System.Drawing.Point(232, 197);
            this.buttonSelectNone.Name = "buttonSelectNone";
            this.buttonSelectNone.Size = new System.Drawing.Size(54, 23);
            this.buttonSelectNone.TabIndex = 3;
            this.buttonSelectNone.Text = "None";
            this.buttonSelectNone.UseVisualStyleBackColor = true;
            this.buttonSelectNone.Click += new System.EventHandler(this.buttonSelectNone_Click);
            // 
            // buttonSelectInverse
            // 
            this.buttonSelectInverse.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonSelectInverse.Location = new System.Drawing.Point(122, 197);
            this.buttonSelectInverse.Name = "buttonSelectInverse";
            this.buttonSelectInverse.Size = new System.Drawing.Size(54, 23);
            this.buttonSelectInverse.TabIndex = 2;
            this.buttonSelectInverse.Text = "Inverse";
            this.buttonSelectInverse.UseVisualStyleBackColor = true;
            this.buttonSelectInverse.Click += new System.EventHandler(this.buttonSelectInverse_Click);
            // 
            // listStations
            // 
            this.listStations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listStations.CheckBoxes = true;
            this.listStations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnStationName});
            this.listStations.Location = new System.Drawing.Point(6, 6);
            this.listStations.MultiSelect = false;
            this.listStations.Name = "listStations";
            this.listStations.ShowGroups = false;
            this.listStations.Size = new System.Drawing.Size(280, 185);
            this.listStations.TabIndex = 0;
            this.listStations.UseCompatibleStateImageBehavior = false;
            this.listStations.View = System.Windows.Forms.View.Details;
            this.listStations.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listStations_ItemChecked);
            this.listStations.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listStations_MouseUp);
            this.listStations.Validating += new System.ComponentModel.CancelEventHandler(this.listStations_Validating);
            // 
            // columnStationName
            // 
            this.columnStationName.Text = "Station Name";
            this.columnStationName.Width = 259;
            // 
            // tabConditions
            // 
            this.tabConditions.Controls.Add(this.checkSupressDuplicates);
            this.tabConditions.Controls.Add(this.listCondtions);
            this.tabConditions.Location = new System.Drawing.Point(4, 22);
            this.tabConditions.Name = "tabConditions";
            this.tabConditions.Padding = new System.Windows.Forms.Padding(3);
            this.tabConditions.Size = new System.Drawing.Size(292, 226);
            this.tabConditions.TabIndex = 1;
            this.tabConditions.Text = "Conditions";
            this.tabConditions.UseVisualStyleBackColor = true;
            // 
            // checkSupressDuplicates
            // 
            this.checkSupressDuplicates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkSupressDuplicates.AutoSize = true;
            this.checkSupressDuplicates.Location = new System.Drawing.Point(5, 201);
            this.checkSupressDuplicates.Margin = new System.Windows.Forms.Padding(2);
            this.checkSupressDuplicates.Name = "checkSupressDuplicates";
            this.checkSupressDuplicates.Size = new System.Drawing.Size(179, 17);
            this.checkSupressDuplicates.TabIndex = 1;
            this.checkSupressDuplicates.Text = "Suppress Duplicate Notifications";
            this.checkSupressDuplicates.UseVisualStyleBackColor = true;
            // 
            // listCondtions
            // 
            this.listCondtions.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listCondtions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listCondtions.CheckBoxes = true;
            this.listCondtions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnCondition});
            this.listCondtions.HideSelection = false;
            listViewItem1.StateImageIndex = 0;
            listViewItem1.ToolTipText = "Notification is triggered when the station\'s server goes online or offline.";
            listViewItem2.StateImageIndex = 0;
            listViewItem2.ToolTipText = "This event is triggered when all servers under a station change status.";
            listViewItem3.StateImageIndex = 0;
            listViewItem3.ToolTipText = "Notification is triggered when the track title changes for the station.";
            listViewItem4.StateImageIndex = 0;
            listViewItem4.ToolTipText = "Triggers a notification when the listener count changes.";
            listViewItem5.StateImageIndex = 0;
            listViewItem5.ToolTipText = "Triggers a notification when the Audio Check has failed or returned from failure.";
            this.listCondtions.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5});
            this.listCondtions.Location = new System.Drawing.Point(6, 6);
            this.listCondtions.Name = "listCondtions";
            this.listCondtions.Size = new System.Drawing.Size(280, 190);
            this.listCondtions.TabIndex = 0;
            this.listCondtions.UseCompatibleStateImageBehavior = false;
            this.listCondtions.View = System.Windows.Forms.View.Details;
            this.listCondtions.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listCondtions_ItemChecked);
            this.listCondtions.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listCondtions_MouseUp);
            this.listCondtions.Validating += new System.ComponentModel.CancelEventHandler(this.listCondtions_Validating);
            // 
            // columnCondition
            // 
            this.columnCondition.Text = "Condition";
            this.columnCondition.Width = 246;
            // 
            // tabNotificationType
            // 
            this.tabNotificationType.Controls.Add(this.typePanel);
            this.tabNotificationType.Controls.Add(this.comboNotifications);
            this.tabNotificationType.Location = new System.Drawing.Point(4, 22);
            this.tabNotificationType.Name = "tabNotificationType";
            this.tabNotificationType.Size = new System.Drawing.Size(292, 226);
            this.tabNotificationType.TabIndex = 2;
            this.tabNotificationType.Text = "Notification Type";
            this.tabNotificationType.UseVisualStyleBackColor = true;
            // 
            // typePanel
            // 
            this.typePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.typePanel.Location = new System.Drawing.Point(3, 30);
            this.typePanel.Name = "typePanel";
            this.typePanel.Size = new System.Drawing.Size(287, 190);
            this.typePanel.TabIndex = 1;
            // 
            // comboNotifications
            // 
            this.comboNotifications.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboNotifications.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboNotifications.FormattingEnabled = true;
            this.comboNotifications.Location = new System.Drawing.Point(3, 3);
            this.comboNotifications.Name = "comboNotifications";
            this.comboNotifications.Size = new System.Drawing.Size(287, 21);
            this.comboNotifications.Sorted = true;
            this.comboNotifications.TabIndex = 0;
            this.comboNotifications.SelectedIndexChanged += new System.EventHandler(this.comboNotifications_SelectedIndexChanged);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.AutoSize = true;
            this.buttonSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSave.Location = new System.Drawing.Point(159, 315);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(240, 315);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(12, 12);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tabPropertyPages);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.textHelp);
            this.splitContainer1.Size = new System.Drawing.Size(303, 297);
            this.splitContainer1.SplitterDistance = 255;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 3;
            // 
            // textHelp
            // 
            this.textHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textHelp.Location = new System.Drawing.Point(0, 2);
            this.textHelp.Multiline = true;
            this.textHelp.Name = "textHelp";
            this.textHelp.Size = new System.Drawing.Size(304, 44);
            this.textHelp.TabIndex = 0;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.AutoSize = true;
            this.buttonBack.Enabled = false;
            this.buttonBack.Location = new System.Drawing.Point(78, 315);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 23);
            this.buttonBack.TabIndex = 4;
            this.buttonBack.Text = "< Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // errorProviderNotificationEditor
            // 
            this.errorProviderNotificationEditor.ContainerControl = this;
            // 
            // NotificationEditor
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(327, 350);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NotificationEditor";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Notification Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NotificationEditor_FormClosing);
            this.Load += new System.EventHandler(this.NotificationEditor_Load);
            this.tabPropertyPages.ResumeLayout(false);
            this.tabStation.ResumeLayout(false);
            this.tabConditions.ResumeLayout(false);
            this.tabConditions.PerformLayout();
            this.tabNotificationType.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderNotificationEditor)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
    #endregion
}
