/*
 * A tab control that paints its own tab strip, closes closeable pages from an X button, a context
 * menu or a middle click, and lets pages be torn off into ControlForm windows and dragged back in.
 * OnPaintBackground draws the tab shapes and frame lines, then OnPaint draws each tab's text,
 * image and close button. Drags are run by HandleControlFormPosition, fed either by the strip's
 * own mouse moves or by move requests from a ControlForm. The fields couldDrag, DragOut, CanTabIn
 * and dragOutDest carry the drag from DragTabOut to HandleControlFormPositionEnd and DragTabIn.
 * Detached windows stay listed in detachedControls, so selection, lookup and disposal still reach
 * pages that live outside the strip.
 */
using BrileDor.Inspector.Log;
using BrileDor.Properties;
using BrileDor.UI.DetailTabs;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using BrileDor.Inspector;
using System.Drawing.Drawing2D;

namespace BrileDor.UI.CustomControls
{
    /// <summary>
    /// Pages are cast to MegaTabPage by foreach loops and indexers throughout, so a page of any
    /// other TabPage type makes those casts throw InvalidCastException.
    /// </summary>
    public class MegaTabControl : TabControl
    {
        #region P/Invoke

        /// <summary>
        /// Win32 message constants and two SendMessage overloads; the second passes TCHITTESTINFO
        /// by reference so the native call can write back its flags.
        /// </summary>
        internal static class NativeMethods
        {
            public const Int32 WM_NULL = 0;
            public const Int32 WM_SETFONT = 0x30;
            public const Int32 WM_FONTCHANGE = 0x1D;
            public const Int32 WM_MOUSEDOWN = 0x201;

            public const Int32 TCM_FIRST = 0x1300;
            public const Int32 TCM_HITTEST = TCM_FIRST + 13;
            public const Int32 TCM_SETPADDING = TCM_FIRST + 43;

            [Flags()]
            public enum TCHITTESTFLAGS : Int32
            {
                TCHT_NOWHERE = 1,
                TCHT_ONITEMICON = 2,
                TCHT_ONITEMLABEL = 4,
                /// <summary>
                /// TCHT_ONITEM is the union of the icon and label bits (2 | 4 = 6), so a flag test
                /// against it matches a hit on either part of a tab.
                /// </summary>
                TCHT_ONITEM = TCHT_ONITEMICON | TCHT_ONITEMLABEL
            }

            public struct TCHITTESTINFO
            {
                /// <summary>
                /// Flags start at TCHT_NOWHERE; the fields are declared pt then flags, which is the
                /// layout the by-reference SendMessage overload marshals.
                /// </summary>
                public TCHITTESTINFO(int x, int y)
                {
                    pt = new Point(x, y);
                    flags = TCHITTESTFLAGS.TCHT_NOWHERE;
                }

                public Point pt;
                public TCHITTESTFLAGS flags;
            }
            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref TCHITTESTINFO lParam);
        }

        #endregion P/Invoke

        #region Private Fields

        /// <summary>
        /// Header size and size mode saved by the HeaderVisible setter when the strip is hidden,
        /// and put back when it is shown again.
        /// </summary>
        private TabSizeMode _defaultSizeMode;
        private Size _defaultSize;
        /// <summary>
        /// Rebuilt on every right click, because the enabled state of its items depends on
        /// _lastClickedTab at that moment.
        /// </summary>
        private ContextMenuStrip _CMS;
        /// <summary>
        /// Set on every mouse click to the tab under the cursor, or null when the click misses
        /// every tab; the context menu handlers and the middle-click close act on it.
        /// </summary>
        private MegaTabPage _lastClickedTab;
        /// <summary>
        /// Holds the page's own tooltip while it is cleared so that only the close tooltip shows;
        /// it is written back when the cursor leaves the X.
        /// </summary>
        private string _toolTipText;
        readonly ToolTip closeTabToolTip;
        /// <summary>
        /// Makes OnMouseMove run Show once on entering the close button and Hide once on leaving
        /// it, rather than on every move.
        /// </summary>
        bool closeTabToolTipShowing;
        /// <summary>
        /// Windows that host pages removed from TabPages; SelectTab, FindTabPageByName, DisposedTab
        /// and ControlFormClose search or change this list.
        /// </summary>
        private List<ControlForm> detachedControls;
        /// <summary>
        /// Offset of the grab point; a dragged window is placed at Cursor.Position minus this, so
        /// it keeps the same spot under the cursor.
        /// </summary>
        private Point mouseDragStart;
        /// <summary>
        /// True from the first move of a drag until HandleControlFormPositionEnd clears it.
        /// </summary>
        private bool couldDrag;
        /// <summary>
        /// True once a window exists for the drag, either torn off by DragTabOut or announced by
        /// ControlFormMoveBeginRequest.
        /// </summary>
        private bool DragOut;
        /// <summary>
        /// The window being dragged; while it is non-null, hot tracking is not drawn, UpdateTabView
        /// leaves the header alone and ControlFormClose does nothing.
        /// </summary>
        private ControlForm dragOutDest;
        private ControlForm selectedWindow;
        /// <summary>
        /// True while a dragged window hovers over the tab band and has been enlarged to cover this
        /// control as a drop preview; DragTabIn acts only in this state.
        /// </summary>
        private bool CanTabIn;
        /// <summary>
        /// The dragged window's size before the preview, restored when the cursor leaves the tab
        /// band again.
        /// </summary>
        private Size OldControlFormSize;

        // fields for TabPageHostWindow
        private IntPtr _hotTabIndex = new IntPtr(-1);
        /// <summary>
        /// Index the page had before DragTabOut removed it; DragTabIn reinserts there, or appends
        /// when it is -1, as for windows made by DetachTab.
        /// </summary>
        private int dragOutSrcPos = -1;

        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Returns the field itself, so callers see and share the same list that detaching and
        /// docking change.
        /// </summary>
        public List<ControlForm> DetachedControls { get { return detachedControls; } }

        /// <summary>
        /// Master switch for every closing path; a page is closeable only when this and the page's
        /// IsCloseable are both true.
        /// </summary>
        public Boolean Closeable { get; set; }

        /// <summary>
        /// Side of the square close button, or 0 when closing is off so no width is reserved for
        /// it. With a FontHeight of 15 it is 13 pixels.
        /// </summary>
        int CloseButtonHeight
        {
            get
            {
                if (!Closeable) return 0;
                return FontHeight - 2;
            }
        }

        IntPtr HotTabIndex
        {
            get { return _hotTabIndex; }
            // Invalidates only on a real change, so OnMouseLeave can set -1 repeatedly without
            // extra repaints.
            set
            {
                if (_hotTabIndex != value)
                {
                    _hotTabIndex = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// While the strip has focus, no detached window is selected, or the designer is active,
        /// this is the strip's own page; otherwise it is the page of SelectedWindow. The setter
        /// goes through SelectTab, which also handles detached pages.
        /// </summary>
        [Browsable(false)]
        public MegaTabPage SelectedTab
        {
            get
            {
                if (Focused || SelectedWindow == null || this.DesignMode)
                    return (MegaTabPage)base.SelectedTab;
                else
                    return SelectedWindow.SelectedTab;
            }
            set { SelectTab(value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [ReadOnly(true)]
        public ControlForm SelectedWindow
        {
            get { return selectedWindow; }
            // Raises Selected and SelectedIndexChanged with index -1, as no strip index applies,
            // so listeners learn of a detached window's selection; on null they fire only when the
            // parent has focus, and they then report the strip's page.
            set
            {
                selectedWindow = value;

                if (value != null)
                {
                    OnSelected(new TabControlEventArgs(value.SelectedTab, -1, TabControlAction.Selected));
                    OnSelectedIndexChanged(new TabControlEventArgs(SelectedTab, -1, TabControlAction.Selected));
                }
                else
                {
                    if (Parent.Focused)
                    {
                        OnSelected(new TabControlEventArgs(SelectedTab, -1, TabControlAction.Selected));
                        OnSelectedIndexChanged(new TabControlEventArgs(SelectedTab, -1, TabControlAction.Selected));
                    }
                }
            }
        }

        /// <summary>
        /// The header counts as hidden once ItemSize is 1 pixel wide or less. The width checks make
        /// repeated calls no-ops, so a second hide cannot save the 1x1 size over the real one.
        /// </summary>
        [Browsable(false)]
        public Boolean HeaderVisible
        {
            get { return ItemSize.Width > 1; }
            private set
            {
                if (value)
                {
                    // restore everything, once hidden
                    if (ItemSize.Width <= 1)
                    {
                        ItemSize = _defaultSize;
                        SizeMode = _defaultSizeMode;
                    }
                }
                else
                {
                    // hide the whole thing
                    if (ItemSize.Width > 1)
                    {
                        _defaultSize = ItemSize;
                        _defaultSizeMode = SizeMode;
                        ItemSize = new Size(1, 1);
                        SizeMode = TabSizeMode.Fixed;
                    }
                }
            }
        }

        public Color ActiveTabColor { get; set; }

        public Color InactiveTabColor { get; set; }

        public Boolean BlendWithWindow { get; set; }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// InitializeComponent wires the event handlers; UserPaint with AllPaintingInWmPaint routes
        /// all drawing through OnPaintBackground and OnPaint, and double buffering draws each frame
        /// off-screen.
        /// </summary>
        public MegaTabControl()
            : base()
        {
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // With no tab clicked yet, this first menu is empty.
            _CMS = GetCMS();
            _lastClickedTab = null;

            closeTabToolTip = new System.Windows.Forms.ToolTip();
            closeTabToolTipShowing = false;

            detachedControls = new List<ControlForm>();

        }

        #endregion Constructor

        #region Core Functionality

        /// <summary>
        /// Items go in fixed order (0 Close Other Tabs, 1 separator, 2 Close Tab), and the indexes
        /// below rely on it. The menu is left empty unless a tab was clicked and closing is on, and
        /// OnMouseClick then shows nothing.
        /// </summary>
        private ContextMenuStrip GetCMS()
        {
            ContextMenuStrip cms = new ContextMenuStrip();
            if (_lastClickedTab != null && Closeable)
            {
                cms.Items.Add("Close Other Tabs", null, this.TabItem_CloseOthers_Clicked);
                cms.Items.Add("-");
                cms.Items.Add("Close Tab", null, this.TabItem_Closed_Clicked);

                // A non-closeable clicked tab disables Close Tab; otherwise Close Other Tabs is
                // disabled when no page at all is closeable.
                if (!_lastClickedTab.IsCloseable)
                    cms.Items[2].Enabled = false;
                else if (GetClosableTabCount() < 1)
                    cms.Items[0].Enabled = false;
            }

            return cms;
        }

        private int GetClosableTabCount()
        {
            int ret = 0;
            foreach (MegaTabPage tp in TabPages)
                if (tp.IsCloseable)
                    ret++;

            return ret;
        }

        /// <summary>
        /// Takes screen coordinates and converts them for GetTabRect; returns the first tab whose
        /// rectangle holds the point, or null.
        /// </summary>
        private MegaTabPage GetTabUnderMouse(Point position)
        {
            for (int i = 0; i < TabCount; i++)
            {
                if (GetTabRect(i).Contains(PointToClient(position)))
                    return (MegaTabPage)TabPages[i];
            }

            return null;
        }

        private void CloseLastClickedTab()
        {
            // All three conditions must hold, so a menu or middle click on a protected page, or
            // with closing off, does nothing.
            if (_lastClickedTab != null && Closeable && _lastClickedTab.IsCloseable)
                this.closeTab(this, new MegaTabEventArgs(_lastClickedTab));
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Runs the font handling once the handle exists, so the styles are refreshed before
            // the first layout.
            OnFontChanged(EventArgs.Empty);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            // The control is owner-drawn; the managed tab control measures tab widths with Font
            // itself, so refreshing the styles keeps the tab rectangles in step with it.
            UpdateStyles();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // highlight the tab which the mouse is over
            // The hit test gives the index of the tab under the point, or -1 over empty strip.
            // The setter already invalidates on a change, so the Invalidate below also repaints
            // when the index stays the same.
            int hit = TabCount - 1;
            while (hit >= 0 && !GetTabRect(hit).Contains(e.Location)) hit--;
            // The scan runs from the last tab down; with three tabs and the cursor on tab 1 it
            // tests 2, then 1, and stops at 1.
            HotTabIndex = new IntPtr(hit);
            Invalidate();

            //tooltip showing
            if (SelectedIndex > -1 && Closeable && SelectedTab.IsCloseable)
            {
                // Cursor.Position converted to client coordinates, the same space
                // GetCloseButtonRect returns.
                Point p = PointToClient(Cursor.Position);
                Rectangle closeButton = GetCloseButtonRect(SelectedIndex);

                if (closeButton.Contains(p) && !closeTabToolTipShowing)
                {
                    closeTabToolTipShowing = true;
                    if (TabPages[SelectedIndex].ToolTipText != "")
                        _toolTipText = TabPages[SelectedIndex].ToolTipText;
                    TabPages[SelectedIndex].ToolTipText = "";
                    try
                    {
                        // Moves the tooltip below the cursor. If the baseline lookup throws, 60%
                        // of the cursor height is used instead, for example 19 pixels for a
                        // 32-pixel cursor.
                        p.Y += Cursor.Current.GetBaseLineHeight();
                    }
                    catch (Exception)
                    {
                        if (Cursor.Current != null)
                            p.Y += (int)(Cursor.Current.Size.Height * 0.6);
                    }

                    closeTabToolTip.Show("Close Tab", this, p, 5000);
                }
                else if (!closeButton.Contains(p) && closeTabToolTipShowing)
                {
                    closeTabToolTipShowing = false;
                    closeTabToolTip.Hide(this);
                    // Gives the page back the tooltip saved when the close tooltip appeared.
                    TabPages[SelectedIndex].ToolTipText = _toolTipText;
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the highlight so no tab stays hot after the cursor has left the control.
            HotTabIndex = new IntPtr(-1);
        }

        /// <summary>
        /// Order matters: the unselected tabs come first, then the frame lines, then the selected
        /// tab, so its curved outline covers its neighbours and the line under the strip.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);

            if (HeaderVisible)
            {
                // draw the non-selected tabs first in their natural order
                for (Int32 i = 0; i < TabCount; i++)
                    if (i != SelectedIndex)
                        DrawTabBackground(pevent.Graphics, i);
            }

            // draw a background beneath the page
            Int32 bottom = 0;
            // The line under the strip sits at the first tab's height plus 3 (y = 23 for 20-pixel
            // tabs); the side lines run from there, or from 0 when there are no pages.
            if (TabPages.Count > 0)
            {
                Rectangle tab0 = GetTabRect(0);

                pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(0, tab0.Height + 3), new Point(Width, tab0.Height + 3));
                bottom += tab0.Height + 3;
            }

            pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(0, bottom), new Point(0, Height));
            pevent.Graphics.DrawLine(SystemPens.WindowFrame, new Point(Width, bottom), new Point(Width, Height));

            // now draw the selected tab (so it appears on top of the others)
            if (SelectedIndex > -1 && HeaderVisible)
                DrawTabBackground(pevent.Graphics, SelectedIndex);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // With the header hidden the tabs are 1 pixel wide, so no text, image or X is drawn.
            if (!HeaderVisible)
                return;

            // for each tab, draw its content...
            for (Int32 i = 0; i < TabCount; i++)
                DrawTabContent(e.Graphics, i);
        }

        /// <summary>
        /// The OnClick() event doesn't fire when the close button is clicked so instead we override this routine.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // allow the user to click off the bea to circumnavigate the x button
            if (m.Msg == NativeMethods.WM_MOUSEDOWN)
            {
                // base.SelectedTab: the X belongs to this strip's own selected tab, even while the
                // SelectedTab property answers for a selected detached window.
                if (!DesignMode && SelectedIndex > -1 && ((MegaTabPage)base.SelectedTab).IsCloseable && Closeable)
                {
                    // Uses the current cursor position, not the message's own coordinates, for the
                    // hit test.
                    Point clickCoords = PointToClient(Cursor.Position);

                    // close the tab if they click over the X
                    if (GetCloseButtonRect(SelectedIndex).Contains(clickCoords))
                    {
                        this.closeTab(this, new MegaTabEventArgs((MegaTabPage)base.SelectedTab));
                        // Replacing the message with WM_NULL before base.WndProc means the base
                        // control does not also handle the click that just closed the tab.
                        m.Msg = NativeMethods.WM_NULL;
                    }
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Helper as .NET 2.0 is missing this one. Since it’s inlined in the macro,
        /// ATL might not even bother to define it.
        /// </summary>
        /// <param name="lo">Low bound value.</param>
        /// <param name="hi">Hi bound value.</param>
        /// <returns></returns>
        IntPtr MAKELPARAM(int lo, int hi)
        {
            // & binds tighter than |, so this is (hi << 16) | (lo & 0xffff); lo = 10 and hi = 20
            // give 0x0014000A.
            return new IntPtr((hi << 16) | lo & 0xffff);
        }



        /// <summary>
        /// Draws one of three shapes: the raised, curved selected tab; a translucent curved hot
        /// tab; or, for other tabs, a thin separator at the left edge. A mark light is then added
        /// for unselected tabs.
        /// </summary>
        private void DrawTabBackground(Graphics graphics, Int32 id)
        {
            if (id < 0) return;

            Rectangle tr = GetTabRect(id);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int edgeInset = 7;
            MegaTabPage tp = ((MegaTabPage)TabPages[id]);
            //nice curve
            if (id == SelectedIndex)
            {
                // The selected tab moves up 1 pixel and grows 5 pixels down, so its base flares
                // out over the line under the strip.
                tr.Y -= 1;
                tr.Height = tr.Height + 5;
                Point p4 = new Point(tr.X - 6, tr.Y + tr.Height - 2);
                // The first tab's left flare ends 3 pixels out instead of 6, keeping it nearer the
                // control's left edge.
                if (id == 0)
                    p4 = new Point(tr.X - 3, tr.Y + tr.Height - 2);
                Point p3 = new Point(tr.X - 1, tr.Y + tr.Height - 6);
                Point p2 = new Point(tr.X, tr.Y + tr.Height - 12);
                Point p1 = new Point(tr.X, tr.Y + 10);
                Point p8 = new Point(tr.X + 2, tr.Y + 2);
                Point p7 = new Point(tr.X + edgeInset, tr.Y);
                Point p6 = new Point(tr.X + tr.Width - edgeInset, tr.Y);
                Point p5 = new Point(tr.X + tr.Width - 2, tr.Y + 2);
                Point p9 = new Point(tr.X + tr.Width, tr.Y + 10);
                Point p10 = new Point(tr.X + tr.Width, tr.Y + tr.Height - 12);
                Point p11 = new Point(tr.X + tr.Width + 1, tr.Y + tr.Height - 6);
                Point p12 = new Point(tr.X + tr.Width + 6, tr.Y + tr.Height - 2);
                // Twelve points trace the outline from the lower-left flare, up and round the top,
                // and down to the lower-right flare.
                Point[] points = { p4, p3, p2, p1, p8, p7, p6, p5, p9, p10, p11, p12 };

                var path = new GraphicsPath();
                // Eleven segments from offset 0 use all twelve points; a tension of 0.05 keeps the
                // segments close to straight lines, so only the corners look rounded.
                path.AddCurve(points, 0, 11, 0.05f);

                Blend blendModel = new Blend();
                if (BlendWithWindow)
                {
                    // The factors stay 0 up to 60% of the height and then rise to 0.1 at 80% and
                    // to 1 at the bottom, so the blend colour shows mainly in the lowest fifth,
                    // where the tab meets the page.
                    blendModel.Factors = new float[] { 0.0f, 0.0f, 0.0f, 0.0f, 0.1f, 1.0f };
                    blendModel.Positions = new float[] { 0.0f, 0.2f, 0.4f, 0.6f, 0.8f, 1.0f };
                }
                // A page with its own non-default colour and no visual-style background blends
                // toward that colour; every other page blends toward SystemColors.Window. Both
                // first fill with ActiveTabColor.
                if (tp.BackColor != Control.DefaultBackColor && tp.UseVisualStyleBackColor == false)
                {
                    using (var brush = new SolidBrush(ActiveTabColor))
                    {
                        graphics.FillPath(brush, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (var blend = new LinearGradientBrush(new Point(tr.X, tr.Y), new Point(tr.X, tr.Y + tr.Height - 2), Color.FromArgb(0, tp.BackColor), tp.BackColor))
                        {
                            blend.Blend = blendModel;
                            graphics.FillPath(blend, path);
                        }
                    }
                }
                else
                {
                    using (var brush = new SolidBrush(ActiveTabColor))
                    {
                        graphics.FillPath(brush, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (var blend = new LinearGradientBrush(new Point(tr.X, tr.Y), new Point(tr.X, tr.Y + tr.Height - 2), Color.FromArgb(0, SystemColors.Window), SystemColors.Window))
                        {
                            blend.Blend = blendModel;
                            graphics.FillPath(blend, path);
                        }
                    }
                }


                graphics.DrawPath(SystemPens.WindowFrame, path);


            }
            else if (_hotTabIndex == (IntPtr)id && HotTrack && dragOutDest == null)
            {
                tr.Height = tr.Height + 5;
                Point p4 = new Point(tr.X - 6, tr.Y + tr.Height - 2);
                Point p3 = new Point(tr.X - 1, tr.Y + tr.Height - 6);
                Point p2 = new Point(tr.X, tr.Y + tr.Height - 12);
                Point p1 = new Point(tr.X, tr.Y + 10);
                Point p8 = new Point(tr.X + 2, tr.Y + 2);
                Point p7 = new Point(tr.X + edgeInset, tr.Y);
                Point p6 = new Point(tr.X + tr.Width - edgeInset, tr.Y);
                Point p5 = new Point(tr.X + tr.Width - 2, tr.Y + 2);
                Point p9 = new Point(tr.X + tr.Width, tr.Y + 10);
                Point p10 = new Point(tr.X + tr.Width, tr.Y + tr.Height - 12);
                Point p11 = new Point(tr.X + tr.Width + 1, tr.Y + tr.Height - 6);
                Point p12 = new Point(tr.X + tr.Width + 6, tr.Y + tr.Height - 2);
                Point[] points = { p4, p3, p2, p1, p8, p7, p6, p5, p9, p10, p11, p12 };

                var path = new GraphicsPath();
                path.AddCurve(points, 0, 11, 0.05f);
                if (tp.BackColor != Control.DefaultBackColor && tp.UseVisualStyleBackColor == false)
                {
                    // Page colour at alpha 150, so the strip behind shows through the hot tab.
                    using (var brush = new SolidBrush(Color.FromArgb(150, tp.BackColor)))
                    {
                        graphics.FillPath(brush, path);
                    }
                    if (BlendWithWindow)
                    {
                        // A faint dark gradient, from transparent to alpha 20, shades the hot tab
                        // toward its base.
                        using (var brush = new LinearGradientBrush(new Point(tr.X, tr.Y), new Point(tr.X, tr.Y + tr.Height), Color.FromArgb(0, Color.Black), Color.FromArgb(20, Color.Black)))
                        {
                            graphics.FillPath(brush, path);
                        }
                    }
                }
                else
                {
                    using (var brush = new SolidBrush(Color.FromArgb(150, SystemColors.Window)))
                    {
                        graphics.FillPath(brush, path);
                    }
                    if (BlendWithWindow)
                    {
                        using (var brush = new LinearGradientBrush(new Point(tr.X, tr.Y), new Point(tr.X, tr.Y + tr.Height), Color.FromArgb(0, Color.Black), Color.FromArgb(20, Color.Black)))
                        {
                            graphics.FillPath(brush, path);
                        }
                    }

                }
                graphics.DrawPath(SystemPens.WindowFrame, path);

            }
            else if (id != 0 && (SelectedIndex + 1 != id))
            {
                // Also skipped right of the hot tab while hot tracking shows, since the hot shape
                // covers that edge too.
                if (!(_hotTabIndex + 1 == ((IntPtr)id) && dragOutDest == null && HotTrack))
                {
                    tr.Height = tr.Height + 1;
                    using (Brush brush = new LinearGradientBrush(
                            new Point(tr.X, 0),
                            new Point(tr.X, tr.Height + 3),
                            SystemColors.Control,
                            SystemColors.WindowFrame))
                    using (Pen pen = new Pen(brush))
                    {
                        // A vertical line from the top to the tab height plus 4, shaded from the
                        // control colour to the frame colour.
                        graphics.DrawLine(pen, new Point(tr.X, 0), new Point(tr.X, tr.Height + 3));
                    }

                }
            }

            //finaly - tab marking
            if (tp.Mark != TabMarkType.mtNone && id != SelectedIndex)
                CreateTabMark(graphics, id);
            else if (SelectedIndex == id)
                tp.Mark = TabMarkType.mtNone;
        }


        /// <summary>
        /// Paint a TabPageHost
        /// </summary>
        private void DrawTabContent(Graphics graphics, int id)
        {
            // True only when the selected tab is also closeable; it gates drawing the X.
            bool selectedCloseable = (id == SelectedIndex) && ((MegaTabPage)TabPages[id]).IsCloseable;
            // Left and Right come after Top and Bottom in TabAlignment, so this is true for side
            // tabs; their content is drawn unrotated into a bitmap that is rotated at the end.
            bool isRotated = Alignment >= TabAlignment.Left;

            // get the tab image
            Image tabImage = null;
            if (ImageList != null)
            {
                TabPage tpTemp = TabPages[id];

                if ((tpTemp.ImageIndex > -1) && (tpTemp.ImageIndex < ImageList.Images.Count))
                    tabImage = ImageList.Images[tpTemp.ImageIndex];

                // The key is checked after the index, so a valid key wins when both are set.
                if ((tpTemp.ImageKey.Length > 0) && (ImageList.Images.ContainsKey(tpTemp.ImageKey)))
                    tabImage = ImageList.Images[tpTemp.ImageKey];
            }

            // draw the text of the tab page in the header row..
            Rectangle tabBounds = GetTabRect(id);
            // Content is drawn at origin 0,0 in the bitmap; for side tabs width and height are
            // swapped, so the text is laid out horizontally before rotation.
            Rectangle tabTextBounds = isRotated
                ? new Rectangle(0, 0, tabBounds.Height, tabBounds.Width)
                : new Rectangle(Point.Empty, tabBounds.Size);
            if (id == SelectedIndex)
                tabTextBounds.Y -= 1;

            // bounding box
            Rectangle tabImageBounds = tabTextBounds;
            // The text area shifts 3 pixels right, then moves past the image (image width plus
            // Padding.X), then loses the close button's width on the selected closeable tab.
            tabImageBounds.Offset(3, 0);   // emulate TCM_ADJUSTRECT by forcing a tab margin

            if (tabImage != null)    // make room for the image
            {
                tabImageBounds.Width = tabImageBounds.Width - (tabImage.Width + Padding.X);
                tabImageBounds.X = tabImageBounds.X + (tabImage.Width + Padding.X);
            }

            if (id == SelectedIndex && Closeable && ((MegaTabPage)TabPages[id]).IsCloseable)
            {
                tabImageBounds.Width -= CloseButtonHeight;
            }

            Color foreColor = ForeColor;
            // The selected tab and a hot tab get a contrasting text colour: the default fore
            // colour on a default background, otherwise white when selected and black when hot.
            if (id == SelectedIndex || (IntPtr)id == _hotTabIndex && HotTrack)
            {
                if (TabPages[id].BackColor == Control.DefaultBackColor)
                    foreColor = Control.DefaultForeColor;
                else
                    foreColor = SelectedIndex == id ? Color.White : Color.Black;
            }


            using (Bitmap bitmap = new Bitmap(tabTextBounds.Width, tabTextBounds.Height))
            {
                using (Graphics tempGraphics = Graphics.FromImage(bitmap))
                {
                    tempGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    Font tempFont = Font;  // TextRenderer gets confused if bold / italic font is passed in

                    // draw the text
                    TextRenderer.DrawText(tempGraphics, TabPages[id].Text, tempFont, tabImageBounds, foreColor,
                                        TextFormatFlags.VerticalCenter);

                    #region paint close button
                    // optionally draw an x button
                    if (selectedCloseable && Closeable)
                    {
                        // A 20-pixel band ending 10 pixels before the text area's right edge fades
                        // from transparent to ActiveTabColor, and a solid 10-pixel strip follows,
                        // so long text fades out under the X. For a 100-pixel tab with no image
                        // and a 13-pixel button, the fade spans x 60 to 80 and the strip 80 to 90.
                        Rectangle rBounds = new Rectangle(tabImageBounds.X + tabImageBounds.Width - 30, tabImageBounds.Y, 20, tabImageBounds.Height);
                        Rectangle btnf = new Rectangle(rBounds.X, 0, rBounds.Width, rBounds.Height);
                        using (Brush devider = new SolidBrush(ActiveTabColor))
                        using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(btnf, Color.FromArgb(0, ActiveTabColor),
                               Color.FromArgb(255, ActiveTabColor), 1.0f))
                        {
                            tempGraphics.FillRectangle(brush, rBounds);
                            tempGraphics.FillRectangle(devider, new Rectangle(tabImageBounds.X + tabImageBounds.Width - 10, rBounds.Y, 10, rBounds.Height));
                        }
                        // calculate and draw the button
                        Rectangle closeButton = new Rectangle(tabTextBounds.Right - CloseButtonHeight - 2, 1, CloseButtonHeight, CloseButtonHeight);
                        // For a 100x24 tab with a 13-pixel button, the X lands at x = 100 - 13 - 2
                        // - 2 = 83 and y = 1 + (24 - 13) / 3 = 4 in bitmap coordinates.
                        closeButton.Offset(-2, (tabTextBounds.Height - closeButton.Height) / 3);
                        DrawCloseButton(tempGraphics, closeButton);
                    }
                    #endregion
                    // optionally draw an image
                    if (tabImage != null)
                    {
                        Rectangle tabImageRect = new Rectangle(Padding.X, 1, tabImage.Width, tabImage.Height);
                        // Centred vertically at Padding.X from the left edge, and lifted 1 pixel
                        // on the selected tab to match its raised text.
                        tabImageRect.Offset(0, (tabTextBounds.Height - tabImageRect.Height) / 2);
                        if (id == SelectedIndex)
                            tabImageRect.Y = tabImageRect.Y - 1;
                        tempGraphics.DrawImage(tabImage, tabImageRect);
                    }
                }

                // paint the tab page bitmap onto the host window backdrop
                if (isRotated)
                    bitmap.RotateFlip(Alignment == TabAlignment.Left
                                          ? RotateFlipType.Rotate270FlipNone
                                          : RotateFlipType.Rotate90FlipNone);

                // Stretched into the tab rectangle in client coordinates.
                graphics.DrawImage(bitmap, tabBounds);
            }
        }

        private void DrawCloseButton(Graphics graphics, Rectangle bounds)
        {
            // The hover image is chosen by testing the cursor against the client-space rectangle
            // from GetCloseButtonRect, while the image itself is drawn into the bitmap-space
            // bounds it is given.
            Point p = PointToClient(Cursor.Position);
            Rectangle closeButton = GetCloseButtonRect(SelectedIndex);
            graphics.DrawImage(closeButton.Contains(p) ? Resources.closeTab : Resources.closeTabInactive, bounds);
        }

        /// <summary>
        /// Client-space rectangle of the X, used for hit tests by WndProc, OnMouseMove and
        /// DrawCloseButton. For Top or Bottom alignment, a tab at (0,2) sized 100x24 with a
        /// 13-pixel button gives x = -4 + 87 = 83 and y = 2 + 3 + 3 = 8.
        /// </summary>
        private Rectangle GetCloseButtonRect(Int32 id)
        {
            Rectangle tabBounds = GetTabRect(id);
            Rectangle closeButton = new Rectangle(tabBounds.Left, tabBounds.Top, CloseButtonHeight, CloseButtonHeight);
            closeButton.Offset(-4, (tabBounds.Height - closeButton.Height) / 3);
            switch (Alignment)
            {
                case TabAlignment.Left:
                    // Left-aligned tabs move only a third of the spare width across, with no
                    // second vertical offset.
                    closeButton.Offset((tabBounds.Width - closeButton.Width) / 3, 0);
                    break;
                case TabAlignment.Right:
                    // Right-aligned tabs move a third of the spare width across and the full spare
                    // height down.
                    closeButton.Offset((tabBounds.Width - closeButton.Width) / 3, tabBounds.Height - closeButton.Height);
                    break;
                default:
                    closeButton.Offset((tabBounds.Width - closeButton.Width), (tabBounds.Height - closeButton.Height) / 3);
                    break;
            }

            return closeButton;
        }


        #endregion Core Functionality

        #region Events

        public delegate void ClosingTabEvent(object sender, MegaTabEventArgs e);

        /// <summary>
        /// Raised by closeTab after the page has left TabPages but before it is told it is closing
        /// and disposed.
        /// </summary>
        public event ClosingTabEvent ClosingTab;

        /// <summary>
        /// When our context menu is clicked "Close Tab"
        /// </summary>
        private void TabItem_Closed_Clicked(Object sender, EventArgs e)
        {
            CloseLastClickedTab();
        }

        /// <summary>
        /// When our context menu is clicked "Close Other Tabs"
        /// </summary>
        private void TabItem_CloseOthers_Clicked(Object sender, EventArgs e)
        {
            if (!Closeable) return;

            //select the last clicked tab and close the others
            if (SelectedTab != _lastClickedTab)
                SelectTab(_lastClickedTab);

            foreach (MegaTabPage tp in TabPages)
                if (tp.IsCloseable && tp != _lastClickedTab)
                    this.closeTab(this, new MegaTabEventArgs(tp));
        }
        #endregion Events

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Pages are child controls, so each add or remove re-evaluates whether the header
            // should show.
            UpdateTabView();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            UpdateTabView();
        }

        public void UpdateTabView()
        {
            // The header shows only when there are two or more pages. While a window is being
            // dragged it is left unchanged, and HandleControlFormPositionEnd re-evaluates it once
            // the drag ends.
            if (dragOutDest == null) HeaderVisible = TabPages.Count > 1;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Recorded for every button, so a later menu choice acts on the tab under this click.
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

        /// <summary>
        /// A null page is ignored; the mark appears on the next paint and stays until the tab is
        /// painted as selected.
        /// </summary>
        public void SetMarked(MegaTabPage page, TabMarkType tmt = TabMarkType.mtGreen)
        {
            if (page == null) return;

            page.Mark = tmt;
            this.Invalidate();
        }

        /// <summary>
        /// Draw a tab "light" to react on messages.
        /// </summary>
        private void CreateTabMark(Graphics graphics, int id)
        {
            Rectangle tr = GetTabRect(id);
            MegaTabPage tp = ((MegaTabPage)TabPages[id]);

            // An ellipse half the tab's width, centred across it, starting three quarters of the
            // way down and one tab height tall; a 100x24 tab at the origin gives (25, 18, 50, 24).
            Rectangle r1 = new Rectangle(tr.X + (tr.Width / 4), tr.Y + (tr.Height / 4) * 3, tr.Width / 2, tr.Height);

            using (GraphicsPath p = new GraphicsPath())
            {
                p.AddEllipse(r1);
                using (PathGradientBrush brush = new PathGradientBrush(p))
                {
                    brush.CenterPoint = new PointF(r1.X + (r1.Width / 2f), r1.Y + (r1.Height / 2f));
                    // Green or red at alpha 150 in the centre fades to transparent white at the
                    // rim.
                    if (tp.Mark == TabMarkType.mtGreen)
                        brush.CenterColor = Color.FromArgb(150, 0, 255, 0);
                    else if (tp.Mark == TabMarkType.mtRed)
                        brush.CenterColor = Color.FromArgb(150, 255, 0, 0);

                    brush.SurroundColors = new Color[] { Color.FromArgb(0, 255, 255, 255) };
                    brush.FocusScales = new PointF(0, 0);
                    graphics.FillRectangle(brush, r1);
                }
            }
        }

        public ControlForm DetachTab(MegaTabPage tp)
        {
            // Only pages with CanDepart can be detached; otherwise null is returned and the page
            // stays.
            if (tp.CanDepart)
            {
                ControlForm cf = new ControlForm(this, tp);
                detachedControls.Add(cf);
                // Disposing the page later closes its window through DisposedTab.
                tp.Disposed += DisposedTab;
                TabPages.Remove(tp);
                UpdateTabView();
                cf.ClientSize = new Size(tp.Width, tp.Height);
                cf.StartPosition = FormStartPosition.CenterScreen;
                cf.Show();
                // レイヤードウインドウの位置調整
                foreach (var c in DetachedControls)
                {
                    // A window that opens exactly on top of another listed window is shifted 23
                    // pixels right and down, once for each such window found in list order.
                    if (c.Location.X == cf.Location.X)
                    {
                        if (c.Location.Y == cf.Location.Y && c != cf)
                            cf.Location = new Point(cf.Location.X + 23, cf.Location.Y + 23);
                    }
                }
                return cf;
            }
            return null;
        }

        /// <summary>
        /// A ControlForm calls this when the user starts moving it. DragOut is set at once, so
        /// HandleControlFormPosition treats the window as an existing drag and does not tear off a
        /// new one; the call is ignored if a drag is already under way.
        /// </summary>
        public void ControlFormMoveBeginRequest(object sender, Point mouseControlLocation)
        {
            var control = sender as ControlForm;
            if (control != null)
            {
                if (!couldDrag)
                {
                    mouseDragStart = mouseControlLocation;
                    couldDrag = true;
                    DragOut = true;

                    dragOutDest = control;
                }
            }
        }

        public void ControlFormMoveRequest(object sender, MouseEventArgs e, Point mouseScreenLocation)
        {
            if (sender is ControlForm && DragOut)
            {
                // The screen position is turned into client coordinates, the space
                // HandleControlFormPosition tests against.
                this.HandleControlFormPosition(this.PointToClient(mouseScreenLocation));
            }
        }

        public void ControlFormMoveStopRequest(object sender)
        {
            if (couldDrag && sender is ControlForm)
            {
                this.HandleControlFormPositionEnd();
            }
        }

        private void MegaTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Left-button drags on the strip itself feed the same logic as moves reported by
            // ControlForm windows.
            if (e.Button == MouseButtons.Left)
                this.HandleControlFormPosition(e.Location);
        }

        /// <summary>
        /// The first call with a departable selected page records the grab point. Later calls then
        /// choose: over the tab band with a window, show the dock preview; outside the band with no
        /// window yet, tear the page off; outside with a window, move it under the cursor.
        /// </summary>
        private void HandleControlFormPosition(Point mouseLocation)
        {
            MegaTabPage selectedTab = SelectedTab;

            if (selectedTab != null && TabPages.Count > 0)
            {
                if (selectedTab.CanDepart && !couldDrag)
                {
                    System.Console.WriteLine("Marking our location...");
                    mouseDragStart = new Point(mouseLocation.X, mouseLocation.Y);
                    couldDrag = true;
                }

                if (couldDrag)
                {
                    // Client coordinates, as mouseLocation is.
                    Rectangle TabsRectangle = ClientRectangle;

                    // The band is the control's full width and the tab height plus 3 pixels deep,
                    // 23 for 20-pixel tabs, with 20 more when the header is hidden so there is
                    // still a place to drop.
                    TabsRectangle.Height = GetTabRect(0).Height + 3;
                    if (!HeaderVisible) TabsRectangle.Height += 20;
                    Rectangle ControlsRectangle = ClientRectangle;
                    ControlsRectangle.Height -= TabsRectangle.Height;
                    ControlsRectangle.Y += TabsRectangle.Height;

                    if (TabsRectangle.Contains(mouseLocation) && DragOut)
                    {
                        if (!CanTabIn)
                        {
                            CanTabIn = true;
                            // Saves the window's size, then stretches it over this control at the
                            // control's screen origin as a preview of docking.
                            OldControlFormSize = dragOutDest.Size;
                            dragOutDest.Size = Size;
                            dragOutDest.Location = PointToScreen(new Point(0, 0));
                        }
                    }
                    else
                    {
                        if (!TabsRectangle.Contains(mouseLocation) && !DragOut)
                        {
                            CanTabIn = false;
                            // Leaving the band with no window yet is what starts a tear-off.
                            DragTabOut();
                        }
                        else if (!TabsRectangle.Contains(mouseLocation) && dragOutDest != null)
                        {
                            if (CanTabIn && dragOutDest.Size != OldControlFormSize)
                            {
                                // Leaving the band ends the preview and gives the window back its
                                // earlier size.
                                dragOutDest.Size = OldControlFormSize;
                                OldControlFormSize = dragOutDest.Size;
                            }
                            CanTabIn = false;
                            // Keeps the grab point under the cursor as the window moves.
                            Point p = new Point(Cursor.Position.X - mouseDragStart.X, Cursor.Position.Y - mouseDragStart.Y);
                            dragOutDest.Location = p;
                        }
                    }
                }

            }
        }

        private void MegaTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            this.HandleControlFormPositionEnd();
        }

        /// <summary>
        /// DragTabIn must run first, while dragOutDest and dragOutSrcPos still hold the window and
        /// the old index. The drag state is then cleared, and the header is re-evaluated now that
        /// UpdateTabView is no longer held back.
        /// </summary>
        private void HandleControlFormPositionEnd()
        {
            DragTabIn();
            if (couldDrag && dragOutDest != null)
            {
                dragOutSrcPos = -1;
                dragOutDest = null;
                this.UpdateTabView();

            }

            this.couldDrag = false;
            DragOut = false;
        }

        private void DragTabOut()
        {
            DragOut = true;

            System.Console.WriteLine("We are dragging out...");
            // Saved so DragTabIn can put the page back at the same index.
            dragOutSrcPos = SelectedIndex;

            MegaTabPage mtp = SelectedTab;
            dragOutDest = new ControlForm(this, mtp);

            detachedControls.Add(dragOutDest);
            mtp.Disposed += DisposedTab;
            TabPages.Remove(mtp);
            // dragOutDest is already set here, so this call leaves the header as it is until the
            // drag ends.
            UpdateTabView();

            Point p = new Point(Cursor.Position.X - mouseDragStart.X, Cursor.Position.Y - mouseDragStart.Y);
            dragOutDest.Location = p;
            // The new window takes the size of the whole control.
            dragOutDest.ClientSize = new Size(Width, Height);
            dragOutDest.Show();
            // レイヤードウインドウのサイズを退避
            OldControlFormSize = dragOutDest.Size;
        }
        private void DragTabIn()
        {
            // Docking happens only when the drag ended during the preview; dropping anywhere else
            // leaves the window detached.
            if (!CanTabIn) return;

            DragOut = false;
            // The preview is over; the next drag previews again.
            CanTabIn = false;
            System.Console.WriteLine("We are dragging in...");
            if (dragOutDest != null)
            {
                // The header is shown before the page is reinserted, since it may have been hidden
                // while fewer than two pages remained.
                HeaderVisible = true;   // fix bug when we remove all tabs.
                detachedControls.Remove(dragOutDest);
                dragOutDest.PrepareTab();
                // The page's first child is reset to fill the page before the page goes back into
                // the strip.
                dragOutDest.SelectedTab.Controls[0].Location = new Point(0, 0);
                dragOutDest.SelectedTab.Controls[0].Size = new Size(dragOutDest.SelectedTab.Width, dragOutDest.SelectedTab.Height);
                dragOutDest.SelectedTab.Controls[0].Dock = DockStyle.Fill;
                if (dragOutSrcPos < 0)
                    TabPages.Add(dragOutDest.SelectedTab);
                else
                    TabPages.Insert(dragOutSrcPos, dragOutDest.SelectedTab);
                SelectTab(dragOutDest.SelectedTab);
                // ControlFormClose ignores the window while dragOutDest is still set, so closing
                // it here does not also dispose or re-add the page.
                dragOutDest.Close();
            }
        }

        delegate void ControlFormCloseDelegate(ControlForm sender, IStation stationInst, IServer serverInst);
        /// <summary>
        /// Calls from other threads are re-posted to the UI thread with BeginInvoke, and a failure
        /// to post is logged at TRACE level. On the UI thread nothing happens during a drag;
        /// otherwise a non-closeable page is appended back to the strip, a closeable one is told it
        /// is closing and is disposed, and the window is disposed.
        /// </summary>
        public void ControlFormClose(ControlForm sender, IStation stationInst, IServer serverInst)
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new ControlFormCloseDelegate(ControlFormClose), sender, stationInst, serverInst);
                }
                catch (Exception e)
                {
                    Logger.Write(e, Logger.TRACE);
                }
            }
            else
            {
                if (dragOutDest == null)
                {
                    detachedControls.Remove(sender);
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
                        sender.SelectedTab.OnClosingTab(this);      // if monitor tab - stop it
                        sender.SelectedTab.Dispose();
                    }
                    sender.Dispose();

                }
            }
        }

        /// <summary>
        /// Order: hide the tooltip, remove the page, raise ClosingTab, tell the page it is closing,
        /// dispose it, and then re-evaluate the header for the smaller page count.
        /// </summary>
        protected virtual void closeTab(Object sender, MegaTabEventArgs tabPage)
        {
            closeTabToolTip.Hide(this);
            TabPages.Remove(tabPage.Page);
            ClosingTab?.Invoke(this, tabPage);
            tabPage.Page.OnClosingTab(this);    //  if monitor tab - stop it
            tabPage.Page.Dispose();
            UpdateTabView();
        }

        /// <summary>
        /// Subscribed when a page is detached; disposing that page closes the first window hosting
        /// it and then stops searching.
        /// </summary>
        public void DisposedTab(object sender, EventArgs e)
        {
            var tp = sender as TabPage;
            if (tp != null)
            {
                foreach (ControlForm f in detachedControls)
                {
                    if (f.SelectedTab == tp)
                    {
                        f.Close();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Names are compared in lower case, so the match ignores case; strip pages are searched
        /// before detached windows, the first match wins, and null means no match.
        /// </summary>
        public MegaTabPage FindTabPageByName(string name)
        {
            foreach (MegaTabPage tp in TabPages)
                if (tp.Name.ToLower() == name.ToLower())
                    return tp;
            foreach (ControlForm f in detachedControls)
                if (f.SelectedTab.Name.ToLower() == name.ToLower())
                    return f.SelectedTab;
            return null;
        }

        /// <summary>
        /// Hides the base property only to attach the designer's collection editor; the collection
        /// returned is the base one.
        /// </summary>
        [Editor(typeof(TabpageExCollectionEditor), typeof(UITypeEditor))]
        public new TabPageCollection TabPages
        {
            get { return base.TabPages; }
        }

        /// <summary>
        /// Collection Editor for the TabPageEx collection so that it spawns the MegaTabPage editor instead.
        /// </summary>
        internal class TabpageExCollectionEditor : CollectionEditor
        {
            /// <summary>
            /// Default cosntructor. Calls the base collection editor constructor with the Type as MegaTabPage.
            /// </summary>
            /// <param name="type"></param>
            public TabpageExCollectionEditor(Type type)
                : base(type)
            {
            }

            /// <summary>
            /// Designer adds create MegaTabPage items, matching the casts used throughout the
            /// control.
            /// </summary>
            protected override Type CreateCollectionItemType()
            {
                return typeof(MegaTabPage);
            }
        }

        #region Wrapped Methods

        new private void InitializeComponent()
        {
            this.SuspendLayout();
            this.SelectedIndexChanged += new System.EventHandler(this.MegaTabControl_SelectedIndexChanged);
            this.TabIndexChanged += new System.EventHandler(this.MegaTabControl_TabIndexChanged);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MegaTabControl_MouseMove);
            this.MouseUp += new MouseEventHandler(MegaTabControl_MouseUp);
            this.ResumeLayout(false);

        }

        private void MegaTabControl_TabIndexChanged(object sender, EventArgs e)
        {
            UpdateTabView();
        }

        /// <summary>
        /// Pages in the strip, or any page in design mode, are selected normally. A detached page
        /// instead has its window brought to front, with Selected and SelectedIndexChanged raised
        /// at index -1; a page found in neither place is ignored.
        /// </summary>
        new public void SelectTab(TabPage selectedTab)
        {
            if (TabPages.Contains(selectedTab) || DesignMode)
            {
                base.SelectTab(selectedTab);
            }
            else
            {
                foreach (ControlForm f in detachedControls)
                {
                    if (f.SelectedTab == selectedTab)
                    {
                        f.BringToFront();
                        OnSelected(new TabControlEventArgs(f.SelectedTab, -1, TabControlAction.Selected));
                        OnSelectedIndexChanged(new TabControlEventArgs(f.SelectedTab, -1, TabControlAction.Selected));
                    }
                }
            }
        }

        private void MegaTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each selection change re-evaluates whether the header should show.
            UpdateTabView();
        }
        #endregion Wrapped Methods
    }
}
