/*
 * Hosts one page of a MegaTabControl in its own borderless window while the page is detached. The
 * constructor takes the page's first child control and copies the page's title, tag and icon. Load
 * moves that control into safeZone, and PrepareTab hands it back to the page. The form paints its
 * own header with the icon and title, and reports drags on the header to the parent tab control as
 * begin, move and stop requests. Activation swaps the header, border and shadow colours and sets
 * this form as the parent's SelectedWindow; on close the form notifies the parent unless the page
 * is being disposed, then disposes itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Properties;
using BrileDor.UI.CustomControls;
using Timer = System.Windows.Forms.Timer;

namespace BrileDor.UI.DetailTabs
{
    public partial class ControlForm : Form
    {
        /// <summary>
        /// Tab control the page came from; it receives move requests, selection changes and the
        /// close notice.
        /// </summary>
        private readonly MegaTabControl parent;
        /// <summary>
        /// The page's first child control, which is reparented between tabPage and safeZone.
        /// </summary>
        private readonly DetachableTabUserControl control;
        private readonly MegaTabPage tabPage;

        /// <summary>
        /// Last values passed to UpdateStation, which are handed back to the parent in
        /// ControlFormClose; they stay null until UpdateStation runs.
        /// </summary>
        private IStation stationInst;
        private IServer serverInst;

        /// <summary>
        /// True between a header MouseDown and MouseUp, so header MouseMove forwards moves only
        /// during a drag.
        /// </summary>
        private bool moving;

        /// <summary>
        /// Header colour while the form is active; it is also used for the form border and the
        /// shadow.
        /// </summary>
        private readonly Color activePanelBackColor;
        private readonly Color inactivePanelColor;
        /// <summary>
        /// Image drawn in the header; when it is null the title starts at the header's left edge.
        /// </summary>
        private Image imIcon;
        /// <summary>
        /// Created in Load outside design mode and cleared on close, so each use checks for null.
        /// </summary>
        private Dropshadow shadow;

        public MegaTabPage SelectedTab => tabPage;


        public ControlForm(MegaTabControl parent, MegaTabPage page)
        {
            // InitializeComponent has to run first because the rest of the constructor writes to
            // panelBackground.
            InitializeComponent();
            // The header is painted entirely by panelBackground_Paint, with double buffering, and
            // is repainted on every resize.
            panelBackground.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            this.parent = parent;

            // Walks up the parent chain from the tab control until it reaches an InspectorForm,
            // and makes that form the owner.
            Control candidate = parent.Parent;
            while (this.Owner == null)
            {
                if (candidate.GetType() != typeof(InspectorForm))
                    candidate = candidate.Parent;
                else
                    Owner = (Form)candidate;
            }

            // Only the page's first child is detached, and the cast expects it to be a
            // DetachableTabUserControl.
            if (page.Controls.Count > 0 && page.Controls[0] != null)
                control = (DetachableTabUserControl)page.Controls[0];

            // A page with no child control makes construction fail with InvalidOperationException.
            if (control != null)
            {
                Text = page.Text;
                Tag = page.Tag;

                panelBackground.BackColor = parent.ActiveTabColor;
                inactivePanelColor = parent.InactiveTabColor;
                // A high-resolution image is used only for the header, and the window Icon is left
                // as it is. Otherwise the image list entry at ImageIndex supplies both the header
                // image and the window icon, and with neither one both are cleared.
                if (page.HiResImage != null)
                    imIcon = page.HiResImage;
                else if (page.ImageIndex >= 0)
                {
                    imIcon = parent.ImageList.Images[page.ImageIndex];
                    Icon = Icon.FromHandle(new Bitmap(imIcon).GetHicon());
                }
                else
                {
                    Icon = null;
                    imIcon = null;
                }
                this.tabPage = page;
                // This subscription is removed in ControlForm_FormClosed.
                this.tabPage.TabIconUpdated += DoIconUpdate;
            }
            else
                throw new InvalidOperationException("The selected detachable table control does not exist.");

            // Read after the parent's ActiveTabColor has been applied to the header, so it holds
            // that colour.
            activePanelBackColor = panelBackground.BackColor;
        }

        protected override void WndProc(ref Message m)
        {
            bool discard = false;
            // Hit-test and mouse-move messages that fall inside a 10px band along the edges are
            // answered here and are not passed to the base handler.
            if ((m.Msg == 0x84) ||
                (m.Msg == 0x0200))
            {
                Size s = this.Size;
                // LParam packs x in the low word and y in the high word, which this Point
                // constructor splits. A 64-bit process gets them zero-extended, so a negative y
                // is cut back to its low 32 bits rather than range-checked.
                Point mousePositionAbsolute = new Point((int)m.LParam.ToInt64());
                // WM_MOUSEMOVE already carries client coordinates; only the hit test's are screen ones.
                Point mousePositionRelative = m.Msg == 0x0200 ? mousePositionAbsolute : this.PointToClient(mousePositionAbsolute);
                // The rectangles are rebuilt for every message from the current Size. Example: at
                // the designer size of 474 by 215, the point (470, 100) lies in the HTRIGHT
                // rectangle (464, 10, 10, 195).
                Dictionary<uint, Rectangle> resizeCodes = new Dictionary<uint, Rectangle>
                        {
                            // Corners have 10px by 10px area where resize should trigger
                            { 0x10, new Rectangle(0, s.Height - 10, 10, 10) }, //0x0010 = HTBOTTOMLEFT
                            { 0xF, new Rectangle(10, s.Height - 10, s.Width - 20, 10) }, //0x000F = HTBOTTOM
                            { 0x11, new Rectangle(s.Width - 10, s.Height - 10, 10, 10) }, //0x0011 = HTBOTTOMRIGHT
                            { 0xB, new Rectangle(s.Width - 10, 10, 10, s.Height - 20) }, //0x000B = HTRIGHT
                            { 0xE, new Rectangle(s.Width - 10, 0, 10, 10) }, //0x000E = HTTOPRIGHT
                            { 0xC, new Rectangle(10, 0, (s.Width - 20), 10) }, //0x000C = HTTOP
                            { 0xD, new Rectangle(0, 0, 10, 10) }, //0x000D = HTTOPLEFT
                            { 0xA, new Rectangle(0, 10, 10, s.Height - 20) } //0x000A = HTLEFT
                        };
                // For sizes of at least 20 by 20 the rectangles don't overlap, so at most one of
                // them matches.
                foreach (KeyValuePair<uint, Rectangle> kv in resizeCodes)
                {
                    if (kv.Value.Contains(mousePositionRelative))
                    {
                        m.Result = (IntPtr)kv.Key;
                        discard = true;
                        break;
                    }
                }
            }
            // Points outside the bands, and all other messages, get the default handling.
            if (!discard)
                base.WndProc(ref m);
        }

        /// <summary>
        /// Handler for the page's TabIconUpdated event; it reloads the header image and window icon
        /// from the image list entry at the page's ImageIndex, or clears both when there is no
        /// index.
        /// </summary>
        private void DoIconUpdate(object sender, EventArgs e)
        {
            if (tabPage.ImageIndex >= 0)
            {
                imIcon = parent.ImageList.Images[tabPage.ImageIndex];
                Icon = Icon.FromHandle(new Bitmap(imIcon).GetHicon());
                RefreshTitleBar();
            }
            else
            {
                Icon = null;
                imIcon = null;
            }
        }

        /// <summary>
        /// Sets both the header image and the window icon from the given image and repaints the
        /// header; the image must not be null, because a Bitmap is built from it.
        /// </summary>
        public void SetIcon(Image icon)
        {
            imIcon = icon;
            Icon = Icon.FromHandle(new Bitmap(imIcon).GetHicon());
            RefreshTitleBar();
        }

        /// <summary>
        /// Adding the control to safeZone takes it off the tab page, since a control has only one
        /// parent. The form's BackColor shows through the 1px Padding as the border.
        /// </summary>
        private void ControlForm_Load(object sender, EventArgs e)
        {
            control.Location = new Point(0, 0);
            control.Size = new Size(this.Width, this.Height);
            control.Dock = DockStyle.Fill;

            safeZone.Controls.Add(control);

            this.BackColor = activePanelBackColor; 

            // Dropshadow is created only at run time and is coloured like the active header.
            if (!DesignMode)
            {
                shadow = new Dropshadow(this)
                {
                    ShadowBlur = 16,
                    ShadowSpread = -12,
                    ShadowColor = activePanelBackColor
                };
                shadow.RefreshShadow();
            }
        }

        /// <summary>
        /// Passes the station and optional server to the hosted control first, then keeps them for
        /// the close notice.
        /// </summary>
        public void UpdateStation(IStation station, IServer server = null)
        {
            control.SetStation(station, server);
            stationInst = station;
            serverInst = server;
        }

        /// <summary>
        /// Moves the hosted control back onto its tab page, which removes it from safeZone.
        /// </summary>
        public void PrepareTab()
        {
            tabPage.Controls.Add(control);
        }

        /// <summary>
        /// Unsubscribes from the page, notifies the parent with the last station and server only
        /// while the page is not being disposed, and then disposes the form.
        /// </summary>
        private void ControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            shadow = null;
            tabPage.TabIconUpdated -= DoIconUpdate;
            if (!tabPage.Disposing)
                parent.ControlFormClose(this, stationInst, serverInst);
            Dispose();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Restores the active colours, shows the shadow in the active colour and makes this form
        /// the parent's SelectedWindow.
        /// </summary>
        private void ControlForm_Activated(object sender, EventArgs e)
        {
            panelBackground.BackColor = activePanelBackColor;
            BackColor = activePanelBackColor;
            RefreshTitleBar();

            if (shadow != null)
            {
                shadow.ShadowColor = activePanelBackColor;
                shadow.RefreshShadow();
            }
            parent.SelectedWindow = this;
        }

        /// <summary>
        /// Switches to the inactive colour with a black shadow. SelectedWindow is cleared only if
        /// it still points at this form, so a selection made by another window is kept.
        /// </summary>
        private void ControlForm_Deactivate(object sender, EventArgs e)
        {
            panelBackground.BackColor = inactivePanelColor;
            BackColor = inactivePanelColor;
            RefreshTitleBar();

            if (shadow != null)
            {
                shadow.ShadowColor = Color.Black;
                shadow.RefreshShadow();
            }

            if (parent.SelectedWindow == this)
                parent.SelectedWindow = null;
        }

        /// <summary>
        /// Update flushes the close button's pending paint, then invalidating the header redraws
        /// the icon and the title.
        /// </summary>
        private void RefreshTitleBar()
        {
            closeButton.Update();
            panelBackground.Invalidate();
        }

        private void panelBackground_MouseDown(object sender, MouseEventArgs e)
        {
            // The start point is given in this form's client coordinates, while later moves pass
            // screen coordinates.
            parent.ControlFormMoveBeginRequest(this, PointToClient(Cursor.Position));
            moving = true;
        }

        private void panelBackground_MouseMove(object sender, MouseEventArgs e)
        {
            if (moving)
                parent.ControlFormMoveRequest(this, e, Cursor.Position);
        }

        // ReSharper disable once InconsistentNaming
        private void panelBackground_MouseUp(object sender, MouseEventArgs e)
        {
            if (moving)
            {
                parent.ControlFormMoveStopRequest(this);
                moving = false;
            }
        }

        private void panelBackground_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the header toggles the form between maximized and normal.
            WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
        }

        /// <summary>
        /// Example: with the 1px left padding and a 16px icon, the icon is drawn at (7, 4) and the
        /// text starts 23px to the right of the header's X. The close button's width is then taken
        /// off the text width, and a title that is too long gets an ellipsis.
        /// </summary>
        private void panelBackground_Paint(object sender, PaintEventArgs e)
        {
            Graphics graph = e.Graphics;
            // The header sits at (1, 1) inside the form's padding, so moving Y up by one puts the
            // text box at Y 0.
            Rectangle bounds = panelBackground.Bounds;
            bounds.Y -= 1;
            
            if (imIcon != null)
            {
                int destWidth = imIcon.Width;
                int destHeight = imIcon.Height;

                // Larger images are scaled down to 16px per side, and smaller ones keep their
                // size.
                if (destWidth > 16)
                    destWidth = 16;

                if (destHeight > 16)
                    destHeight = 16;

                var designatedArea = new Rectangle(Padding.Left + 6, 5, destWidth, destHeight);
                designatedArea.Y -= 1;
                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graph.DrawImage(imIcon, designatedArea);
                bounds.Width = bounds.Width - (Padding.Left + 6 + destWidth);
                bounds.X = bounds.X + Padding.Left + 6 + destWidth;
            }

            bounds.Width -= closeButton.Width;

            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            TextRenderer.DrawText(graph, Text, Font, bounds, panelBackground.ForeColor, 
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);

            
        }

        private void ControlForm_Resize(object sender, EventArgs e)
        {
            // Redraws the shadow to fit the new size; the shadow is null before Load and after
            // close.
            shadow?.RefreshShadow();
        }

        private void closeButton_MouseEnter(object sender, EventArgs e)
        {
            // Shows the active close image while the pointer is over the button.
            closeButton.Image = Resources.closeTab;
        }

        private void closeButton_MouseLeave(object sender, EventArgs e)
        {
            closeButton.Image = Resources.closeTabInactive;
        }
    }

    /// <summary>
    /// Panel subclass that exposes the protected SetStyle, so ControlForm can set the header's
    /// paint styles.
    /// </summary>
    public class HeaderBar : System.Windows.Forms.Panel
    {
        public HeaderBar() : base()
        {
            DoubleBuffered = true;
        }

        public void SetStyle(ControlStyles flag, bool value)
        {
            base.SetStyle(flag, value);
        }
    }
}
