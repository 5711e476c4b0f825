/*
 * Loads ten boolean settings into the page's check boxes when the page is built, and writes them
 * back on OnApply, which also shows or hides the shared tray icon. CheckedChanged handlers keep
 * dependent boxes enabled only while the option above them is on. The tray-icon box gates
 * minimize-to-tray, notifications and the taskbar box, and the notifications box gates the three
 * notification kinds. The taskbar box follows whichever of the tray-icon or minimize-to-tray boxes
 * changed last. The purge button clears every station's history and the logger.
 */
using System;
using System.Windows.Forms;

namespace BrileDor.Options
{
    public partial class WindowsOptionsPage : PropertyPage
    {
        public WindowsOptionsPage(System.Configuration.SettingsPropertyValueCollection settings, NotifyIcon ni)
        {
            instSettings = settings;
            sysIcon = ni;

            // Controls must exist before the settings below are loaded into them.
            InitializeComponent();
            try
            {
                playStation.Enabled = Player.CanPlay;
            }
            catch
            {
                // If Player.CanPlay throws, the double-click option is simply disabled rather than
                // failing page construction.
                playStation.Enabled = false;
            }

            // Each key must exist and hold a bool, or the cast throws. Setting Checked to true
            // here raises sysTray_CheckedChanged, which is what enables minToTray. That box starts
            // disabled in the designer.
            sysTray.Checked = (bool)instSettings["systemTrayIcon"].PropertyValue;
            minToTray.Checked = (bool) instSettings["minimizeToTray"].PropertyValue;
			showTaskbar.Checked = (bool) instSettings["showTaskbar"].PropertyValue;
            playStation.Checked = (bool)instSettings["PlayStation"].PropertyValue;
            checkLockListenerColumn.Checked = (bool) instSettings["lockListenerColumn"].PropertyValue;
            startMinimized.Checked = (bool)instSettings["startMinimized"].PropertyValue;
			sendNotificationsToWindows.Checked = (bool)instSettings["sendNotificationsToWindows"].PropertyValue;
			notifyOnAccountProblems.Checked = (bool)instSettings["notifyOnAccountProblems"].PropertyValue;
			notifyOnServersOffline.Checked = (bool)instSettings["notifyOnServerOutage"].PropertyValue;
			notifyOnSilenceDetection.Checked = (bool)instSettings["notifyOnSilenceDetection"].PropertyValue;

			// This runs after all Checked values are loaded: the notifications box follows the tray
			// icon, as in sysTray_CheckedChanged, and the taskbar box follows minToTray.
			sendNotificationsToWindows.Enabled = sysTray.Checked;
			// Overrides the value sysTray_CheckedChanged may have set, so a checked tray icon with
			// minToTray unchecked leaves the taskbar box disabled.
			showTaskbar.Enabled = minToTray.Checked;
			refreshNotificationOptions();
        }

        public override string Text
        {
            get
            {
                return "Windows";
            }
        }

        public override System.Drawing.Image Image
        {
            get
            {
                return global::BrileDor.Properties.Resources.options_windows;
            }
        }

        /// <summary>
        /// Copies every box back into the same keys the constructor read. It returns true whatever
        /// the values are.
        /// </summary>
        public override bool OnApply()
        {
            instSettings["systemTrayIcon"].PropertyValue = sysTray.Checked;
            instSettings["minimizeToTray"].PropertyValue = minToTray.Checked;
			instSettings["showTaskbar"].PropertyValue = showTaskbar.Checked;
            instSettings["PlayStation"].PropertyValue = playStation.Checked;
            instSettings["lockListenerColumn"].PropertyValue = checkLockListenerColumn.Checked;
            instSettings["startMinimized"].PropertyValue = startMinimized.Checked;
			instSettings["sendNotificationsToWindows"].PropertyValue = sendNotificationsToWindows.Checked;
			instSettings["notifyOnAccountProblems"].PropertyValue = notifyOnAccountProblems.Checked;
			instSettings["notifyOnServerOutage"].PropertyValue = notifyOnServersOffline.Checked;
			instSettings["notifyOnSilenceDetection"].PropertyValue = notifyOnSilenceDetection.Checked;

            // Display a bubble to say that the icon has now popped up...
            if (!sysIcon.Visible)
            {
				sysIcon.Visible = sysTray.Checked;
				if (sendNotificationsToWindows.Checked)
				{
					sysIcon.ShowBalloonTip(5000, "Hello!", "You brought me to life by enabling me in your options screen.  Occasional messages will be displayed here regarding the status of BrileDor", ToolTipIcon.Info);
				}
            }
            else
            {
                sysIcon.Visible = sysTray.Checked;
            }

            return true;
        }

        private void sysTray_CheckedChanged(object sender, EventArgs e)
        {
            minToTray.Enabled = sysTray.Checked;
			sendNotificationsToWindows.Enabled = sysTray.Checked;
			showTaskbar.Enabled = sysTray.Checked;
			refreshNotificationOptions();
        }

        /// <summary>
        /// Iterates a copy of the station list. Each station is locked while its history is
        /// cleared.
        /// </summary>
        private void buttonPurgeAll_Click(object sender, EventArgs e)
        {
            foreach (Station station in StationList.GetStationListCopy(false))
            {
                lock (station)
                {
                    station.ClearHistoryList();
                }
            }
            BrileDor.Logger.Clear();
        }

		private void sendNotificationsToWindows_CheckedChanged(object sender, EventArgs e)
		{
			refreshNotificationOptions();
		}

		private void refreshNotificationOptions()
		{
			// Both flags are needed. For example, the box can stay checked while unticking the
			// tray icon disables it, and the sub-options must then grey out too.
			bool subOptionStatus = sendNotificationsToWindows.Checked && sendNotificationsToWindows.Enabled;

			notifyOnAccountProblems.Enabled = subOptionStatus;
			notifyOnServersOffline.Enabled = subOptionStatus;
			notifyOnSilenceDetection.Enabled = subOptionStatus;
		}

		private void minToTray_CheckedChanged(object sender, EventArgs e)
		{
			showTaskbar.Enabled = minToTray.Checked;
		}
    }
}
