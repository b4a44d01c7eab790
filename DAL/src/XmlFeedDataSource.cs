/*
 * Fetches a URL over HTTP with a timeout and parses the body with SgmlReader into an XmlDocument,
 * so markup that is not well-formed XML can still load. HTTP error codes are translated into
 * request statuses.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Common;
using Sgml;

namespace DAL
{
    public class XmlFeedDataSource : IDataSource<XmlDocument>
    {
        readonly int _requestTimeout;
        public XmlFeedDataSource(TimeSpan requestTimeout)
        {
            // HttpWebRequest.Timeout takes milliseconds, so 30 seconds becomes 30000.
            _requestTimeout = (int)requestTimeout.TotalMilliseconds;
        }
        public RequestStatusCode TryGetData(string query, out XmlDocument data)
        {
            RequestStatusCode result = RequestStatusCode.Error;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(query);
            req.Timeout = _requestTimeout;

            // Only WebException is caught here; parse errors propagate to the caller.
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    Stream responseStream = resp.GetResponseStream();
                    if (responseStream != null)
                    {
                        // Setting XmlResolver to null stops the load from fetching external
                        // resources.
                        data = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
                        using (var reader = new StreamReader(responseStream))
                        {
                            SgmlReader sgmlReader = new SgmlReader { DocType = "XML", WhitespaceHandling = WhitespaceHandling.None, CaseFolding = CaseFolding.None, InputStream = reader };
                            data.Load(sgmlReader);
                            return RequestStatusCode.OK;
                        }
                    }

                }
            }
            catch (WebException e)
            {
                using HttpWebResponse errorResponse = e.Response as HttpWebResponse;
                // Failures with no HTTP response, such as a name-resolution failure or a
                // client-side timeout, leave the status as Error.
                if (errorResponse != null)
                {
                    result = errorResponse.StatusCode.GetStatusFromHttp();
                }
            }
            // A null response stream also ends here, with Error.
            data = null;
            return result;
        }
    }
}
