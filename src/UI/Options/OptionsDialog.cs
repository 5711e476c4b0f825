using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrileDor.Properties;

namespace BrileDor.UI.Options
{
    /// <summary>
    /// Lists the option pages by their Text and Image and shows the chosen one; OK and Apply call
    /// every page's OnApply and save the settings; Cancel drops what wasn't applied.
    /// </summary>
    public class OptionsDialog : Form
    {
        private readonly ListView pageList = new ListView { Dock = DockStyle.Left, Width = 140, View = View.SmallIcon, MultiSelect = false, HideSelection = false };
        private readonly Panel pageHost = new Panel { Dock = DockStyle.Fill };
        public readonly PropertyPage[] Pages;
        // The settings as last applied: the Advanced page's grid edits them in place.
        private Dictionary<string, object> lastApplied = Current();

        public OptionsDialog(NotifyIcon notifyIcon)
        {
            Text = "Options";
            Size = new Size(640, 460);
            StartPosition = FormStartPosition.CenterParent;
            var settings = Settings.Default.PropertyValues;
            Pages = new PropertyPage[] { new ConnectionOptionsPage(settings), new WindowsOptionsPage(settings, notifyIcon),
                new AudioOptionsPage(settings), new AdvancedOptions(Settings.Default) };

            pageList.SmallImageList = new ImageList();
            foreach (var page in Pages)
            {
                pageList.SmallImageList.Images.Add(page.Image);
                pageList.Items.Add(new ListViewItem(page.Text, pageList.SmallImageList.Images.Count - 1) { Tag = page });
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                pageHost.Controls.Add(page);
            }
            pageList.SelectedIndexChanged += (s, e) =>
            {
                foreach (ListViewItem item in pageList.Items)
                    ((Control)item.Tag).Visible = item.Selected;
            };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var apply = new Button { Text = "Apply" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            apply.Click += (s, e) => Apply();
            FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) foreach (var setting in lastApplied) Settings.Default[setting.Key] = setting.Value; };
            ok.Click += (s, e) =>
            {
                if (Apply()) DialogResult = DialogResult.OK;
            };
            buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
            Controls.Add(pageHost);
            Controls.Add(pageList);
            Controls.Add(buttons);
            CancelButton = cancel;
            Pages[0].Visible = true;
        }

        public bool Apply()
        {
            // Every page has a handle, so a page that applies through Invoke can do so unseen.
            bool applied = Pages.All(page => page.Handle != System.IntPtr.Zero && page.OnApply());
            Settings.Default.Save();
            lastApplied = Current();
            return applied;
        }

        private static Dictionary<string, object> Current() => Settings.Default.Properties.Cast<SettingsProperty>().ToDictionary(p => p.Name, p => Settings.Default[p.Name]);
    }
}
