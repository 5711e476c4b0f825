using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector.Log;

namespace BrileDor
{
    /// <summary>
    /// Shows one log entry in full: its time, level, caller and both message parts.
    /// </summary>
    public class LogEntryWindow : Form
    {
        public LogEntryWindow(LogEntry logEntry)
        {
            Text = "Log Entry";
            Size = new Size(520, 360);
            StartPosition = FormStartPosition.CenterParent;
            var text = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Text = string.Join("\r\n", logEntry.EventDate.ToString(), Logger.levelStr[logEntry.level], logEntry.caller, "",
                    logEntry.logMessage, "", logEntry.moreLogMessage)
            };
            Controls.Add(text);
        }
    }
}
