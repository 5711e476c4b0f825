using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Notifiers;
using BrileDor.UI.Options;
using StreamServerStub;
using Xunit;

using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    public class NotifierTests
    {
        public NotifierTests() => TestEnvironment.Init();

        const Notifier.Conditions TrackChange = Notifier.Conditions.TrackTitleChange;
        const string Template = "%_STATION_NAME_%/%_STATION_TRACK_%/%_NO_SUCH_FIELD_%";

        static bool[] Ticked(Notifier.Conditions cond)
        {
            var ticked = new bool[5];
            ticked[(int)cond] = true;
            return ticked;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static T Attach<T>(Station station, T notifier) where T : Notifier
        {
            notifier.Stations.Add(station);
            station.NotificationList.Add(notifier);
            return notifier;
        }

        static Mail NewMail(int port)
        {
            var mail = new Mail();
            mail.SetData(new MailNotifierData { conditions = Ticked(TrackChange), stationGuid = new List<Guid>(), emailServer = "127.0.0.1", emailServerPort = port,
                emailAddress = "inspector@test.invalid", emailFrom = "Inspector", emailTo = "ops@test.invalid", emailSubject = "Now on %_STATION_NAME_%", emailTemplate = Template });
            return mail;
        }

        static WebScripting NewWeb(int port, bool suppress = false)
        {
            var web = new WebScripting();
            web.SetData(new WebNotifierData { conditions = Ticked(TrackChange), stationGuid = new List<Guid>(), suppressDuplicates = suppress,
                address = $"http://127.0.0.1:{port}/hook", method = 1, contentType = "text/plain", payload = Template });
            return web;
        }

        static FileComposer NewComposer(string path)
        {
            var composer = new FileComposer();
            composer.SetData(new ComposerNotifierData { conditions = Ticked(TrackChange), stationGuid = new List<Guid>(), fileName = path, fileMode = "Append",
                header = "Log", payload = Template, escapeSearch = "", escapeMode = "Double", escapeSequence = "" });
            return composer;
        }

        static FileTransports NewFtp(int port, string file)
        {
            var ftp = new FileTransports();
            ftp.SetData(new FileNotifierData { conditions = Ticked(TrackChange), stationGuid = new List<Guid>(), fileList = new List<string> { file }, protocol = "FTP",
                address = $"127.0.0.1:{port}/up", user = "radio", pass = "pw" });
            return ftp;
        }

        static Station NewStation(string track = null)
        {
            var station = new Station("Test Radio");
            station.AddServer("http://127.0.0.1:1/stream");
            if (track != null) station.SetTrack(track);
            return station;
        }

        static StreamWriter Lines(TcpClient client, out StreamReader reader)
        {
            client.ReceiveTimeout = 10000;
            reader = new StreamReader(client.GetStream());
            return new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        }

        /// <summary>
        /// Runs the editor as the program does, ticking only the station and Track Title Change, picking
        /// the kind and filling its page.
        /// </summary>
        static DialogResult Edit(Station station, Notifier existing, string kind, params string[] fields)
        {
            StationList.Add(station);
            var editor = existing == null ? new NotificationEditor() : new NotificationEditor(existing);
            Control Find(string name) => editor.Controls.Find(name, true).Single();
            var save = (Button)Find("buttonSave");
            editor.Shown += (s, e) =>
            {
                foreach (ListViewItem item in ((ListView)Find("listStations")).Items) item.Checked = item.Tag == station;
                save.PerformClick();
                ((ListView)Find("listCondtions")).Items.Cast<ListViewItem>().Single(i => i.Text == "Track Title Change").Checked = true;
                save.PerformClick();
                ((ComboBox)Find("comboNotifications")).SelectedItem = kind;
                for (int i = 0; i < fields.Length; i += 2) Find(fields[i]).Text = fields[i + 1];
                save.PerformClick();
            };
            // Every 5 s a message box is answered Yes, else the editor is ended, so a fault can't hang the test.
            var guard = new System.Windows.Forms.Timer { Interval = 5000, Enabled = true };
            guard.Tick += (s, e) =>
            {
                List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => f != editor).ToList();
                boxes.ForEach(f => f.DialogResult = DialogResult.Yes);
                if (boxes.Count == 0) editor.DialogResult = DialogResult.Abort;
            };
            try
            {
                return editor.ShowDialog();
            }
            finally
            {
                guard.Dispose();
                StationList.Remove(station);
                StationList.Delete(station);
            }
        }

        [Fact]
        public void EditorAddsComposerThatAPollWithNewTitleFills()
        {
            var stream = new StreamServer("shoutcast1", FreePort()) { Titles = new[] { "Alpha Song" }, TitleSeconds = 600 };
            string path = Path.Combine(TestEnvironment.Folder, "composer.txt");
            stream.Start();
            try
            {
                var station = new Station("Test Radio");
                IServer server = station.AddServer($"http://127.0.0.1:{stream.Port}/stream");
                Assert.Equal(DialogResult.OK, Edit(station, null, "File Composer", "textFile", path, "textPayload", Template));
                var composer = (FileComposer)station.NotificationList.Single();

                // One server's poll as SequenceThread.DoTask runs it.
                lock (station) station.StatsLock();
                server.UpdateStats();
                lock (station) station.ServerStatsComplete();
                lock (station) station.StatsUnlock();

                Assert.True(WaitFor(() => composer.State != Notifier.NotifierState.Never));
                Thread.Sleep(300);
                // The poll also raised Server Status Change, which isn't ticked.
                Assert.Equal(new[] { "Test Radio/Alpha Song/" }, File.ReadAllLines(path));
                Assert.Equal(Notifier.NotifierState.Success, composer.State);
            }
            finally
            {
                stream.Stop();
            }
        }

        [Fact]
        public void EditorChangingTheKindReplacesTheNotifier()
        {
            Station station = NewStation();
            Mail mail = Attach(station, NewMail(25));
            Assert.Equal(DialogResult.OK, Edit(station, mail, "Web Scripting", "textAddress", "http://127.0.0.1:1/hook"));
            Assert.IsType<WebScripting>(station.NotificationList.Single());
        }

        [Fact]
        public void EditorUncheckedStationDropsTheNotifier()
        {
            Station station = NewStation(), other = new Station("Other Radio");
            Mail mail = Attach(other, Attach(station, NewMail(25)));
            StationList.Add(other);
            try
            {
                Assert.Equal(DialogResult.OK, Edit(station, mail, "Mail"));
                Assert.Empty(other.NotificationList);
                Assert.Same(mail, station.NotificationList.Single());
            }
            finally
            {
                StationList.Remove(other);
                StationList.Delete(other);
            }
        }

        [Fact]
        public void MailSendsSubjectAndBodyFilledFromStation()
        {
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            Task<string> received = Task.Run(() =>
            {
                using (TcpClient client = smtp.AcceptTcpClient())
                {
                    StreamWriter w = Lines(client, out StreamReader r);
                    var data = new StringBuilder();
                    w.WriteLine("220 test");
                    for (string line; (line = r.ReadLine()) != null && !line.StartsWith("QUIT");)
                        if (line.StartsWith("DATA"))
                        {
                            w.WriteLine("354 go on");
                            for (; (line = r.ReadLine()) != "."; ) data.AppendLine(line);
                            w.WriteLine("250 queued");
                        }
                        else w.WriteLine("250 ok");
                    w.WriteLine("221 bye");
                    return data.ToString();
                }
            });
            try
            {
                Mail mail = NewMail(((IPEndPoint)smtp.LocalEndpoint).Port);
                mail.Process(NewStation("Alpha Song"), TrackChange);

                // Waited on, not awaited: a window made on this thread earlier leaves its context.
                Assert.True(received.Wait(10000));
                Assert.Contains("Subject: Now on Test Radio", received.Result);
                Assert.Contains("Test Radio/Alpha Song/", received.Result);
                Assert.Equal(Notifier.NotifierState.Success, mail.State);
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void WebScriptingPostsFilledPayloadAndSuppressesARepeatWhileRunning()
        {
            int port = FreePort();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var bodies = new List<string>();
            var release = new ManualResetEvent(false);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = http.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            lock (bodies) bodies.Add(context.Request.HttpMethod + " " + reader.ReadToEnd());
                        release.WaitOne(10000);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                Station station = NewStation();
                WebScripting web = Attach(station, NewWeb(port, true));
                station.SetTrack("Alpha Song");
                Assert.True(WaitFor(() => { lock (bodies) return bodies.Count > 0; }));
                // The first call is still held open, so this change finds the notifier running.
                station.SetTrack("Beta Song");
                release.Set();

                Assert.True(WaitFor(() => web.State != Notifier.NotifierState.Never));
                Thread.Sleep(300);
                Assert.Equal(new[] { "POST Test Radio/Alpha Song/" }, bodies);
                Assert.Equal(Notifier.NotifierState.Success, web.State);
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void FileTransportsUploadsComposedFileByFtp()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Folder, "ftp")).FullName;
            var commands = new List<string>();
            // A minimal FTP server: login, passive data connections, an empty NLST, MKD and STOR into the folder.
            Task served = Task.Run(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    StreamWriter w = Lines(client, out StreamReader r);
                    TcpListener data = null;
                    w.WriteLine("220 ready");
                    for (string line; (line = r.ReadLine()) != null;)
                    {
                        commands.Add(line);
                        string cmd = line.Split(' ')[0].ToUpperInvariant(), arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
                        if (cmd == "USER") w.WriteLine("331 password");
                        else if (cmd == "PASS") w.WriteLine(arg == "pw" ? "230 in" : "530 no");
                        else if (cmd == "PWD") w.WriteLine("257 \"/\"");
                        else if (cmd == "TYPE") w.WriteLine("200 ok");
                        else if (cmd == "MKD") w.WriteLine("257 " + Directory.CreateDirectory(Path.Combine(folder, arg.Trim('/'))).Name);
                        else if (cmd == "EPSV")
                        {
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            w.WriteLine($"229 passive (|||{((IPEndPoint)data.LocalEndpoint).Port}|)");
                        }
                        else if (cmd == "STOR" || cmd == "NLST")
                        {
                            w.WriteLine("150 go on");
                            using (TcpClient d = data.AcceptTcpClient())
                                if (cmd == "STOR")
                                    using (FileStream file = File.Create(Path.Combine(folder, arg.Trim('/'))))
                                        d.GetStream().CopyTo(file);
                            data.Stop();
                            w.WriteLine("226 stored");
                        }
                        else if (cmd == "QUIT") { w.WriteLine("221 bye"); break; }
                        else w.WriteLine("502 not here");
                    }
                }
            });
            try
            {
                Station station = NewStation("Alpha Song");
                string path = Path.Combine(TestEnvironment.Folder, "upload.txt");
                NewComposer(path).Process(station, TrackChange);
                FileTransports ftp = NewFtp(((IPEndPoint)server.LocalEndpoint).Port, path);
                ftp.Process(station, TrackChange);

                Assert.True(served.Wait(10000), string.Join("|", commands));
                Assert.Equal(new[] { "Log", "Test Radio/Alpha Song/" }, File.ReadAllLines(Path.Combine(folder, "up", "upload.txt")));
                Assert.Equal(Notifier.NotifierState.Success, ftp.State);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void FileTransportsCopiesTheFileItsComposerWroteForTheChange()
        {
            Station station = NewStation();
            string path = Path.Combine(TestEnvironment.Folder, "composed.txt"), folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Folder, "copies")).FullName;
            // The transport comes first in the list, so only the wait keeps it from copying too early.
            FileTransports copy = Attach(station, new FileTransports());
            copy.SetData(new FileNotifierData { conditions = Ticked(TrackChange), stationGuid = new List<Guid>(), fileList = new List<string> { path }, protocol = "File", address = folder });
            Attach(station, NewComposer(path));
            station.SetTrack("Alpha Song");

            Assert.True(WaitFor(() => copy.State != Notifier.NotifierState.Never));
            Assert.Equal(new[] { "Log", "Test Radio/Alpha Song/" }, File.ReadAllLines(Path.Combine(folder, "composed.txt")));
        }

        [Fact]
        public void RefusedDeliverySetsFailure()
        {
            int closed = FreePort();
            Station station = NewStation("Alpha Song");
            string missing = Path.Combine(TestEnvironment.Folder, "no-such-folder", "out.txt");
            foreach (Notifier notifier in new Notifier[] { NewMail(closed), NewWeb(closed), NewFtp(closed, missing), NewComposer(missing) })
            {
                notifier.Process(station, TrackChange);
                Assert.Equal(Notifier.NotifierState.Failure, notifier.State);
            }
        }
    }
}
