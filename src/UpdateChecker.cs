/*
 * Fetches a version string from a URL in the background and reports, on the dispatcher's thread,
 * whether it is newer than the running version. StartUpdateCheck packs the URL, version and
 * request into a RequestComposite, which travels as the async state through ResponseCallback and
 * then a chain of ReadCallback calls that collect the body. At end of stream CompareVersion
 * decides, and the result and the raw reply go to UpdateCheckedDelegate through
 * MainThreadDispatcher. A failure at any step ends the check with no report.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Cache;
using System.Windows.Threading;
using System.IO;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Camel.Resource;
using Camel.Setting;

namespace Camel {
    /// <summary>
    /// One shared instance, reached through SharedUpdateChecker, serves every check; its two
    /// properties are read when a reply finishes.
    /// </summary>
    public sealed class UpdateChecker {

        public delegate void UpdateCheckResult();
        public delegate void UpdateChecked(UpdateCheckerData checkData, bool newVersionExist);

        public UpdateChecked UpdateCheckedDelegate { get; set; }
        public Dispatcher MainThreadDispatcher { get; set; }

        private static object syncRoot = new Object(); // シングルトンパターン用の変数
        private static volatile UpdateChecker sharedUpdateChecker; // シングルトンパターン用の変数
        private const int timeoutMillisec = 10 * 1000;

        private UpdateChecker() {
            UpdateCheckedDelegate = null;
            MainThreadDispatcher = null;
        }

        public static UpdateChecker SharedUpdateChecker {
            get {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer one from each
                // creating an instance.
                if (sharedUpdateChecker == null) {
                    lock (syncRoot) {
                        if (sharedUpdateChecker == null) {
                            sharedUpdateChecker = new UpdateChecker();
                        }
                    }
                }

                return sharedUpdateChecker;
            }
        }

        /// <summary>
        /// Returns at once; the reply is handled later on a thread-pool callback, not on the
        /// caller's thread.
        /// </summary>
        public void StartUpdateCheck(string url, string ver) {
            RequestComposite composite = new RequestComposite();

            composite.version = ver;
            composite.url     = url;

            try {
                // A malformed URL makes the Uri constructor throw, and the empty catch below drops
                // the check silently.
                composite.request = WebRequest.Create(new Uri(url));
                // NoCacheNoStore forces a fresh fetch, so a cached older version string cannot
                // hide a new release.
                composite.request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                composite.request.BeginGetResponse(new AsyncCallback(ResponseCallback), composite);
            } catch {}
        }

        private void ResponseCallback(IAsyncResult asyncRes) {

            RequestComposite composite = (RequestComposite)asyncRes.AsyncState;

            try {
                composite.response = composite.request.EndGetResponse(asyncRes);
                composite.bufStream = new MemoryStream();
                // The body is read in 1024-byte pieces, each copied into bufStream before the next
                // read starts.
                composite.buffer = new byte[1024];
                composite.response.GetResponseStream().BeginRead(composite.buffer, 0, composite.buffer.Length, new AsyncCallback(ReadCallback), composite);
                
            } catch {
                // 例外になったらなんもしない
                if (composite.request != null) {
                    composite.request.Abort();
                }
            }

        }

        private void ReadCallback(IAsyncResult asyncRes) {
            RequestComposite composite = (RequestComposite)asyncRes.AsyncState;

            try {
                int length = composite.response.GetResponseStream().EndRead(asyncRes);

                // EndRead returns 0 only at end of stream; any positive count means more may
                // follow, so another read is queued with this same callback.
                if (length > 0) {
                    composite.bufStream.Write(composite.buffer, 0, length);
                    composite.response.GetResponseStream().BeginRead(composite.buffer, 0, composite.buffer.Length, new AsyncCallback(ReadCallback), composite);
                } else {
                    byte[] recvData = composite.bufStream.ToArray();

                    // A version part that is not a number makes ulong.Parse throw; the catch below
                    // then closes the response and nothing is reported.
                    bool newVersionExist = CompareVersion(composite.version, recvData);
                
                    var checkerData     = new UpdateCheckerData();
                    checkerData.version = composite.version;
                    // recvVersion keeps the reply text as received, untrimmed, unlike the trimmed
                    // copy CompareVersion parses.
                    checkerData.recvVersion = Encoding.UTF8.GetString(recvData);
                    checkerData.url     = composite.url;
                    checkerData.recvData = recvData;

                    // With no dispatcher set, the result is computed but never delivered.
                    if (MainThreadDispatcher != null) {
                        MainThreadDispatcher.BeginInvoke(new UpdateCheckResult(
                            () => {
                                UpdateCheckedDelegate(checkerData, newVersionExist);
                            })
                            , null);
                    }

                    // The checker data already holds its own copy of the bytes, so the streams can
                    // be closed while the queued callback is still pending.
                    composite.response.GetResponseStream().Close();
                    composite.bufStream.Close();

                }
            } catch {
                // A dropped connection or an unreadable reply reports nothing, as in ResponseCallback.
                composite.response.Close();
            }

        }

        // https://msdn.microsoft.com/ja-jp/library/system.net.httpwebrequest.begingetrequeststream(v=vs.80).aspx
        private void TimeoutCallback(Object state, bool timedOut)
        {
            // Only a real timeout aborts the request; state must be the WebRequest itself for
            // Abort to be reached.
            if (timedOut)
            {
                var request = state as WebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }
        
        /// <summary>
        /// True only when the received version is strictly greater than the given one. An empty
        /// reply gives false. Each dot-separated part is shifted into its own 16-bit slot, first
        /// part highest, the shorter version padded with zero parts. For example "1.2.3" against
        /// a 3-part version becomes (1&lt;&lt;32)|(2&lt;&lt;16)|3 = 4295098371.
        /// </summary>
        private bool CompareVersion(string version, byte[] recvData) {
            if (recvData.Length == 0) {
                return false;
            }

            // A byte order mark or a line end around the version is not part of it.
            var sv = Encoding.UTF8.GetString(recvData).Trim().Trim('\uFEFF');
            string[] sFrom = sv.Split('.');
            string[] sTo = version.Split('.');
            // parts sets the shift of the first part, so both numbers line up even when one
            // version has more parts.
            int parts = Math.Max(sFrom.Length, sTo.Length);
            ulong from, to;
            from = 0;
            to = 0;

            for (int i = 0; i < sFrom.Length; i++) {
                ulong h = ulong.Parse(sFrom[i]);
                from |= (h << (16 * (parts - i - 1)));
            }

            for (int i = 0; i < sTo.Length; i++) {
                ulong h = ulong.Parse(sTo[i]);
                to |= (h << (16 * (parts - i - 1)));
            }

            // Example: running "1.2" and received "1.10" give parts 2, to = 65538 and from =
            // 65546, so a newer version is reported; equal versions give false.
            if (from > to) {
                return true;
            }

            return false;

        }
    }
}
