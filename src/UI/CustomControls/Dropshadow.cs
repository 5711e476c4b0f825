using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrileDor.UI.CustomControls
{
    /// <summary>
    /// A borderless, half transparent window kept just behind a borderless form, as its shadow.
    /// </summary>
    public class Dropshadow : Form
    {
        private readonly Form owner;

        public Dropshadow(Form owner)
        {
            this.owner = owner;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Opacity = 0.3;
            owner.Move += (s, e) => RefreshShadow();
            owner.VisibleChanged += (s, e) => RefreshShadow();
            owner.FormClosed += (s, e) => Close();
        }

        protected override bool ShowWithoutActivation => true;

        public int ShadowBlur { get; set; }
        public int ShadowSpread { get; set; }
        public Color ShadowColor { get; set; }

        public void RefreshShadow()
        {
            Rectangle bounds = owner.Bounds;
            bounds.Inflate(ShadowBlur + ShadowSpread, ShadowBlur + ShadowSpread);
            Bounds = bounds;
            BackColor = ShadowColor;
            if (owner.Visible && !Visible)
                Show(owner.Owner);
            else if (!owner.Visible && Visible)
                Hide();
            if (Visible)
                owner.BringToFront();
        }
    }
}
