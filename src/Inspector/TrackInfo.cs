/*
 * Turns a raw track string such as "Artist - Title" into artist, title, album, duration and
 * cover-art URLs by querying the track.getinfo endpoint at the configured trackInfoUrl, then
 * fetches and caches the cover images. FillDetails splits the string on '-' and, on a background
 * thread, tries up to four artist/title/album combinations, moving on only when a request throws;
 * OnUpdateTrack reports when the lookup ends. The XML reply fills private fields that are exposed
 * through properties whose setters discard values. GetLargestImage fetches the biggest listed
 * image either on the calling thread or on a worker thread that reports through
 * OnUpdateImageDownloaded. PurgeImages frees images not handed out within the configured age.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector
{
    [Serializable]
    public class TrackInfo : IDisposable
    {
        /// <summary>
        /// Raised with the new image after DownloadImage finishes, with the cached image by
        /// GetLargestImage(true), or with null when no image URL is known; it may run on a worker
        /// thread.
        /// </summary>
        [NonSerialized] [XmlIgnore] public UpdateImageDownloaded OnUpdateImageDownloaded;
        /// <summary>
        /// Shared by every instance and sent as the User-Agent header on each info request; being
        /// static, it is never stored with a track.
        /// </summary>
        [XmlIgnore] public static string UserAgent;

        /// <summary>
        /// Raised on the lookup thread after the two- or three-part paths finish, whether or not a
        /// request succeeded; strings that split into four or more parts never raise it.
        /// </summary>
        [NonSerialized][XmlIgnore]
        public UpdateTrackEvent OnUpdateTrack;

        /// <summary>
        /// The four image slots map to the sizes small, medium, large and extralarge; a
        /// largestImageIndex of -1 means no image URL is known yet.
        /// </summary>
        public TrackInfo()
        {
            track = "";
            imagesUrl = new string[4];
            images = new Image[4];
            succeeded = false;
            largestImageIndex = -1;
            title = "";
            album = "";
            artist = "";
        }

        /// <summary>
        /// Only this constructor sets track, which is readonly; an instance made without it keeps
        /// an empty track, and RetrieveLastFmInfo then throws TrackEmptyException.
        /// </summary>
        public TrackInfo(string track)
        {
            this.track = track;
            imagesUrl = new string[4];
            images = new Image[4];
            succeeded = false;
            largestImageIndex = -1;
            title = "";
            album = "";
            artist = "";
        }

        public string Track
        {
            //this property is being stored on-disk, dont change.
            get { return track; }
            // Each setter here ignores the assigned value, so these properties change only through
            // the private fields that a lookup fills.
            set { return; }
        }

        public string Artist
        {
            //this property is being stored on-disk, dont change.
            get { return artist; }
            set { return; }
        }

        public string Album
        {
            //this property is being stored on-disk, dont change.
            get { return album; }
            set { return; }
        }

        public string Title
        {
            //this property is being stored on-disk, dont change.
            get { return title; }
            set { return; }
        }

        public int Duration
        {
            //this property is being stored on-disk, dont change.
            get { return duration; }
            set { return; }
        }

        public string[] WebImageUrls
        {
            //this property is being stored on-disk, dont change.
            get { return imagesUrl; }
            set { return; }
        }

        public bool Succeeded
        {
            //this property is being stored on-disk, dont change.
            get { return succeeded; }
            set { return; }
        }

        public int ErrorCode
        {
            //this property is being stored on-disk, dont change.
            get { return errorCode; }
            set { return; }
        }

        public string ErrorMessage
        {
            //this property is being stored on-disk, dont change.
            get { return errorMessage; }
            set { return; }
        }

        public int RefCount { get; set; }

        /// <summary>
        /// Removes the spaces left by splitting on '-': "Artist - Title" splits into "Artist " and
        /// " Title". It runs before every request, so each retry sends trimmed values.
        /// </summary>
        private void trimTrackAttributes()
        {
            title = title.Trim();
            album = album.Trim();
            artist = artist.Trim();
        }

        /// <summary>
        /// Drops a bracketed suffix: "Song [Live] (Remix)" is cut at '(' to "Song [Live] ", then at
        /// '[' and trimmed to "Song". A '[' is only looked for once a '(' is found past index 0, so
        /// "Song [Live]" comes back unchanged, and applying it twice gives the same result as
        /// applying it once.
        /// </summary>
        private string TitleStrip(string rawTitle)
        {
            if (rawTitle.IndexOf("(", StringComparison.Ordinal) > 0)
            {
                rawTitle = rawTitle.Substring(0, rawTitle.IndexOf("(", StringComparison.Ordinal));
                if (rawTitle.IndexOf("[", StringComparison.Ordinal) > 0)
                {
                    rawTitle = rawTitle.Substring(0, rawTitle.IndexOf("[", StringComparison.Ordinal));
                }
                rawTitle = rawTitle.Trim();
            }
            return rawTitle;
        }

        public delegate void UpdateImageDownloaded(TrackInfo track, Image coverImage);

        public delegate void UpdateTrackEvent(TrackInfo track);

        
        #region Public Methods

        /// <summary>
        /// Frees the cached images before waiting on the lookup thread; the image URLs stay set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            // Join blocks until the lookup thread ends, so Dispose can wait on a network call that
            // takes up to the request timeouts. The thread clears the field as it ends, so each use
            // allows for null.
            while (processTrackInfoWorker?.IsAlive == true)
            {
                Log.Logger.Write("Track Info Thread Join in process.");
                processTrackInfoWorker?.Join();
                processTrackInfoWorker = null;
            }
        }

        /// <summary>
        /// Body of the lookup thread. Splitting on every '-' means a hyphen inside a name adds a
        /// part: "Up-Beat - Song" gives three parts and takes the artist, title, album path, while
        /// four or more parts skip the lookup entirely.
        /// </summary>
        private void ProcessTrackInfo()
        {
            trackSearchables = track.Split('-');
            if (trackSearchables.Length == 2)
            {
                //try to get Artist & Title
                SetArtistTitleDetailsAndRetrieveInfo();
            }
            else if (trackSearchables.Length == 3)
            {
                //try to get Artist, Album, Title
                SetArtistTitleAlbumDetailsAndRetrieveInfo();
            }
            // Cleared on exit so the wait loop in Dispose finds no thread to join.
            processTrackInfoWorker = null;
        }

        /// <summary>
        /// Two tries: artist and title as split, then the title after TitleStrip. A retry happens
        /// only when a request throws; a reply with a non-ok status returns normally, leaves
        /// succeeded false and ends the chain.
        /// </summary>
        private void SetArtistTitleDetailsAndRetrieveInfo()
        {
            artist = trackSearchables[0];
            title = trackSearchables[1];
            // 1st attempt.
            try
            {
                RetrieveLastFmInfo();
            }
            catch (Exception e)
            {
                Log.Logger.Write(e);
                // 2nd attempt - try again with trimmed title.
                title = TitleStrip(title);
                try
                {
                    RetrieveLastFmInfo();
                }
                catch (Exception exception)
                {
                    Log.Logger.Write(exception);
                }
            }
            OnUpdateTrack?.Invoke(this);
        }

        /// <summary>
        /// Tries up to four combinations in order: parts read as artist, title, album; the same
        /// with a stripped title; the second and third parts swapped into album and title; then
        /// that swap with a stripped title. Album is never sent in the request, so the swap only
        /// changes which part is sent as the title.
        /// </summary>
        private void SetArtistTitleAlbumDetailsAndRetrieveInfo()
        {
            artist = trackSearchables[0];
            title = trackSearchables[1];
            album = trackSearchables[2];
            // 1st attempt.
            try
            {
                RetrieveLastFmInfo();
            }
            catch (Exception e)
            {
                Log.Logger.Write(e);
                // 2nd attempt - try again with trimmed title.
                title = TitleStrip(title);
                // TitleStrip runs again inside the next step, which leaves an already stripped
                // title unchanged.
                SetTitleDetailsAndRetrieveInfo();
            }
            OnUpdateTrack?.Invoke(this);
        }

        /// <summary>
        /// Resets artist and album from the split parts and falls through to the swapped order when
        /// the request throws.
        /// </summary>
        private void SetTitleDetailsAndRetrieveInfo()
        {
            artist = trackSearchables[0];
            title = TitleStrip(title);
            album = trackSearchables[2];
            try
            {
                RetrieveLastFmInfo();
            }
            catch (Exception e)
            {
                Log.Logger.Write(e);
                SetArtistAlbumTitleDetailsAndRetrieveInfo();
            }
        }

        private void SetArtistAlbumTitleDetailsAndRetrieveInfo()
        {
            // Both exceptions in this final step are only logged, so the chain ends here and the
            // caller still raises OnUpdateTrack.
            artist = trackSearchables[0];
            album = trackSearchables[1];
            title = trackSearchables[2];
            // 3rd attempt - try again with album and title swapped.
            try
            {
                RetrieveLastFmInfo();
            }
            catch (Exception e)
            {
                Log.Logger.Write(e);
                title = TitleStrip(title);
                // 4th attempt - try again with trimmed title.
                try
                {
                    RetrieveLastFmInfo();
                }
                catch (Exception exception)
                {
                    Log.Logger.Write(exception);
                }
            }
        }

        /// <summary>
        /// Returns at once; the lookup runs on a new thread and reports through OnUpdateTrack. A
        /// track with no '-' starts no thread and raises no event.
        /// </summary>
        public void FillDetails()
        {
            if (TrackHasDivider())
            {
                StartTrackInfoRetrievalWorker();
            }
        }

        private bool TrackHasDivider()
        {
            return track.IndexOf("-", StringComparison.Ordinal) >= 0;
        }

        private void StartTrackInfoRetrievalWorker()
        {
            // The thread is kept in a field so Dispose can join it.
            processTrackInfoWorker = new Thread(ProcessTrackInfo);
            processTrackInfoWorker.Start();
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is freed; the image URLs are left in place either way.
            if (disposing && images != null)
                for (var i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    if (image != null)
                    {
                        image.Dispose();
                        images[i] = null;
                    }
                }
        }

        /// <summary>
        /// Makes one synchronous request with the current artist and title fields. It throws
        /// TrackEmptyException for an empty track and lets network and XML errors propagate, and
        /// those exceptions are what move the retry chain forward.
        /// </summary>
        public void RetrieveLastFmInfo()
        {
            if (track == "")
                throw new TrackEmptyException("Track Paramter Empty");
            trimTrackAttributes();
            var request = SetupLastFmRequest();
            ProcessLastFmXmlReturn(request);
        }

        private WebClientEx SetupLastFmRequest()
        {
            // A 10-second timeout and a 5-second read/write timeout, in milliseconds.
            return new WebClientEx(10000, 5000, true) {Headers = {{"User-Agent", UserAgent}}};
        }

        private void ProcessLastFmXmlReturn(WebClientEx lastFmRequest)
        {
            var lastFmInfoUrl =
                    Properties.Settings.Default.trackInfoUrl + "?method=track.getinfo&api_key=YOUR_LASTFM_API_KEY&artist="
                    + HttpUtility.UrlEncode(artist) + "&track=" + HttpUtility.UrlEncode(title);
            // The ?? guard turns a null stream into an exception, which the callers treat as a
            // failed attempt.
            using (var xmlR = new XmlTextReader(lastFmRequest.OpenRead(lastFmInfoUrl) ??
                                                throw new InvalidOperationException(
                                                    "Failed Opening Song Info Page")))
            {
                xmlR.DtdProcessing = DtdProcessing.Ignore;
                xmlR.WhitespaceHandling = WhitespaceHandling.All;
                // The reader walks the reply in order: the "lfm" element sets succeeded when its
                // status is "ok"; before that only "error" elements are read, and after it
                // duration and album are read. The closing "lfm" tag has no status attribute and
                // changes nothing.
                while (xmlR.Read())
                {
                    if (xmlR.Name == "lfm")
                    {
                        if (xmlR.GetAttribute("status") == "ok")
                        {
                            succeeded = true;
                        }
                    }
                    else if (!succeeded)
                    {
                        if (xmlR.Name == "error")
                        {
                            // A code that is missing or not an integer throws, which counts as a
                            // failed attempt.
                            errorCode = int.Parse(xmlR.GetAttribute("code") ??
                                                  throw new InvalidOperationException(
                                                      "Failed parsing song info error code"));
                            errorMessage = xmlR.ReadElementContentAsString();
                        }
                    }
                    else if (xmlR.Name == "duration")
                    {
                        // Throws if the content is not an integer, failing the attempt even though
                        // succeeded is already true.
                        duration = xmlR.ReadElementContentAsInt();
                    }
                    else if (xmlR.Name == "album")
                    {
                        // This inner loop reads to the end of the document, so every later "title"
                        // or "image" element, inside the album or after it, is taken as album
                        // data.
                        while (xmlR.Read())
                        {
                            if (xmlR.Name == "title")
                            {
                                album = xmlR.ReadElementContentAsString();
                            }
                            else if (xmlR.Name == "image")
                            {
                                // The size attribute is read first because
                                // ReadElementContentAsString moves the reader past the element.
                                var attributeName = xmlR.GetAttribute("size");
                                var imageUrl = xmlR.ReadElementContentAsString();
                                // largestImageIndex only rises: sizes arriving as small, large,
                                // medium give 0, then 2, and it stays at 2. Empty URLs and unknown
                                // sizes are skipped.
                                if (attributeName == "small" && imageUrl != "")
                                {
                                    imagesUrl[0] = imageUrl;
                                    if (largestImageIndex < 0)
                                    {
                                        largestImageIndex = 0;
                                    }
                                }
                                else if (attributeName == "medium" && imageUrl != "")
                                {
                                    imagesUrl[1] = imageUrl;
                                    if (largestImageIndex < 1)
                                    {
                                        largestImageIndex = 1;
                                    }
                                }
                                else if (attributeName == "large" && imageUrl != "")
                                {
                                    imagesUrl[2] = imageUrl;
                                    if (largestImageIndex < 2)
                                    {
                                        largestImageIndex = 2;
                                    }
                                }
                                else if (attributeName == "extralarge" && imageUrl != "")
                                {
                                    imagesUrl[3] = imageUrl;
                                    largestImageIndex = 3;
                                }

                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread started by GetLargestImage(true). The ServicePointManager changes apply
        /// to the whole process and add TLS 1.2 to the protocols already allowed. An empty download
        /// or any exception ends without raising OnUpdateImageDownloaded.
        /// </summary>
        private void DownloadImage()
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

                using (var webClient = new WebClientEx())
                {
                    var rawImage = webClient.DownloadData(imagesUrl[largestImageIndex]);
                    if (rawImage.Length == 0) return;
                    using (var ms = new MemoryStream(rawImage))
                    {
                        // Image.FromStream needs its stream kept open while the image lives, so a
                        // copy is kept.
                        using (var image = Image.FromStream(ms)) images[largestImageIndex] = new Bitmap(image);
                        lastImageAccess = DateTime.Now;
                        OnUpdateImageDownloaded?.Invoke(this, images[largestImageIndex]);
                    }
                }
            }catch(Exception e)
            {
                Log.Logger.Write(e);
            }
        }

        /// <summary>
        /// With async true it always returns null. With no known URL it raises
        /// OnUpdateImageDownloaded with null, with nothing cached it starts DownloadImage on a new
        /// thread (one per such call), and with a cached image it raises the event at once. With
        /// async false it downloads on the calling thread when needed and returns the image, or
        /// null when there is no URL, the data is empty or the download fails.
        /// </summary>
        public Image GetLargestImage(bool async = false)
        {
            if (async)
            {
                if (largestImageIndex >= 0)
                {
                    if (images[largestImageIndex] == null)
                    {
                        var worker = new Thread(DownloadImage);
                        worker.Start();
                        return null;
                    }
                    if (OnUpdateImageDownloaded != null)
                    {
                        if (images[largestImageIndex] != null)
                        {
                            // lastImageAccess is set whenever the image is handed out.
                            lastImageAccess = DateTime.Now;
                        }
                        OnUpdateImageDownloaded(this, images[largestImageIndex]);
                    }
                    return null;
                }
                OnUpdateImageDownloaded?.Invoke(this, null);
                return null;
            }
            if (largestImageIndex >= 0)
            {
                if (images[largestImageIndex] == null)
                {
                    //download on-the-spot
                    try
                    {
                        using (var webClient = new WebClientEx())
                        {
                            var rawImage = webClient.DownloadData(imagesUrl[largestImageIndex]);
                            // Empty data caches nothing, so the next call tries the download
                            // again.
                            if (rawImage.Length == 0) return null;
                            using (var ms = new MemoryStream(rawImage))
                            using (var image = Image.FromStream(ms))
                            {
                                images[largestImageIndex] = new Bitmap(image);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Write(e);
                        return null;
                    }
                }
                if (images[largestImageIndex] != null)
                {
                    // Refreshing the access time keeps PurgeImages from freeing an image that was
                    // just handed out.
                    lastImageAccess = DateTime.Now;
                }
                return images[largestImageIndex];
            }
            return null;
        }

        /// <summary>
        /// Null when the reply listed no non-empty image URL.
        /// </summary>
        public string GetLargestImageUrl()
        {
            return largestImageIndex >= 0 ? imagesUrl[largestImageIndex] : null;
        }

        /// <summary>
        /// Frees the images once the last hand-out is older than albumCoverMaxAge minutes: with an
        /// age of 30, an access 10 minutes ago returns early, and one 45 minutes ago disposes every
        /// cached image. The URLs stay, so GetLargestImage can download the image again.
        /// </summary>
        public void PurgeImages()
        {
            //if no images have been loaded, return quickly.
            if (images == null || lastImageAccess == DateTime.MinValue)
            {
                return;
            }
            if (lastImageAccess.CompareTo(
                    DateTime.Now.AddMinutes(Properties.Settings.Default.albumCoverMaxAge * -1)) >= 0) return;
            for (var i = 0; i < images.Length; i++)
            {
                var image = images[i];
                if (image != null)
                {
                    image.Dispose();
                    images[i] = null;
                }
            }
        }

        public override string ToString()
        {
            return $"Artist: {artist}|Album: {album}|Title: {title}|Duration: {duration}";
        }

        #endregion Public Methods

        #region Property Fields

        private readonly string track;
        private string artist;
        private string album;
        private string title;
        /// <summary>
        /// Parts of track split on '-'; the Set methods index into it and rely on ProcessTrackInfo
        /// having checked the part count.
        /// </summary>
        private string[] trackSearchables;
        private int duration;
        /// <summary>
        /// -1 when no image URL is known, otherwise 0 to 3, indexing both imagesUrl and images.
        /// </summary>
        private int largestImageIndex;

        private readonly string[] imagesUrl;
        private readonly Image[] images;

        private bool succeeded;
        private int errorCode;
        private string errorMessage;

        #endregion Property Fields

        #region Track Info

        /// <summary>
        /// A Thread cannot be serialized, so it is left out.
        /// </summary>
        [NonSerialized]
        private Thread processTrackInfoWorker;

        #endregion Track Info

        /// <summary>
        /// DateTime.MinValue until an image is first handed out; PurgeImages reads it to decide
        /// when to free images.
        /// </summary>
        private DateTime lastImageAccess = DateTime.MinValue;

    }
    //based on http://msdn.microsoft.com/en-us/library/77092325(v=vs.110).aspx

    [Serializable]
    internal class TrackEmptyException : Exception
    {
        /// <summary>
        /// Thrown by RetrieveLastFmInfo when track is empty.
        /// </summary>
        public TrackEmptyException()
        {
        }

        public TrackEmptyException(string message) : base(message)
        {
        }

        public TrackEmptyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected TrackEmptyException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
