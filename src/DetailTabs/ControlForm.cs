/*
 * Hosts one tab's DetachableTabUserControl in a borderless owned window with a custom-painted
 * header bar, so a tab can float outside its MegaTabControl. The constructor takes the control
 * from the tab page's first child and copies the title, colours and icon from the tab; Load moves
 * the control into safeZone and attaches a drop shadow. Mouse drags on the header go to the parent
 * as begin, move and stop requests. Activation swaps the header, border and shadow colours and
 * reports the selected window to the parent. On close the form unhooks from the tab page, asks the
 * parent to take the control back unless the tab page is being disposed, and then disposes itself.
 */
using System;
using System.Windows.Forms;
using BrileDor.CustomControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace BrileDor.DetailTabs
{
    /// <summary>
    /// A form used to place a detachable control within, with a title bar.
    /// </summary>
    public partial class ControlForm : Form
    {
        /// <summary>
        /// Source of the colours and image list, and receiver of every move, selection and close
        /// call.
        /// </summary>
        private MegaTabControl parent;

        /// <summary>
        /// Moved into safeZone on Load and back into the tab page by PrepareTab.
        /// </summary>
        private DetachableTabUserControl control;
        private MegaTabPage tabPage;

        /// <summary>
        /// Last values given to UpdateStation, handed back to the parent on close.
        /// </summary>
        private Station station;
        private Server server;
        /// <summary>
        /// Set on header mouse down and cleared on mouse up; MouseMove forwards to the parent only
        /// while it is set.
        /// </summary>
        private bool moving;

        private Color activePanelBackColor, inactivePanelColor;
        private Image imIcon;
        /// <summary>
        /// Created on Load outside design mode and set to null on close, so the colour and resize
        /// handlers skip it afterwards.
        /// </summary>
        private Dropshadow shadow;

        /// <summary>
        /// The tab control that the user has moved out from the tabbed interface.
        /// </summary>
        public MegaTabPage SelectedTab { get { return tabPage; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlForm"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="tabControl">The SelectedTab.</param>
        /// <exception cref="System.InvalidOperationException">The selected detachable table control does not exist.</exception>
        public ControlForm(MegaTabControl parent, MegaTabPage tabControl)
        {
            InitializeComponent();

            // The whole header is user-painted and double-buffered, and redrawn on each resize so
            // the ellipsized title tracks the width.
            panelBackground.SetStyle(
                      ControlStyles.UserPaint |
                      ControlStyles.ResizeRedraw | 
                      ControlStyles.AllPaintingInWmPaint |
                      ControlStyles.OptimizedDoubleBuffer, true);

            this.parent = parent;
            // An owned form stays above its owner and is minimized along with it.
            Owner = Interface.MainForm;

            // Only the first child is used; a child that is not a DetachableTabUserControl makes
            // this cast throw InvalidCastException.
            if (tabControl.Controls.Count > 0 && tabControl.Controls[0] != null)
            {
                control = (DetachableTabUserControl)tabControl.Controls[0];
            }
            // An empty tab page leaves control null and ends in the exception below.
            if (control != null)
            {
                this.Text = tabControl.Text;

                this.panelBackground.BackColor = parent.ActiveTabColor;
                inactivePanelColor = parent.InactiveTabColor;

                if(tabControl.ImageIndex >= 0)
                {
                    imIcon = parent.ImageList.Images[tabControl.ImageIndex];
                    // The tab image is turned into an HICON so it can serve as the window icon.
                    Icon = Icon.FromHandle(new Bitmap(imIcon).GetHicon());
                }
                else
                {
                    Icon = null;
                    imIcon = null;
                }
                
                this.tabPage = tabControl;

                // Keeps the window icon in step with the tab; unsubscribed in FormClosed.
                tabPage.TabIconUpdated += DoIconUpdate;
            }
            else
            {
                throw new InvalidOperationException("The selected detachable table control does not exist.");
            }

            // Read after the branch so it holds parent.ActiveTabColor, which is also the border
            // and shadow colour when active.
            activePanelBackColor = panelBackground.BackColor;
        }

        /// <summary>
        /// The window's message event. Used for resizing/snapping.
        /// </summary>
        /// <param name="m">The message.</param>
        protected override void WndProc(ref Message m)
        {
            bool cancel = false;
            // 0x84 is WM_NCHITTEST and 0x200 is WM_MOUSEMOVE.
            if (m.Msg == 0x84 || m.Msg == 0x200)
            {//WM_NCHITTEST Notifies a window that the mouse has hit a new location
                Size size = this.Size;

                // The low 32 bits of LParam pack x and y as signed 16-bit values; on a 64-bit
                // process ToInt32 would throw for a negative y. WM_NCHITTEST gives screen
                // coordinates, WM_MOUSEMOVE already gives client ones.
                Point pos = new Point(unchecked((int)m.LParam.ToInt64()));
                // Both messages are checked in client coordinates against the strips below.
                Point pos2 = m.Msg == 0x200 ? pos : this.PointToClient(pos);

                // Eight 10-pixel strips along the edges, keyed by the Windows resize hit-test
                // codes 10 to 17 (left, right, top, top-left, top-right, bottom, bottom-left,
                // bottom-right). The strips do not overlap. For example, on a 474x215 form the
                // point (470, 212) lies in the rectangle (464, 205, 10, 10) and returns 17,
                // bottom-right.
                Dictionary<uint,Rectangle> boundries = new Dictionary<uint, Rectangle>();
                boundries.Add(16, new Rectangle(0,          size.Height-10, 10,               10));    //Bottom Left Corner
                boundries.Add(15, new Rectangle(10,         size.Height-10, size.Width - 20,  10));    //Bottom Border
                boundries.Add(17, new Rectangle(size.Width-10,size.Height-10, 10,             10));    //Bottom Right Corner
                boundries.Add(11, new Rectangle(size.Width-10,10,             10,             size.Height - 20));//Right Border
                boundries.Add(14, new Rectangle(size.Width-10,0,              10,             10));    //Top-Right Corner
                boundries.Add(12, new Rectangle(10,           0,              size.Width-20,  10));    //Top Border
                boundries.Add(13, new Rectangle(0,            0,              10,             10));    //Top-Left Corner
                boundries.Add(10, new Rectangle(0,            10,             10,             size.Height-20));//Left Border
                
                foreach(KeyValuePair<uint,Rectangle> boundry in boundries)
                {
                    if(boundry.Value.Contains(pos2))
                    {
                        m.Result = (IntPtr)boundry.Key;

                        //If the cursor position is within any of these boundries,
                        //it will hit the window and not let anything else through.
                        //This allows resizing.
                        cancel = true;
                        break;
                    }
                }
            }
            // Points outside the strips, and all other messages, get default handling.
            if (cancel == false)
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Reloads the icon from the tab page's current image index and repaints the header when an
        /// image is present.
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

        private void ControlForm_Load(object sender, EventArgs e)
        {
            // The control is sized to the form before docking to fill safeZone. safeZone is
            // anchored on all sides below the header, so the control follows later resizes.
            control.Location = new Point(0, 0);
            control.Size = new Size(this.Width, this.Height);
            control.Dock = DockStyle.Fill;
            safeZone.Controls.Add(control);

            // The form's 1-pixel padding lets this colour show as a border around the header and
            // safeZone.
            this.BackColor = activePanelBackColor;

            if(!this.DesignMode)
            {
                shadow = new Dropshadow(this)
                {
                    ShadowBlur = 16,
                    ShadowSpread = -12,
                    ShadowColor = activePanelBackColor
                };
                shadow.RefreshShadow(true);
            }
            
        }

        /// <summary>
        /// Notifies the control to update it's control based on the parameters provided.
        /// </summary>
        /// <param name="station">The station.</param>
        /// <param name="server">The server.</param>
        public void UpdateStation(Station station, Server server = null)
        {
            // Stored so the close handler can pass the same values back to the parent.
            control.SetStation(station, server);
            this.station = station;
            this.server = server;
        }

        /// <summary>
        /// Prepares the tab for usage.
        /// </summary>
        public void PrepareTab()
        {
            // Adding the control to the tab page takes it out of safeZone, because a control has
            // only one parent.
            tabPage.Controls.Add(control);
        }

        /// <summary>
        /// Unhooks first, then returns the control unless the tab page is itself being disposed,
        /// then disposes the form.
        /// </summary>
        private void ControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Kill the shadow
            shadow = null;

            tabPage.TabIconUpdated -= DoIconUpdate;

            // If disposing was not requested from the parent, call for it's return
            if (!tabPage.Disposing)
            {
                parent.ControlFormClose(this, station, server);
            }
            
            Dispose();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        // Color stuff
        private void ControlForm_Activated(object sender, EventArgs e)
        {
            panelBackground.BackColor = activePanelBackColor;
            this.BackColor = activePanelBackColor;
            RefreshTitleBar();

            if(shadow != null)
            {
                shadow.ShadowColor = activePanelBackColor;
                shadow.RefreshShadow(true);
            }

            // Lets the parent track which floating window has focus.
            parent.SelectedWindow = this;
        }
        private void ControlForm_Deactivate(object sender, EventArgs e)
        {
            panelBackground.BackColor = inactivePanelColor;
            this.BackColor = inactivePanelColor;
            RefreshTitleBar();

            if (shadow != null)
            {
                shadow.ShadowColor = Color.Black;
                shadow.RefreshShadow(true);
            }

            // Cleared only if this form is still recorded, so a window that was selected in the
            // meantime is not overwritten.
            if (parent.SelectedWindow == this)
                parent.SelectedWindow = null;
        }

        private void RefreshTitleBar()
        {
            // Invalidating the header queues a repaint through panelBackground_Paint.
            closeButton.Update();
            panelBackground.Invalidate();
        }

        private void panelBackground_MouseDown(object sender, MouseEventArgs e)
        {
            // The start point is the cursor in this form's client coordinates, while MouseMove
            // passes screen coordinates.
            parent.ControlFormMoveBeginRequest(this, this.PointToClient(System.Windows.Forms.Cursor.Position));
            moving = true;
        }

        private void panelBackground_MouseMove(object sender, MouseEventArgs e)
        {
            if (moving)
            {
                parent.ControlFormMoveRequest(this, e, System.Windows.Forms.Cursor.Position);
            }
        }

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
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            else
            {
                this.WindowState = FormWindowState.Maximized;
            }
        }

        // Title Bar
        private void panelBackground_Paint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            // Starts from the header's bounds inside the form (x = 1) and is shifted up one pixel.
            Rectangle stringBounds = panelBackground.Bounds;
            
            stringBounds.Y -= 1;

            if (imIcon != null)
            {
                // With form padding 1 the icon is drawn at x = 7, y = 4.
                var bounds = new Rectangle(Padding.Left + 6, 5, imIcon.Width, imIcon.Height);
                bounds.Y -= 1;

                graphics.DrawImage(imIcon, bounds);

                // For example, a 16-pixel icon on a 472-wide header moves the text to x = 24 with
                // width 449; a 23-pixel close button then leaves 426.
                stringBounds.Width -= (Padding.Left + 6 + imIcon.Width);
                stringBounds.X += (Padding.Left + 6 + imIcon.Width);
            }

            stringBounds.Width -= closeButton.Width;

            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            TextRenderer.DrawText(graphics, Text, Font, stringBounds, panelBackground.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        private void ControlForm_Resize(object sender, EventArgs e)
        {
            // Redraws the shadow to fit the new size.
            if(shadow != null)
            {
                shadow.RefreshShadow(true);
            }
        }

        private void closeButton_MouseEnter(object sender, EventArgs e)
        {
            // Hovering swaps in the active close image, and MouseLeave restores the inactive one.
            closeButton.Image = Properties.Resources.closeTab;
        }

        private void closeButton_MouseLeave(object sender, EventArgs e)
        {
            closeButton.Image = Properties.Resources.closeTabInactive;
        }
    }
}
