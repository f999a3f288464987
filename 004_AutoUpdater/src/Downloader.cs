/*
 * Downloads the update feed as text and update files to disk over WebRequest. Host resolution is
 * checked first so an offline machine fails with a clear WebException. File downloads stream in
 * small chunks, report progress to an optional callback at most about once a second, and can be
 * cut short through the shared ShouldStop flag.
 */
using System;
using System.IO;
using System.Net;

namespace AutoUpdater
{
    public static class Downloader
    {
        #region Public Interface

        #region Declarations

        /// <summary>
        /// Snapshot passed to the progress callback; FileSizeInBytes is the server's
        /// Content-Length, which may be -1 when unknown.
        /// </summary>
        [Serializable]
        public class DownloadProgressInfo
        {
            public long FileSizeInBytes { get; set; }
            public long DownloadedInBytes { get; set; }
        }

        [Serializable]
        public delegate void ReportProgressDelegate(DownloadProgressInfo currentStatus);

        #endregion

        /// <summary>
        /// Returns the whole response body, or an empty string when no response stream is
        /// available; network failures propagate as exceptions.
        /// </summary>
        public static string GetUpdatesFeed(string feedUrl)
        {
            // Fail fast if we couldn't resolve the host name.
            TryResolvingHost(feedUrl);

            var result = string.Empty;

            WebRequest request = WebRequest.Create(feedUrl);
            request.Method = "GET";

            using (WebResponse webResponse = request.GetResponse())
            {
                Stream webStream = webResponse.GetResponseStream();
                if (webStream != null)
                    using (var websiteContent = new StreamReader(webStream, true))
                        result = websiteContent.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Make sure that we can resolve the update host name.
        /// </summary>
        /// <param name="feedUrl"></param>
        public static void TryResolvingHost(string feedUrl)
        {
            // A malformed URL throws here, outside the try, so it surfaces as a UriFormatException
            // rather than a WebException.
            var baseUri = new Uri(feedUrl);

            // - This will throw a dns exception if we cannot resolve the host.
            // - Just let any exceptions propagate to the top, as we cannot do any meaningful recovery
            //   if the host cannot be resolved.
            try
            {
                System.Net.Dns.GetHostEntry(baseUri.Host);
            }
            catch (Exception)
            {
                // Any resolution failure is replaced by this WebException, and the original
                // exception is not attached.
                throw new WebException(
                    string.Format("Failed to resolve {0}. Check your connectivity.", baseUri.Host),
                    WebExceptionStatus.ConnectFailure);
            }
        }

        public static bool DownloadToFile(string fileUrl,
                                          string tempLocation,
                                          ReportProgressDelegate onProgress)
        {
            WebRequest sourceFileRequest = WebRequest.Create(fileUrl);

            // The target file is created or truncated before any data is read, so it exists even
            // when the method returns false.
            using (WebResponse response = sourceFileRequest.GetResponse())
            using (var localFile = File.Create(tempLocation))
            using (Stream readStream = response.GetResponseStream())
            {
                if (readStream == null)
                    return false;

                long downloadSize = response.ContentLength;
                long totalBytes = 0;

                var buffer = new byte[BufferSize];
                int bytesRead;

                // Backdating by one interval makes the first chunk report immediately.
                var lastReported = DateTime.Now.Subtract(_onProgressReportInterval);
                do
                {
                    bytesRead = readStream.Read(buffer, 0, buffer.Length);
                    totalBytes += bytesRead;

                    // The final read returns 0 bytes, and writing zero bytes is harmless.
                    localFile.Write(buffer, 0, bytesRead);

                    if (onProgress != null)
                    {
                        TimeSpan sinceLastTime = DateTime.Now.Subtract(lastReported);
                        if (sinceLastTime.TotalSeconds >= 1.0)
                        {
                            ReportProgress(onProgress, totalBytes, downloadSize);
                            lastReported = DateTime.Now;
                        }
                    }
                }
                while (bytesRead > 0 && !ShouldStop);

                // One final report is always attempted so the caller sees the end total.
                ReportProgress(onProgress, totalBytes, downloadSize);

                // Success means byte count equals Content-Length, e.g. 2500 bytes read as
                // 1024+1024+452 gives true; an unknown length (-1) or an early stop gives false.
                return totalBytes == downloadSize;
            }
        }

        private static void ReportProgress(ReportProgressDelegate onProgress, long totalBytes, long downloadSize)
        {
            if (onProgress != null)
                onProgress(
                    new DownloadProgressInfo
                    {
                        DownloadedInBytes = totalBytes,
                        FileSizeInBytes   = downloadSize
                    });
        }
        #endregion Public Interface

        /// <summary>
        /// Used only to backdate the first progress timestamp.
        /// </summary>
        private static readonly TimeSpan _onProgressReportInterval = new TimeSpan(0, 0, 1); // 1 sec

        private const int BufferSize = 1024; // 1 KB

        /// <summary>
        /// Shared by all downloads and never reset here, so once set every later download stops
        /// after its first chunk.
        /// </summary>
        public static bool ShouldStop;
    }
}
