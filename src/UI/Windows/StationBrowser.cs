using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;
using HtmlAgilityPack;

namespace BrileDor.UI.Windows
{
    /// <summary>
    /// Lists the links of a dropped web page so the user can pick the ones to open as stations.
    /// </summary>
    public class StationBrowser : Form
    {
        private readonly CheckedListBox links = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public StationBrowser(Uri page)
        {
            Text = "Select Stations - " + page;
            Size = new Size(560, 400);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(links);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            try
            {
                using (var client = new WebClientEx())
                {
                    var doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(client.DownloadString(page));
                    var hrefs = doc.DocumentNode.SelectNodes("//a[@href]")?.Select(a => a.GetAttributeValue("href", ""))
                        ?? Enumerable.Empty<string>();
                    foreach (string href in hrefs.Distinct())
                        if (Uri.TryCreate(page, HtmlEntity.DeEntitize(href), out Uri link) && link.Scheme != "javascript")
                            links.Items.Add(link.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                links.Items.Add(page.AbsoluteUri, true);
            }
        }

        public IEnumerable<string> SelectedLinks => links.CheckedItems.Cast<string>();
    }
}
