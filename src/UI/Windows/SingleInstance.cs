using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace BrileDor.UI.Windows
{
    /// <summary>
    /// The first instance holds a loopback port; a later start finds it taken and asks the first
    /// instance, through that port, to bring its main window to the front.
    /// </summary>
    static class SingleInstance
    {
        private const int Port = 47219;
        private static TcpListener listener;

        public static bool Start()
        {
            var first = new TcpListener(IPAddress.Loopback, Port);
            try
            {
                first.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            listener = first;
            new Thread(Listen) { IsBackground = true, Name = "SingleInstance" }.Start();
            return true;
        }

        private static void Listen()
        {
            try
            {
                while (true)
                {
                    listener.AcceptTcpClient().Close();
                    if (Application.OpenForms.Count > 0)
                    {
                        Form form = Application.OpenForms[0];
                        form.BeginInvoke(new MethodInvoker(() =>
                        {
                            form.Show();
                            if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
                            form.Activate();
                        }));
                    }
                }
            }
            catch (Exception) { }
        }

        public static void ShowFirstInstance()
        {
            try
            {
                using (var client = new TcpClient())
                    client.Connect(IPAddress.Loopback, Port);
            }
            catch (SocketException) { }
        }

        public static void Stop()
        {
            listener?.Stop();
        }
    }
}
