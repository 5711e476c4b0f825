/*
 * Shows window, tray and notification options on an options tab, loading their states from a
 * settings collection in the constructor and writing them back in OnApply. Dependent check boxes
 * are enabled or disabled by a parent box through SetCheckState, which remembers a box's checked
 * value while it is disabled and puts it back when it is re-enabled. The tray-icon box controls
 * the minimize-to-tray box and the three notification boxes, and the minimize-to-tray box in turn
 * controls the taskbar box. OnApply also shows or hides the given NotifyIcon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrileDor.UI.Options
{
    public partial class WindowsOptionsPage : PropertyPage
    {
        private readonly System.Configuration.SettingsPropertyValueCollection instSettings;
        private readonly NotifyIcon sysIcon;
        /// <summary>
        /// Checked values saved for dependent boxes while they are disabled, with at most one entry
        /// per box, since SetCheckState removes an old entry before adding a new one.
        /// </summary>
        private List<KeyValuePair<CheckBox, bool>> checkState =
            new List<KeyValuePair<CheckBox, bool>>();

        public WindowsOptionsPage(System.Configuration.SettingsPropertyValueCollection settings, NotifyIcon ni)
        {
            instSettings = settings;
            sysIcon = ni;
            InitializeComponent();

            try
            {
                // Any exception from CanPlay leaves double-click play unavailable.
                playStation.Enabled = Inspector.Audio.Player.CanPlay;
            }
            catch
            {
                playStation.Enabled = false;
            }

            // Stored values are cast straight to bool. Handlers are already wired by
            // InitializeComponent, so setting a box to true here raises its CheckedChanged
            // handler.
            sysTray.Checked = (bool)instSettings["systemTrayIcon"].PropertyValue;
            minToTray.Checked = (bool)instSettings["minimizeToTray"].PropertyValue;
            showTaskbar.Checked = (bool)instSettings["showTaskbar"].PropertyValue;
            playStation.Checked = (bool)instSettings["PlayStation"].PropertyValue;
            checkLockListenerColumn.Checked = (bool)instSettings["lockListenerColumn"].PropertyValue;
            startMinimized.Checked = (bool)instSettings["startMinimized"].PropertyValue;

            // Notification boxes load unchecked whenever the tray icon is off, whatever their
            // stored values.
            notifyOnAccountProblems.Checked = sysTray.Checked && (bool)instSettings["notifyOnAccountProblems"].PropertyValue;
            notifyOnServersOffline.Checked = sysTray.Checked && (bool)instSettings["notifyOnServerOutage"].PropertyValue;
            notifyOnSilenceDetection.Checked = sysTray.Checked && (bool)instSettings["notifyOnSilenceDetection"].PropertyValue;

            // Applies the dependency rules again once every box has its loaded value.
            SetCheckState(minToTray, sysTray.Checked, false);
            SetCheckState(notifyOnAccountProblems, true, false);
            SetCheckState(notifyOnServersOffline, true, false);
            SetCheckState(notifyOnSilenceDetection, true, false);
            showTaskbar.Enabled = minToTray.Checked;
            refreshNotificationOptions();
        }

        /// <summary>
        /// Disabling saves the box's current value and forces it to disabledCheck, and enabling
        /// restores a saved value if one exists. For example, minToTray checked, then sysTray
        /// unchecked, saves true and unchecks minToTray; checking sysTray again re-checks it. A
        /// saved entry stays after restoring and is replaced on the next disable.
        /// </summary>
        private void SetCheckState(CheckBox checkBox,bool enabled = false, bool disabledCheck = false)
        {
            checkBox.Enabled = enabled;
            var kvp = checkState.Find(e => e.Key == checkBox);

            if (!enabled)
            {
                // Find returns the default pair, with a null key, when the box has no entry.
                if (kvp.Equals(default(KeyValuePair<CheckBox,bool>)))
                {
                    kvp = new KeyValuePair<CheckBox, bool>(checkBox, checkBox.Checked);
                }
                else
                {
                    checkState.Remove(kvp);
                    kvp = new KeyValuePair<CheckBox, bool>(checkBox, checkBox.Checked);
                }
                    checkState.Add(kvp);
                
                checkBox.Checked = disabledCheck;
            }
            else
            {
                if (!kvp.Equals(default(KeyValuePair<CheckBox, bool>)))
                {
                    checkBox.Checked = kvp.Value;
                }
            }
        }

        /// <summary>
        /// The title of this tab
        /// </summary>
        public override string Text { get { return "Windows"; } }
        /// <summary>
        /// The image used for this tab
        /// </summary>
        public override Image Image { get { return Properties.Resources.options_windows; } }

        /// <summary>
        /// Called when a user clicks Apply.
        /// </summary>
        public override bool OnApply()
        {
            instSettings["systemTrayIcon"].PropertyValue = sysTray.Checked;
            // Minimize to tray is saved as true only if the tray icon is also on.
            instSettings["minimizeToTray"].PropertyValue = minToTray.Checked && sysTray.Checked;
            instSettings["showTaskbar"].PropertyValue = showTaskbar.Checked;
            instSettings["PlayStation"].PropertyValue = playStation.Checked;
            instSettings["lockListenerColumn"].PropertyValue = checkLockListenerColumn.Checked;
            instSettings["startMinimized"].PropertyValue = startMinimized.Checked;

            instSettings["notifyOnAccountProblems"].PropertyValue = notifyOnAccountProblems.Checked;
            instSettings["notifyOnServerOutage"].PropertyValue = notifyOnServersOffline.Checked;
            instSettings["notifyOnSilenceDetection"].PropertyValue = notifyOnSilenceDetection.Checked;

            // The greeting balloon shows for 5000 ms only when the icon goes from hidden to shown.
            // Notification boxes can be checked only while the tray box is checked.
            if (!sysIcon.Visible)//If we've never been visible before
            {
                sysIcon.Visible = sysTray.Checked;
                if (notifyOnAccountProblems.Checked || notifyOnServersOffline.Checked || notifyOnSilenceDetection.Checked)//Greet the user
                    sysIcon.ShowBalloonTip(5000, "Hello!", "You brought me to life by enabling me in your options screen.  Occasional messages will be displayed here regarding the status of BrileDor", ToolTipIcon.Info);
            }
            else
                sysIcon.Visible = sysTray.Checked;

            return true;
        }

        private void sysTray_CheckedChanged(object sender, EventArgs e)
        {
            SetCheckState(minToTray, sysTray.Checked, false);
            refreshNotificationOptions();
        }

        private void buttonPurgeAll_Click(object sender, System.EventArgs e)
        {
            // Loop through based upon a copy of the list, just in case messages
            // come out of it while we are purging memory, thereby modifying it.
            foreach (Inspector.IStation st in Inspector.StationList.GetStationListCopy(false))
            {
                // Each station is locked only while its own history is cleared, not for the whole
                // loop.
                lock (st)
                {
                    st.ClearHistoryList();
                }
            }

            // The log is cleared once, with or without stations.
            Inspector.Log.Logger.Clear();
        }

        private void refreshNotificationOptions()
        {   
            bool cueEnabled = sysTray.Checked;
            SetCheckState(notifyOnAccountProblems, cueEnabled,false);
            SetCheckState(notifyOnServersOffline, cueEnabled, false);
            SetCheckState(notifyOnSilenceDetection, cueEnabled, false);
        }

        private void minToTray_CheckedChanged(object sender, EventArgs e)
        {
            // Turning minimize-to-tray off forces the taskbar box checked and disables it. Turning
            // it back on restores the taskbar value the user had.
            SetCheckState(showTaskbar, minToTray.Checked, true);
        }
    }
}
