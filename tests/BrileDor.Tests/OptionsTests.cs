using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrileDor.Properties;
using BrileDor.UI;
using BrileDor.UI.Options;
using Xunit;

namespace BrileDor.Tests
{
    public class OptionsTests
    {
        public OptionsTests() => TestEnvironment.Init();

        private static T Control<T>(Control page, string name) where T : Control => (T)page.Controls.Find(name, true).Single();

        [Fact]
        public void PagesApplyTheirValuesAndTheSavedValuesComeBack()
        {
            Settings.Default.audioDevice = "Default";
            using (var icon = new NotifyIcon())
            using (var dialog = new OptionsDialog(icon))
            {
                dialog.Show();
                Control<TextBox>(dialog.Pages[0], "pingIPs").Text = "127.0.0.1;127.0.0.2";
                Control<CheckBox>(dialog.Pages[0], "cancelCheckIfAllPingsFail").Checked = true;
                Control<CheckBox>(dialog.Pages[1], "checkLockListenerColumn").Checked = !Settings.Default.lockListenerColumn;
                var devices = Control<ComboBox>(dialog.Pages[2], "comboBoxAudioDevices");
                Assert.Equal(new[] { "System Default (Silent output)", "Silent output" }, devices.Items.Cast<object>().Select(i => i.ToString()));
                devices.SelectedIndex = 1;
                bool locked = !Settings.Default.lockListenerColumn;
                Settings.Default.checkInterval = 42; // the Advanced page's grid edits the settings object itself
                Assert.True(dialog.Apply());
                Assert.True(dialog.Pages[3].Enabled); // the Advanced page's grid stays editable

                Settings.Default.Reload();
                Assert.Equal("127.0.0.1;127.0.0.2", Settings.Default.pingIPs);
                Assert.True(Settings.Default.cancelOnPingFailure);
                Assert.Equal(locked, Settings.Default.lockListenerColumn);
                Assert.Equal("silent", Settings.Default.audioDevice); // the stand-in's one device
                Assert.Equal(42, Settings.Default.checkInterval);
                Settings.Default.cancelOnPingFailure = false;
                Settings.Default.checkInterval = 60;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void CancelDropsWhatWasNotApplied()
        {
            int saved = Settings.Default.checkInterval;
            using (var icon = new NotifyIcon())
            using (var dialog = new OptionsDialog(icon))
            {
                dialog.Shown += (s, e) =>
                {
                    Settings.Default.checkInterval = saved + 1; // as the Advanced page's grid sets it
                    ((Button)dialog.CancelButton).PerformClick();
                };
                dialog.ShowDialog();
            }
            Assert.Equal(saved, Settings.Default.checkInterval);
        }

        [Fact]
        public void ConnectionPageRefusesStoredPortOutOfRange()
        {
            Settings.Default.httpProxyPort = 70000;
            try
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => new ConnectionOptionsPage(Settings.Default.PropertyValues));
            }
            finally
            {
                Settings.Default.httpProxyPort = 8080;
            }
        }

        [Fact]
        public void TrayIconShownWhenSystemTrayIconIsOn()
        {
            Settings.Default.systemTrayIcon = true;
            using (var form = new InspectorForm(new string[0]))
            {
                var icon = (NotifyIcon)typeof(InspectorForm).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.True(icon.Visible);
                icon.Visible = false;
            }
        }
    }
}
