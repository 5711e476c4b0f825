using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrileDor.Inspector;

namespace BrileDor.UI.Windows
{
    /// <summary>
    /// Servers travel over the clipboard as text, one address a line.
    /// </summary>
    static class ClipboardHelper
    {
        public static void PutServersOnClipboardAsUrls(List<IServer> servers)
        {
            if (servers.Count > 0)
                Clipboard.SetText(string.Join(Environment.NewLine, servers.Select(s => s.Address)));
        }

        public static List<string> GetUrlEntries()
        {
            if (!Clipboard.ContainsText()) return new List<string>();
            return Clipboard.GetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).Where(l => Uri.TryCreate(l, UriKind.Absolute, out _)).ToList();
        }

        public static int UrlEntryCount()
        {
            return GetUrlEntries().Count;
        }
    }
}
