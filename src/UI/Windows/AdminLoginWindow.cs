using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector;

namespace BrileDor.UI.Windows
{
    /// <summary>
    /// Asks a server's admin user name and password. OK keeps them only once the server accepts
    /// them, and the server is then polled as admin; closing it otherwise marks the server so it
    /// isn't asked again until its credentials are cleared.
    /// </summary>
    public class AdminLoginWindow : Form
    {
        private readonly TextBox user = new TextBox { Name = "user", Width = 200 };
        private readonly TextBox password = new TextBox { Name = "password", Width = 200, UseSystemPasswordChar = true };
        private readonly Label refused = new Label { Name = "refused", AutoSize = true, ForeColor = Color.Red };

        /// <param name="kind">The server's parser, which checks the login.</param>
        public AdminLoginWindow(IServer server, ServerType kind)
        {
            Text = "Admin Login - " + server.Address;
            Size = new Size(380, 190);
            StartPosition = FormStartPosition.CenterParent;
            user.Text = server.StatsUser ?? "admin";
            var fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            fields.Controls.AddRange(new Control[] { new Label { Text = "User name:", AutoSize = true }, user,
                new Label { Text = "Password:", AutoSize = true }, password, refused });
            fields.SetColumnSpan(refused, 2);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Name = "ok", Text = "OK" };
            ok.Click += (s, e) =>
            {
                if (kind.VerifyCredentials(user.Text, password.Text))
                {
                    server.StatsUser = user.Text;
                    server.StatsPass = password.Text;
                    server.IsAdmin = true;
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    refused.Text = "The server refused this user name and password.";
                }
            };
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) server.IsAdminCancelled = true;
            };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(fields);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
