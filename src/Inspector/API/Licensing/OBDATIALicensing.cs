using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;

using BrileDor.Inspector.Network;
using BrileDor.Properties;

namespace BrileDor.Inspector.API.Licensing
{
    /// <summary>
    /// Client of the licence server at licenseServerUrl. Refresh posts the account, encrypted, and
    /// keeps the answer; only an answer that grants the licence makes Validated true.
    /// </summary>
    internal static class OBDATIALicensing
    {
        public static string UserAgent = "";

        public static int Status { get; private set; }
        public static string Text { get; private set; } = "";
        public static bool Validated { get; private set; }
        /// <summary>
        /// Whether the licence was valid before the latest refresh.
        /// </summary>
        public static bool WasLicensed { get; private set; }

        /// <summary>
        /// A network failure is thrown with its WebException as InnerException, so the caller can
        /// tell an untrusted certificate (TrustFailure) apart; the last answer is then kept.
        /// </summary>
        public static void Refresh(string username, string password)
        {
            WasLicensed = Validated;
            NameValueCollection answer;
            using (var encryption = new AuthenticationEncryption())
            using (var client = new WebClientEx(Settings.Default.requestTimeout * 1000, Settings.Default.recvTimeout * 1000) {Method = "POST", Headers = {{"User-Agent", UserAgent}}})
            {
                var form = new NameValueCollection
                {
                    {"user", Encode(encryption, username)},
                    {"pass", Encode(encryption, password)},
                    {"iv", Convert.ToBase64String(encryption.IV)}
                };
                try
                {
                    answer = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(client.UploadValues(Settings.Default.licenseServerUrl, form)));
                }
                catch (WebException ex)
                {
                    throw new Exception("The licence server could not be reached: " + ex.Message, ex);
                }
            }
            // A reply without a status throws here and leaves the licence as it was.
            Status = int.Parse(answer["status"]);
            Text = answer["text"] ?? "";
            Validated = answer["valid"] == "1";
        }

        private static string Encode(AuthenticationEncryption encryption, string text)
        {
            // EncodeString refuses an empty string, so an empty field is sent empty.
            return string.IsNullOrEmpty(text) ? "" : Convert.ToBase64String(encryption.EncodeString(text));
        }
    }
}
