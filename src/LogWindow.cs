using System;
using System.Windows.Forms;
using BrileDor.Inspector.Log;

namespace BrileDor
{
    public partial class LogWindow : UI.DetailTabs.DetachableTabUserControl
    {
        /// <summary>
        /// The group for the date currently being appended. Entries join it until an entry with a
        /// different calendar date arrives.
        /// </summary>
        ListViewGroup lvGroup = null;
        bool _initialized = false;

        private delegate void WriteLineDelegate(LogEntry logEntry);

        /// <summary>
        /// Constructor
        /// </summary>
        public LogWindow()
        {
            InitializeComponent();
            // this works around a problem with listview flickering when list updates
            typeof(ListViewEx).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(listViewLogger, true, null);
        }
        /// <summary>
        /// Call when object is cleaned up to removed the reference from the logger object
        /// Note that due to listview item removal lockup issues, we can't use the close and 
        /// and relie on the user to close the application.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes first so the static logger no longer holds this control or calls into
            // it once disposed.
            Logger.OnLog -= WriteLine;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void LogWindow_Load(object sender, EventArgs e)
        {
            // Guards against replaying the history and subscribing twice if Load is raised again.
            if (_initialized)
                return;
            _initialized = true;
            listViewLogger.Scrolled += listViewLogger_Scrolled;
            // Locking the shared list keeps the logger from adding or trimming entries while they
            // are replayed.
            lock (Logger.LogEntries)
                foreach (LogEntry le in Logger.LogEntries)
                    WriteLine(le);
            Logger.OnLog += WriteLine;
        }

        private void listViewLogger_Scrolled(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Create entry in the list entry for display on page.
        /// </summary>
        /// <param name="logEntry">information about the event to display</param>
        public void WriteLine(LogEntry logEntry)
        {
            // Logger calls this on whatever thread logged. BeginInvoke posts the work to the UI
            // thread without waiting, so the logging thread, which holds the logger's lock, never
            // blocks on the UI.
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new WriteLineDelegate(WriteLine), new Object[] { logEntry });
                }
                catch (Exception ex)
                {
                    Logger.Write(ex, Logger.ERROR);
                }
                return;
            }

            if (logEntry.level == Logger.INFO && !toolShowInfos.Checked)
                return;
            if (logEntry.level == Logger.WARNING && !toolShowWarnings.Checked)
                return;
            if (logEntry.level == Logger.ERROR && !toolShowErrors.Checked)
                return;
            if (logEntry.level == Logger.DEBUG && !toolShowDebugs.Checked)
                return;
            if (logEntry.level == Logger.TRACE && !toolShowTraces.Checked)
                return;


            // set up a new group for a separate date
            if (lvGroup != null)
            {
                // Entries arrive in time order, so a change of calendar date starts a new group.
                // The group Tag keeps the first entry's date for comparison.
                if (logEntry.EventDate.Date.CompareTo(((DateTime)lvGroup.Tag).Date) != 0)
                {
                    lvGroup = new ListViewGroup(logEntry.EventDate.ToShortDateString(), HorizontalAlignment.Center) { Tag = logEntry.EventDate };
                    listViewLogger.Groups.Add(lvGroup);
                }
            }
            else
            {
                lvGroup = new ListViewGroup(logEntry.EventDate.ToShortDateString(), HorizontalAlignment.Center)
                {
                    Name = logEntry.EventDate.ToShortDateString(),
                    Tag = logEntry.EventDate
                };
                listViewLogger.Groups.Add(lvGroup);
            }
            // add a new log entry line
            ListViewItem lvi = new ListViewItem(new string[] { logEntry.EventDate.ToLongTimeString(), logEntry.logMessage }, logEntry.level, lvGroup)
            {
                Tag = logEntry,
            };

            listViewLogger.Items.Add(lvi);

            // trim log window
            if (listViewLogger.Items.Count > 1000)
                listViewLogger.Items.RemoveAt(0);

            DoAutoScroll();
        }

        private void DoAutoScroll()
        {
            // With fewer than two items there is nothing to scroll.
            if (listViewLogger.Items.Count < 2) return;
            // Scrolls only when the newest item is out of view.
            if (!listViewLogger.ClientRectangle.IntersectsWith(listViewLogger.Items[listViewLogger.Items.Count - 1].Bounds))
                listViewLogger.EnsureVisible(listViewLogger.Items.Count - 1);
        }

        LogEntryWindow logEntryWindow;
        /// <summary>
        /// Bring up window to allow viewing of a particular log entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewLogger_DoubleClick(object sender, EventArgs e)
        {
            if (logEntryWindow != null)
                logEntryWindow.Dispose();
            // MultiSelect is off, so at most one item is selected. The Tag holds the LogEntry set
            // in WriteLine.
            logEntryWindow = new LogEntryWindow(((LogEntry)((ListView)sender).SelectedItems[0].Tag));
            // ShowDialog blocks until the detail window closes.
            logEntryWindow.ShowDialog();
            logEntryWindow.BringToFront();
        }

        /// <summary>
        /// Reloads and updates the filtered view of the log based on updated parameters
        /// </summary>
        void LogRefresh()
        {
            // Unsubscribes while rebuilding so live entries are not mixed into the replay. The
            // group is reset so date grouping restarts from the first replayed entry.
            Logger.OnLog -= WriteLine;
            lvGroup = null;
            listViewLogger.Items.Clear();
            lock (Logger.LogEntries)
            {
                foreach (LogEntry le in Logger.LogEntries)
                    WriteLine(le);
            }
            Logger.OnLog += WriteLine;
        }

        /// <summary>
        /// Allows filtering of a particular level of message - the highest level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolShowInfos_Click(object sender, EventArgs e)
        {
            LogRefresh();
        }

        /// <summary>
        /// Allows filtering of a particular Level of message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolShowWarnings_Click(object sender, EventArgs e)
        {
            LogRefresh();
        }

        /// <summary>
        /// Allows filtering of a particular Level of message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolShowErrors_Click(object sender, EventArgs e)
        {
            LogRefresh();
        }

        /// <summary>
        /// Allows filtering of a particular Level of message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolShowDebugs_Click(object sender, EventArgs e)
        {
            LogRefresh();
        }


        /// <summary>
        /// Allows filtering of a particular level of message - the lowest level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolShowTraces_Click(object sender, EventArgs e)
        {
            LogRefresh();
        }

        public override bool SetStation(Inspector.IStation station, Inspector.IServer server = null)
        {
            return false;
        }

        private void listViewLogger_Resize(object sender, EventArgs e)
        {
            // Gives the message column whatever width is left after the time column, the scrollbar
            // and a small margin.
            if(listViewLogger.Columns.Count>1)
            listViewLogger.Columns[1].Width =
                listViewLogger.Width -
                listViewLogger.Columns[0].Width -
                SystemInformation.VerticalScrollBarWidth - 5;
        }
    }
    public class ListViewEx : System.Windows.Forms.ListView
    {
        public event EventHandler<EventArgs> Scrolled;

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handles the message first, so the scroll position has already changed when
            // Scrolled is raised.
            base.WndProc(ref m);
            const int WM_VSCROLL = 0x115;
            if (m.Msg == WM_VSCROLL && Scrolled != null)
                Scrolled(this, new EventArgs()); // raised when the vertical scroll position is changed
        }
    }
}
