using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Web;

using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;
using BrileDor.Properties;
using BrileDor.UI.Windows;

namespace BrileDor.Inspector.API.OnlineLogService
{
    /// <summary>
    /// Client of the online log service at onlineLogUrl. Update posts the account and the running
    /// version, and keeps the version the service names and any notice it sends.
    /// </summary>
    internal static class BrileDorAPI
    {
        public static string UserAgent = "";

        private static ManualResetEvent resetEvent;

        public static bool UpdateAvailable { get; private set; }
        public static string UpdateVersion { get; private set; } = "";

        public static void SetResetEvent(ManualResetEvent doneEvent)
        {
            resetEvent = doneEvent;
        }

        /// <summary>
        /// Never throws, and always sets the reset event last: the worker waits on it with no
        /// timeout.
        /// </summary>
        public static void Update()
        {
            try
            {
                UpdateAvailable = false;
                NameValueCollection answer;
                using (var client = new WebClientEx(Settings.Default.requestTimeout * 1000, Settings.Default.recvTimeout * 1000) {Method = "POST", Headers = {{"User-Agent", UserAgent}}})
                {
                    var form = new NameValueCollection
                    {
                        {"user", Settings.Default.Username},
                        {"pass", EncryptionProvider.GetAccountPassword()},
                        {"version", VersionInfo.FullVersion}
                    };
                    answer = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(client.UploadValues(Settings.Default.onlineLogUrl, form)));
                }
                UpdateVersion = answer["version"] ?? "";
                UpdateAvailable = Version.TryParse(UpdateVersion, out var offered) && offered > Version.Parse(VersionInfo.FullVersion);

                var notice = new BrileDorNotification {showNotice = answer["notice"] == "1", title = answer["title"], message = answer["message"], moreInfo = answer["more"]};
                if (notice.showNotice)
                {
                    Logger.Write(notice.title, Logger.INFO, notice.message + " " + notice.moreInfo);
                }
            }
            catch (Exception x)
            {
                Logger.Write(x, Logger.WARNING, "Online log sync failed");
            }
            finally
            {
                try
                {
                    resetEvent?.Set();
                }
                catch (ObjectDisposedException)
                {
                    // The worker was aborted and its event is gone.
                }
            }
        }
    }
}
