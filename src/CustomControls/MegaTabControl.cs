using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BrileDor.DetailTabs;

namespace BrileDor.CustomControls
{
    /// <summary>
    /// Tab control whose pages are MegaTabPage instances; a page can be closed from the header,
    /// marked, or moved into its own ControlForm and back. Every page in TabPages is cast to
    /// MegaTabPage, so a plain TabPage added here makes painting and the menu throw.
    /// </summary>
    public class MegaTabControl : TabControl
    {
        #region Global Variables

        private TabSizeMode _defaultSizeMode;
        private Size _defaultSize;
        private ContextMenuStrip _CMS;
        private MegaTabPage _lastClickedTab;
        private int _hotTabIndex = -1;
        private string _toolTipText;
        private ToolTip closeTabToolTip;
        private bool closeTabToolTipShowing;
        private Point mouseDragStart;
        private bool couldDrag;
        private bool DragOut;
        private ControlForm dragOutDest;
        private int dragOutSrcPos = -1;
        private List<ControlForm> DetachedControls;

        #endregion Global Variables

        #region Events

        public delegate void ClosingTabEvent(object sender, MegaTabPage tabClosing);

        public event ClosingTabEvent ClosingTab;

        #endregion Events

        #region Properties

        [Browsable(false)]
        public MegaTabPage SelectedTab
        {
            get
            {
                // While this control has focus, or no detached window is selected, the answer is
                // the docked page; otherwise it is the page shown in the selected window.
                if (Focused || SelectedWindow == null || DesignMode)
                    return (MegaTabPage)base.SelectedTab;
                else
                    return SelectedWindow.SelectedTab;
            }
            set
            {
                // Goes through the SelectTab override so that a page living in a detached window
                // is brought forward instead of being passed to the base control, which does not
                // hold it.
                SelectTab(value);
            }
        }

        [ReadOnly(true)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlForm SelectedWindow
        {
            get
            {
                return selectedWindow;
            }
            set
            {
                // Passing null only raises selection events when the parent has focus; otherwise
                // the change is silent.
                selectedWindow = value;
                if (value != null)
                {
                    // Index -1 tells handlers that the page is not in TabPages but in a detached
                    // window.
                    OnSelected(new TabControlEventArgs(value.SelectedTab, -1, TabControlAction.Selected));
                    OnSelectedIndexChanged(new EventArgs());
                }
                else if (Parent.Focused)
                {
                    OnSelected(new TabControlEventArgs(SelectedTab, SelectedIndex, TabControlAction.Selected));
                    OnSelectedIndexChanged(new EventArgs());
                }
            }
        }

        public bool Closeable { get; set; }

        private int CloseButtonHeight
        {
            get
            {
                if (!Closeable)
                    return 0;
                // Ties the close button size to the font, so a larger font gives a larger button
                // and less room for text.
                return FontHeight - 2;
            }
        }

        private int HotTabIndex
        {
            get
            {
                return _hotTabIndex;
            }
            set
            {
                // Repaints only when the index changes, since mouse moves arrive much more often
                // than the hot tab changes.
                if (_hotTabIndex != value)
                {
                    _hotTabIndex = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool HeaderVisible
        {
            get
            {
                // A width of 1 is the hidden marker set below, so any wider item size counts as
                // visible.
                return ItemSize.Width > 1;
            }

            private set
            {
                // Showing restores the saved size and mode, so it depends on a previous hide
                // having stored them.
                if (value)
                {
                    ItemSize = _defaultSize;
                    SizeMode = _defaultSizeMode;
                }
                else if (ItemSize.Width > 1)
                {
                    _defaultSize = ItemSize;
                    _defaultSizeMode = SizeMode;
                    ItemSize = new Size(1, 1);
                    // Fixed mode is needed for the 1x1 item size to apply; under normal mode the
                    // tabs size themselves to their text.
                    SizeMode = TabSizeMode.Fixed;
                }
            }
        }

        public Color ActiveTabColor { get; set; }

        public Color InactiveTabColor { get; set; }

        public bool BlendWithWindow { get; set; }

        [Editor(typeof(TabpageExCollectionEditor), typeof(UITypeEditor))]
        public new TabPageCollection TabPages
        {
            get
            {
                return base.TabPages;
            }
        }

        #endregion Properties

        #region System.Windows.Forms.TabControl Extentions/Methods/Overrides

        public MegaTabControl()
        {
            InitializeComponent();

            // UserPaint lets OnPaint and OnPaintBackground draw the custom tab shapes in place of
            // the native ones.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // _lastClickedTab is still null here, so this menu is empty; the real menu is rebuilt
            // on each right click.
            _CMS = GetCMS();
            _lastClickedTab = null;

            closeTabToolTip = new ToolTip();
            closeTabToolTipShowing = false;

            DetachedControls = new List<ControlForm>();
        }

        private ContextMenuStrip GetCMS()
        {
            ContextMenuStrip cms = new ContextMenuStrip();

            // Items are added in a fixed order, so the indexes below are 0 for Close Other Tabs, 1
            // for the separator and 2 for Close Tab.
            if (_lastClickedTab != null && Closeable)
            {
                cms.Items.Add("Close Other Tabs", null, TabItem_CloseOthers_Clicked);
                cms.Items.Add("-");
                cms.Items.Add("Close Tab", null, TabItem_Closed_Clicked);

                if (!_lastClickedTab.IsCloseable)
                    cms.Items[2].Enabled = false;// close tab button
                else if (GetClosableTabCount() < 1)
                    cms.Items[0].Enabled = false;// close others
            }

            return cms;
        }

        private int GetClosableTabCount()
        {
            int count = 0;

            foreach (MegaTabPage page in TabPages)
            {
                if (page.IsCloseable)
                    count++;
            }

            return count;
        }

        private MegaTabPage GetTabUnderMouse(Point position)
        {
            // Takes a screen point and converts it to client coordinates for every tab it checks.
            for (int i = 0; i < TabCount; i++)
            {
                if (GetTabRect(i).Contains(PointToClient(position)))
                    return (MegaTabPage)TabPages[i];
            }

            return null;
        }

        private void CloseLastClickedTab()
        {
            if (_lastClickedTab != null && Closeable && _lastClickedTab.IsCloseable)
            {
                closeTab(this, _lastClickedTab);
                return;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Applies the font to the native control once its handle exists; an earlier font
            // change has no handle to send to.
            OnFontChanged(EventArgs.Empty);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The handle made by ToHfont is never released here, so every font change creates
            // another GDI font object.
            IntPtr hFont = Font.ToHfont();
            // An lParam other than zero asks the control to redraw with the new font at once.
            SendMessage(Handle, WM_SETFONT, hFont, new IntPtr(-1));
            SendMessage(Handle, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
            UpdateStyles();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TCHITTESTINFO info = new TCHITTESTINFO(e.X, e.Y);
            // The native hit test returns -1 when the point is over no tab, and -1 also clears the
            // hover highlight.
            HotTabIndex = SendMessage(this.Handle, TCM_HITTEST, IntPtr.Zero, ref info);
            Invalidate();

            if (SelectedIndex > -1 && Closeable && SelectedTab.IsCloseable)
            {
                Point clientMousePosition = PointToClient(Cursor.Position);
                Rectangle rect = GetCloseButtonRect(SelectedIndex);

                // The flag makes the tooltip show once when the pointer enters the button and hide
                // once when it leaves, rather than being shown again on every move.
                if (rect.Contains(clientMousePosition) && !closeTabToolTipShowing)
                {
                    closeTabToolTipShowing = true;

                    if (TabPages[SelectedIndex].ToolTipText != "")
                        _toolTipText = TabPages[SelectedIndex].ToolTipText;
                    TabPages[SelectedIndex].ToolTipText = "";

                    try
                    {
                        // Moves the tooltip below the cursor; if the baseline query fails, 60% of
                        // the cursor height is used.
                        clientMousePosition.Y += Cursor.Current.GetBaseLineHeight();
                    }
                    catch (Exception)
                    {
                        clientMousePosition.Y += (int)(Cursor.Current.Size.Height * 0.6);
                    }

                    closeTabToolTip.Show("Close Tab", this, clientMousePosition, 5000);
                }
                else if (!rect.Contains(clientMousePosition) && closeTabToolTipShowing)
                {
                    closeTabToolTipShowing = false;
                    closeTabToolTip.Hide(this);
                    TabPages[SelectedIndex].ToolTipText = _toolTipText;
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HotTabIndex = -1;
        }

        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);

            return;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);

            // The unselected tabs are painted first and the selected one last, so its wider
            // outline lies over its neighbours.
            if (HeaderVisible)
            {
                for (int i = 0; i < TabCount; i++)
                {
                    if (i != SelectedIndex)
                        DrawTabBackground(pevent.Graphics, i);
                }
            }

            int tabBottom = 0;
            if (TabPages.Count > 0)
            {
                Rectangle tabRect = GetTabRect(0);
                // Draws the line under the headers 3 pixels below the tab height, using the first
                // tab as the measure for all tabs.
                pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(0, tabRect.Height + 3), new Point(Width, tabRect.Height + 3));
                tabBottom += tabRect.Height + 3;
            }
            pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(0, tabBottom), new Point(0, Height));
            pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(Width, tabBottom), new Point(Width, Height));
            if (SelectedIndex > -1 && HeaderVisible)
                DrawTabBackground(pevent.Graphics, SelectedIndex);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!HeaderVisible)
                return;

            for (int i = 0; i < TabCount; i++)
                DrawTabContent(e.Graphics, i);
        }

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref TCHITTESTINFO lParam);

        const int WM_NULL = 0;
        const int WM_SETFONT = 0x0030;
        const int WM_FONTCHANGE = 0x001D;
        const int WM_MOUSEDOWN = 513;

        const int TCM_FIRST = 0x1300;
        /// <summary>
        /// Native tab control message numbers count up from TCM_FIRST; these must match what the
        /// Windows tab control expects.
        /// </summary>
        const int TCM_HITTEST = (TCM_FIRST + 13);
        const int TCM_SETPADDING = (TCM_FIRST + 43);

        /// <summary>
        /// Its layout has to match the native hit-test structure: a point followed by a flags
        /// field.
        /// </summary>
        private struct TCHITTESTINFO
        {
            public Point pt;
            public TCHITTESTFLAGS flags;
            public TCHITTESTINFO(int x, int y)
            {
                pt = new Point(x, y);
                flags = TCHITTESTFLAGS.TCHT_NOWHERE;
            }
        }

        [Flags]
        private enum TCHITTESTFLAGS
        {
            TCHT_NOWHERE = 0x01,
            TCHT_ONITEMICON = 0x02,
            TCHT_ONITEMLABEL = 0x04,
            TCHT_ONITEM = TCHT_ONITEMICON | TCHT_ONITEMLABEL,
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // WM_MOUSEDOWN is 513, the left button down message, so only left clicks on the close
            // button of the selected page close it.
            if (m.Msg == WM_MOUSEDOWN && !DesignMode && SelectedIndex > -1 && SelectedTab.IsCloseable && Closeable)
            {
                Point clientMousePosition = PointToClient(Cursor.Position);

                if (GetCloseButtonRect(SelectedIndex).Contains(clientMousePosition))
                {
                    closeTab(this, SelectedTab);
                    // Turning the message into WM_NULL before the base control sees it keeps the
                    // click from reselecting tabs on a page that is already closed.
                    m.Msg = WM_NULL;
                }
            }

            base.WndProc(ref m);
        }

        private IntPtr MAKELPARAM(int lo, int hi)
        {
            // Packs the low 16 bits of lo with hi shifted up; for example lo=5, hi=2 gives
            // 0x00020005.
            return new IntPtr(((hi << 16) | (lo & 0xFFFF)));
        }

        #endregion System.Windows.Forms.TabControl Extentions/Methods/Overrides

        #region Private Methods

        private void DrawTabBackground(Graphics graphics, int id)
        {
            if (id < 0)
                return;

            Rectangle bounds = GetTabRect(id);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // d is the horizontal inset of the top corners of the rounded outline.
            int d = 7;
            MegaTabPage mtp = (MegaTabPage)TabPages[id];

            if (id == SelectedIndex)
            {//Selected tab
                // The selected tab is raised 1 pixel and extended 5 pixels down, so it overlaps
                // the frame line and looks joined to the page.
                bounds.Y -= 1;
                bounds.Height += 5;

                Point p0 = new Point(bounds.X - 6, (bounds.Y + bounds.Height) - 2);
                // The first tab sits at the left edge, so its lower left flare is narrowed from 6
                // to 3 pixels to stay inside the control.
                if (id == 0)
                    p0 = new Point(bounds.X - 3, (bounds.Y + bounds.Height) - 2);
                Point p1 = new Point(bounds.X - 1, (bounds.Y + bounds.Height) - 6);
                Point p2 = new Point(bounds.X, (bounds.Y + bounds.Height) - 12);
                Point p3 = new Point(bounds.X, bounds.Y + 10);
                Point p4 = new Point(bounds.X + 2, bounds.Y + 2);
                Point p5 = new Point(bounds.X + d, bounds.Y);

                Point p6 = new Point((bounds.X + bounds.Width) - d, bounds.Y);
                Point p7 = new Point((bounds.X + bounds.Width) - 2, bounds.Y + 2);
                Point p8 = new Point(bounds.X + bounds.Width, bounds.Y + 10);
                Point p9 = new Point(bounds.X + bounds.Width, (bounds.Y + bounds.Height) - 12);
                Point p10 = new Point((bounds.X + bounds.Width) + 1, (bounds.Y + bounds.Height) - 6);
                Point p11 = new Point((bounds.X + bounds.Width) + 6, (bounds.Y + bounds.Height) - 2);

                Point[] points = { p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11 };

                GraphicsPath path = new GraphicsPath();
                // Uses 11 segments across the 12 points with a low tension of 0.05, so the outline
                // stays close to straight lines with only slightly rounded corners.
                path.AddCurve(points, 0, 11, 0.05f);

                Blend blend = new Blend();
                if (BlendWithWindow)
                {
                    // With these factors the gradient stays transparent until 80% of the height
                    // and then ramps to the full colour at the bottom, so the tab fades into the
                    // page.
                    blend.Factors = new float[]{0.0F, 0, 0.0F, 0.0F, 0.1F, 1.0F};
                    blend.Positions = new float[]{0.0F, 0.2F, 0.4F, 0.6F, 0.8F, 1.0F};
                }

                if (mtp.BackColor != DefaultBackColor && !mtp.UseVisualStyleBackColor)
                {
                    using (Brush br = new SolidBrush(ActiveTabColor))
                    {
                        graphics.FillPath(br, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (LinearGradientBrush br = new LinearGradientBrush(new Point(bounds.X, bounds.Y), new Point(bounds.X, (bounds.Y + bounds.Height) - 2), Color.FromArgb(0, mtp.BackColor), mtp.BackColor))
                        {
                            br.Blend = blend;
                            graphics.FillPath(br, path);
                        }
                    }
                }
                else
                {
                    using (Brush br = new SolidBrush(ActiveTabColor))
                    {
                        graphics.FillPath(br, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (LinearGradientBrush br = new LinearGradientBrush(new Point(bounds.X, bounds.Y), new Point(bounds.X, (bounds.Y + bounds.Height) - 2), Color.FromArgb(0, SystemColors.Window), SystemColors.Window))
                        {
                            br.Blend = blend;
                            graphics.FillPath(br, path);
                        }
                    }
                }

                graphics.DrawPath(SystemPens.WindowFrame, path);
            }
            else if (_hotTabIndex == id && HotTrack && dragOutDest == null)
            {//Tab under mouse
                bounds.Height += 5;

                Point p0 = new Point(bounds.X - 6, (bounds.Y + bounds.Height) - 2);
                Point p1 = new Point(bounds.X - 1, (bounds.Y + bounds.Height) - 6);
                Point p2 = new Point(bounds.X, (bounds.Y + bounds.Height) - 12);
                Point p3 = new Point(bounds.X, bounds.Y + 10);
                Point p4 = new Point(bounds.X + 2, bounds.Y + 2);
                Point p5 = new Point(bounds.X + d, bounds.Y);

                Point p6 = new Point((bounds.X + bounds.Width) - d, bounds.Y);
                Point p7 = new Point((bounds.X + bounds.Width) - 2, bounds.Y + 2);
                Point p8 = new Point(bounds.X + bounds.Width, bounds.Y + 10);
                Point p9 = new Point(bounds.X + bounds.Width, (bounds.Y + bounds.Height) - 12);
                Point p10 = new Point((bounds.X + bounds.Width) + 1, (bounds.Y + bounds.Height) - 6);
                Point p11 = new Point((bounds.X + bounds.Width) + 6, (bounds.Y + bounds.Height) - 2);

                Point[] points = { p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11 };

                GraphicsPath path = new GraphicsPath();
                path.AddCurve(points, 0, 11, 0.05f);

                if (mtp.BackColor != DefaultBackColor && !mtp.UseVisualStyleBackColor)
                {
                    using (Brush br = new SolidBrush(Color.FromArgb(150, mtp.BackColor)))
                    {
                        graphics.FillPath(br, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (Brush br = new LinearGradientBrush(new Point(bounds.X, bounds.Y), new Point(bounds.X, (bounds.Y + bounds.Height)), Color.FromArgb(0, Color.Black), Color.FromArgb(20, Color.Black)))
                        {
                            graphics.FillPath(br, path);
                        }
                    }
                }
                else
                {
                    using (Brush br = new SolidBrush(Color.FromArgb(150, SystemColors.Window)))
                    {
                        graphics.FillPath(br, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (Brush br = new LinearGradientBrush(new Point(bounds.X, bounds.Y), new Point(bounds.X, (bounds.Y + bounds.Height)), Color.FromArgb(0, Color.Black), Color.FromArgb(20, Color.Black)))
                        {
                            graphics.FillPath(br, path);
                        }
                    }
                }

                graphics.DrawPath(SystemPens.WindowFrame, path);
            }
            else if (id != 0 && SelectedIndex + 1 != id)
            {//Separator
                // A separator is also skipped next to a highlighted tab, since its outline covers
                // that edge.
                if (!(_hotTabIndex + 1 == id && dragOutDest == null && HotTrack))
                {
                    bounds.Height += 1;
                    using (Brush br = new LinearGradientBrush(new Point(bounds.X, 0), new Point(bounds.X, bounds.Height+3), SystemColors.Control, SystemColors.WindowFrame))
                    {
                        using (Pen p = new Pen(br))
                        {
                            graphics.DrawLine(p, new Point(bounds.X, 0), new Point(bounds.X, bounds.Height+3));
                        }
                    }
                }
            }

            // A mark shows only on unselected tabs, and selecting a tab clears its mark, so marks
            // mean "needs attention" until the tab is visited.
            if (mtp.Mark != TabMarkType.mtNone && id != SelectedIndex)
                CreateTabMark(graphics, id);
            else if (this.SelectedIndex == id)
                mtp.Mark = TabMarkType.mtNone;
        }

        private void DrawTabContent(Graphics graphics, int id)
        {
            // Despite its name, this is true only when the selected tab can be closed; it decides
            // whether the close button is drawn.
            bool isSelectedTab = id == SelectedIndex && ((MegaTabPage)TabPages[id]).IsCloseable;
            bool sideLayout = Alignment >= TabAlignment.Left;

            Image img = null;

            if (ImageList != null)
            {
                TabPage page = TabPages[id];
                if (page.ImageIndex > -1 && page.ImageIndex < ImageList.Images.Count)
                    img = ImageList.Images[page.ImageIndex];
                if (page.ImageKey.Length > 0 && ImageList.Images.ContainsKey(page.ImageKey))
                    img = ImageList.Images[page.ImageKey];
            }

            Rectangle r = GetTabRect(id);

            // For side alignments the content is drawn in an unrotated bitmap with width and
            // height swapped, then rotated into place below.
            Rectangle outRect = sideLayout
                ? new Rectangle(0, 0, r.Height, r.Width)
                : new Rectangle(Point.Empty, r.Size);

            if (id == SelectedIndex)
                outRect.Y -= 1;

            Rectangle textRect = outRect;
            textRect.Offset(3, 0);
            if (img != null)
            {
                textRect.Width -= (img.Width + Padding.X);
                textRect.X += (img.Width + Padding.X);
            }
            if (id == SelectedIndex && Closeable && ((MegaTabPage)TabPages[id]).IsCloseable)
                textRect.Width -= CloseButtonHeight - 2;

            Color fColor = id == SelectedIndex || (id == _hotTabIndex && HotTrack)
                                ? TabPages[id].BackColor == DefaultBackColor ? DefaultForeColor : SelectedIndex == id ? Color.White : Color.Black
                                : ForeColor;

            using (Bitmap outBitmap = new Bitmap(outRect.Width, outRect.Height))
            {
                using (Graphics tgfx = Graphics.FromImage(outBitmap))
                {
                    tgfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    Font tFont = Font;
                    TextRenderer.DrawText(tgfx, TabPages[id].Text, tFont, textRect, fColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);

                    if (isSelectedTab && Closeable)
                    {
                        // The close button is drawn into the bitmap at the right edge; this spot
                        // is meant to match GetCloseButtonRect, which does the hit testing.
                        Rectangle bounds = new Rectangle(outRect.Right - CloseButtonHeight - 2, 1, CloseButtonHeight, CloseButtonHeight);
                        bounds.Offset(-2, (outRect.Height - bounds.Height) / 3);
                        DrawCloseButton(tgfx, bounds);
                    }

                    if (img != null)
                    {
                        Rectangle imgRect = new Rectangle(Padding.X, 1, img.Width, img.Height);
                        imgRect.Offset(0, (outRect.Height - imgRect.Height) / 2);
                        if (id == SelectedIndex)
                            imgRect.Y -= 1;
                        tgfx.DrawImage(img, imgRect);
                    }
                }

                if (sideLayout)
                {
                    if (Alignment == TabAlignment.Left)
                        outBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    else
                        outBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                graphics.DrawImage(outBitmap, r);
            }
        }

        private void DrawCloseButton(Graphics graphics, Rectangle bounds)
        {
            Point clientMousePosition = PointToClient(Cursor.Position);

            // The button is drawn in its active look while the pointer is over it; OnMouseMove
            // invalidates on each move, which keeps this up to date.
            if (GetCloseButtonRect(SelectedIndex).Contains(clientMousePosition))
                graphics.DrawImage(BrileDor.Properties.Resources.closeTab, bounds);
            else
                graphics.DrawImage(BrileDor.Properties.Resources.closeTabInactive, bounds);
        }

        private Rectangle GetCloseButtonRect(int id)
        {
            Rectangle bounds = GetTabRect(id);
            Rectangle buttonBounds = new Rectangle(bounds.Left, bounds.Top, CloseButtonHeight, CloseButtonHeight);
            // The button is moved 4 pixels left and down by a third of the free height; for
            // example a 20 pixel tab with a 13 pixel button gives an offset of 2.
            buttonBounds.Offset(-4, (bounds.Height - buttonBounds.Height) / 3);

            switch (Alignment)
            {
                case TabAlignment.Left:
                    buttonBounds.Offset((bounds.Width - buttonBounds.Width) / 3, 0);
                    break;
                case TabAlignment.Right:
                    buttonBounds.Offset((bounds.Width - buttonBounds.Width) / 3, bounds.Height - buttonBounds.Height);
                    break;
                default:
                    buttonBounds.Offset(bounds.Width - buttonBounds.Width, (bounds.Height - buttonBounds.Height) / 3);
                    break;
            }

            return buttonBounds;
        }

        #endregion Private Methods

        #region Event Handlers

        private void TabItem_Closed_Clicked(object sender, EventArgs e)
        {
            CloseLastClickedTab();
        }

        private void TabItem_CloseOthers_Clicked(object sender, EventArgs e)
        {
            if (Closeable == false)
                return;

            // The clicked tab is selected first so that the selection does not fall on a tab that
            // is about to be removed.
            if (SelectedTab != _lastClickedTab)
                SelectTab(_lastClickedTab);

            // Each closeTab removes a page from TabPages during this loop over the same
            // collection.
            foreach (MegaTabPage page in TabPages)
            {
                if (page.IsCloseable && page != _lastClickedTab)
                    closeTab(this, page);
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            UpdateTabView();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            UpdateTabView();
        }

        private void UpdateTabView()
        {
            // Headers are not toggled during a drag, so that the strip used as the drop target
            // stays where it is.
            if (dragOutDest == null)
                HeaderVisible = TabPages.Count > 1;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Records the tab under the pointer for every button, so the context menu and middle
            // click both act on it; this is null when no tab is under the pointer.
            _lastClickedTab = GetTabUnderMouse(Cursor.Position);

            if (e.Button == MouseButtons.Right)
            {
                _CMS = GetCMS();
                if (_CMS.Items.Count > 0)
                    _CMS.Show(Cursor.Position);
            }

            if (e.Button == MouseButtons.Middle)
                CloseLastClickedTab();
        }

        public void SetMarked(MegaTabPage page, TabMarkType tmt = TabMarkType.mtGreen)
        {
            if (page == null)
                return;
            page.Mark = tmt;
            Invalidate();
        }

        private void CreateTabMark(Graphics graphics, int id)
        {
            Rectangle bounds = GetTabRect(id);
            MegaTabPage mtp = (MegaTabPage)TabPages[id];

            // The ellipse starts three quarters of the way down the tab and is half its width, so
            // it sits at the bottom centre.
            Rectangle gRect = new Rectangle((bounds.X + (bounds.Width / 4)), (bounds.Y + ((bounds.Height / 4) * 3)), (bounds.Width / 2), bounds.Height);

            using (GraphicsPath circlePath = new GraphicsPath())
            {
                circlePath.AddEllipse(gRect);

                using (PathGradientBrush pgBrush = new PathGradientBrush(circlePath))
                {
                    pgBrush.CenterPoint = new PointF(gRect.X + (gRect.Width / 2f), gRect.Y + (gRect.Height / 2f));

                    if (mtp.Mark == TabMarkType.mtGreen)
                        pgBrush.CenterColor = Color.FromArgb(150, 0, 255, 0);
                    else if (mtp.Mark == TabMarkType.mtRed)
                        pgBrush.CenterColor = Color.FromArgb(150, 255, 0, 0);

                    pgBrush.SurroundColors = new Color[] { Color.FromArgb(0, 255, 255, 255) };
                    // Zero focus scales make the colour fade straight from the centre, giving a
                    // soft dot.
                    pgBrush.FocusScales = new PointF(0.0f, 0.0f);

                    graphics.FillRectangle(pgBrush, gRect);
                }
            }
        }

        #region Dragging

        public void DetachTab(MegaTabPage tp)
        {
            // A page that cannot depart is left in place.
            if (tp.CanDepart)
            {
                ControlForm newForm = new ControlForm(this, tp);
                DetachedControls.Add(newForm);
                // When the page is disposed, DisposedTab closes the window that holds it.
                tp.Disposed += new EventHandler(DisposedTab);
                TabPages.Remove(tp);
                UpdateTabView();
                newForm.ClientSize = new Size(tp.Width, tp.Height);
                newForm.StartPosition = FormStartPosition.CenterScreen;
                newForm.Show();
                // If the new window lands where an earlier detached window is, it is shifted 23
                // pixels right and down; it is shifted at most once for each window it matches.
                foreach (ControlForm form in DetachedControls)
                {
                    if (form.Location.X == newForm.Location.X)
                        if (form.Location.Y == newForm.Location.Y)
                        {
                            if (form != newForm)
                            {
                                Point newLoc = new Point(newForm.Location.X + 23, newForm.Location.Y + 23);
                                newForm.Location = newLoc;
                            }
                        }
                }
            }
        }

        private ControlForm selectedWindow;

        public void ControlFormMoveBeginRequest(object sender, Point mouseControlLocation)
        {
            // Begins a drag started from a detached window's own header; DragOut is already true
            // because the page is outside.
            if (sender is ControlForm && !couldDrag)
            {
                mouseDragStart = mouseControlLocation;
                couldDrag = true;
                DragOut = true;
                dragOutDest = (ControlForm)sender;
            }
        }

        public void ControlFormMoveRequest(object sender, MouseEventArgs e, Point mouseScreenLocation)
        {
            if (sender is ControlForm && DragOut)
                HandleControlFormPosition(this.PointToClient(mouseScreenLocation));
        }

        public void ControlFormMoveStopRequest(object sender)
        {
            if (couldDrag && sender is ControlForm)
                HandleControlFormPositionEnd();
        }

        private void MegaTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                HandleControlFormPosition(e.Location);
        }

        /// <summary>
        /// Mouse location must be relative to the top left corner of MegaTabControl
        /// </summary>
        /// <param name="mouseLocation"></param>
        private void HandleControlFormPosition(Point mouseLocation)
        {
            // The first move with the left button held records the grab point, so later positions
            // are relative to where the drag started.
            if (SelectedTab != null && TabPages.Count > 0)
            {
                if (SelectedTab.CanDepart && !couldDrag)
                {
                    Console.WriteLine("Marking our location...");
                    mouseDragStart = new Point(mouseLocation.X, mouseLocation.Y);
                    couldDrag = true;
                }

                if (couldDrag)
                {
                    // r is the header strip; dropping inside it puts the window's page back as a
                    // tab. r2 is never used.
                    Rectangle r = this.Bounds;
                    r.Height = GetTabRect(0).Height + 3;
                    Rectangle r2 = this.Bounds;
                    r2.Height -= r.Height;
                    r2.Y += r.Height;
                    // Bounds is in parent coordinates but mouseLocation is client-relative, so the
                    // test only lines up while the control sits at the parent's origin.
                    if (r.Contains(mouseLocation) && DragOut)
                    {//pop back in
                        DragOut = false;
                        Console.WriteLine("We are dragging in...");
                        if (dragOutDest != null)
                        {
                            // Headers are shown before the page is re-added, because UpdateTabView
                            // is suppressed while dragOutDest is set.
                            HeaderVisible = true;
                            DetachedControls.Remove(dragOutDest);
                            dragOutDest.PrepareTab(); // in case of a modal dialog
                            // Move controls from the control form to the tab
                            dragOutDest.SelectedTab.Controls[0].Location = new Point(0, 0);
                            dragOutDest.SelectedTab.Controls[0].Size = new Size(dragOutDest.SelectedTab.Width, dragOutDest.SelectedTab.Height);
                            dragOutDest.SelectedTab.Controls[0].Dock = DockStyle.Fill;
                            // Place the tab where the user prefers
                            if (dragOutSrcPos < 0)
                                TabPages.Add(dragOutDest.SelectedTab);
                            else
                                TabPages.Insert(dragOutSrcPos, dragOutDest.SelectedTab);
                            // Select the tab
                            SelectTab(dragOutDest.SelectedTab);

                            // Hide the control form
                            dragOutDest.Close();
                        }
                    }
                    else
                    {
                        // Leaving the header strip takes out the selected page; DragOut stops this
                        // from repeating until the page is dropped back in.
                        if (!r.Contains(mouseLocation) && !DragOut)
                        {//pop out
                            DragOut = true;
                            Console.WriteLine("We are dragging out...");
                            dragOutSrcPos = SelectedIndex;
                            MegaTabPage mtp = SelectedTab;
                            dragOutDest = new ControlForm(this, mtp);
                            DetachedControls.Add(dragOutDest);
                            mtp.Disposed += new EventHandler(DisposedTab);
                            TabPages.Remove(mtp);
                            UpdateTabView();
                            // Keeps the cursor's offset from the window corner the same as it was
                            // at the grab point.
                            Point newLoc = new Point(Cursor.Position.X - mouseDragStart.X, Cursor.Position.Y - mouseDragStart.Y);
                            dragOutDest.Location = newLoc;
                            dragOutDest.ClientSize = new Size(Width, Height);
                            dragOutDest.Show();
                        }
                        else
                        {// Not all the way out or back in yet, so just update location
                            if (!r.Contains(mouseLocation) && dragOutDest != null)
                            {
                                Point newLoc = new Point(Cursor.Position.X - mouseDragStart.X, Cursor.Position.Y - mouseDragStart.Y);
                                dragOutDest.Location = newLoc;
                            }
                        }
                    }
                }
            }
        }

        private void MegaTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            HandleControlFormPositionEnd();
        }

        private void HandleControlFormPositionEnd()
        {
            // Clears the remembered origin only after a drag that moved a window, so a plain click
            // leaves nothing behind.
            if (couldDrag && dragOutDest != null)
            {
                dragOutSrcPos = -1;
                dragOutDest = null;
                UpdateTabView();
            }
            couldDrag = false;
            DragOut = false;
        }

        delegate void ControlFormCloseDelegate(ControlForm sender, Station stationInst, Server serverInst);

        public void ControlFormClose(ControlForm sender, Station stationInst, Server serverInst)
        {
            // A window can be closed from another thread; the call is posted to this control's
            // thread and any failure to post is logged.
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new ControlFormCloseDelegate(ControlFormClose), sender, stationInst, serverInst);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return;
            }

            // Ignored during a drag, since the drag-in code closes its window itself.
            if (dragOutDest != null)
                return;

            DetachedControls.Remove(sender);

            // A page that cannot be closed is never lost: closing its window puts it back as a
            // tab.
            if (!sender.SelectedTab.IsCloseable)
            {
                sender.PrepareTab();
                sender.SelectedTab.Controls[0].Location = new Point(0, 0);
                sender.SelectedTab.Controls[0].Size = new Size(sender.SelectedTab.Width, sender.SelectedTab.Height);
                sender.SelectedTab.Controls[0].Dock = DockStyle.Fill;
                TabPages.Add(sender.SelectedTab);
            }
            else
            {
                sender.SelectedTab.OnClosingTab(this);
                sender.SelectedTab.Dispose();
            }

            sender.Dispose();
        }

        #endregion Dragging

        protected virtual void closeTab(object sender, MegaTabPage mtp)
        {
            closeTabToolTip.Hide(this);

            // The page is removed before ClosingTab and OnClosingTab run, so handlers see it
            // already outside TabPages, and it is disposed right after.
            TabPages.Remove(mtp);

            ClosingTabEvent handler = ClosingTab;
            if (handler != null)
                handler(this, mtp);

            mtp.OnClosingTab(this);
            mtp.Dispose();

            UpdateTabView();
        }

        public void DisposedTab(object sender, EventArgs e)
        {
            // Special case for when a modal form is open for a pop-out tab
            if (sender is TabPage)
            {
                TabPage page = (TabPage)sender;
                foreach (ControlForm form in DetachedControls)
                {
                    if (form.SelectedTab == page)
                    {
                        form.Close();
                        return;
                    }
                }
            }
        }

        public MegaTabPage FindTabPageByName(string name)
        {
            foreach (MegaTabPage page in TabPages)
            {
                // Names are compared without case, and detached pages are searched after docked
                // ones; a null name throws.
                if (page.Name.ToLower() == name.ToLower())
                    return page;
            }
            foreach (ControlForm page in DetachedControls)
            {
                if (page.SelectedTab.Name.ToLower() == name.ToLower())
                    return page.SelectedTab;
            }

            return null;
        }

        #endregion Event Handlers

        //InitializeComponents
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MegaTabControl
            //
            SelectedIndexChanged += MegaTabControl_SelectedIndexChanged;
            TabIndexChanged += MegaTabControl_TabIndexChanged;
            this.MouseMove += new MouseEventHandler(MegaTabControl_MouseMove);
            this.MouseUp += new MouseEventHandler(MegaTabControl_MouseUp);
            this.ResumeLayout(false);
        }

        private void MegaTabControl_TabIndexChanged(object sender, EventArgs e)
        {
            UpdateTabView();
        }

        //so tabs on hidden control forms are properly seen as selected
        public void SelectTab(TabPage selectedTab)// this will always select the corresponding MegaTabPage object for selectedTab
        {
            // For a page held in a detached window, the window is brought forward and selection
            // events are raised with index -1.
            if (TabPages.Contains(selectedTab) || DesignMode)
                base.SelectTab(selectedTab);
            else
                foreach (ControlForm form in DetachedControls)
                {
                    if (form.SelectedTab == selectedTab)
                    {
                        form.BringToFront();
                        OnSelected(new TabControlEventArgs(form.SelectedTab, -1, TabControlAction.Selected));
                        OnSelectedIndexChanged(new EventArgs());
                    }
                }
        }

        private void MegaTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTabView();
        }

        /// <summary>
        ///     Provides a CollectionEditor for the TabPagesEx collection.
        /// </summary>
        internal class TabpageExCollectionEditor : CollectionEditor
        {
            public TabpageExCollectionEditor(Type type) : base(type)
            { }

            protected override Type CreateCollectionItemType()
            {
                return typeof(MegaTabPage);
            }
        }
    }
}
