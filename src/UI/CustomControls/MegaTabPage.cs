using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrileDor.UI.CustomControls
{
    /// <summary>
    /// A page of the MegaTabControl. Its first control is the DetachableTabUserControl it hosts.
    /// </summary>
    public class MegaTabPage : TabPage
    {
        private Image hiResImage;

        public MegaTabPage() { }

        public MegaTabPage(string text, Control content) : base(text)
        {
            Name = text;
            Controls.Add(content);
        }

        public bool IsCloseable { get; set; }
        public bool CanDepart { get; set; } = true;
        public TabMarkType Mark { get; set; }

        public Image HiResImage
        {
            get { return hiResImage; }
            set
            {
                hiResImage = value;
                TabIconUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TabIconUpdated;

        /// <summary>
        /// Called as the page is closed, so a page that monitors something can stop it.
        /// </summary>
        public virtual void OnClosingTab(object sender)
        {
        }
    }

    public class MegaTabEventArgs : EventArgs
    {
        public MegaTabEventArgs(MegaTabPage page)
        {
            Page = page;
        }

        public MegaTabPage Page { get; }
    }
}
