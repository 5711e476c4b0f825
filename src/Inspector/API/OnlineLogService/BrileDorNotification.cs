/*
 * Holds one notice's display flag, title, message, image URL and extra info.
 */
namespace BrileDor.Inspector.API.OnlineLogService
{
    internal struct BrileDorNotification
    {
        public bool showNotice;
        public string title;
        public string message;
        public string imageUrl;
        public string moreInfo;

    }
}
