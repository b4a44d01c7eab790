/*
 * Turns a query into a feed address and serves that feed's items either from a 15-minute cache or
 * by fetching XML through another data source. Fetches are retried while that source reports
 * NeedRetry. Child elements are mapped onto new T objects through FeedElementAttribute names. Only
 * non-empty results are cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Threading;
using Common;
using DAL.Cache;

namespace DAL
{
    public class FeedDataSource<T> : IDataSource<List<T>> where T : class, new()
    {
        #region Fields
        private readonly int _requestRetryCount;
        private readonly TimeSpan _requestRetryDelay;
        private readonly Func<string, string> _feedLocator;
        private readonly IDataSource<XmlDocument> _xmlDatasource;
        private readonly DataCache<List<T>> _dataCache;
        private Dictionary<string, PropertyInfo> _serializationMapping;
        #endregion Fields



        #region Ctor
        public FeedDataSource(Func<string, string> feedLocator, IDataSource<XmlDocument> xmlDatasource, int requestRetryCount, TimeSpan requestRetryDelay)
        {
            _requestRetryCount = requestRetryCount;
            _requestRetryDelay = requestRetryDelay;
            _feedLocator = feedLocator;
            _xmlDatasource = xmlDatasource;
            // Entries live 15 minutes; 100 is only the dictionary's initial capacity.
            _dataCache = new DataCache<List<T>>(new TimeSpan(0, 15, 0), 100);
        }
        #endregion Ctor

        #region Properties
        /// <summary>
        /// Built once, on first use; its keys compare element names ignoring case.
        /// </summary>
        public Dictionary<string, PropertyInfo> SerializationMapping { get { return _serializationMapping ?? (_serializationMapping = GetSerializationMapping()); } }
        #endregion Properties

        #region Methods
        public RequestStatusCode TryGetData(string query, out List<T> data)
        {
            RequestStatusCode result = RequestStatusCode.Error;

            try
            {
                string queryUrl = _feedLocator(query);
                Action<List<T>> insertCacheAction;
                // On a miss, data is null and the callback stores the result under the same
                // resolved URL.
                data = _dataCache.GetItemOrCallBack(queryUrl, out insertCacheAction);
                if (data != null)
                    return RequestStatusCode.OK;
                // Each NeedRetry is followed by a sleep. If every attempt returns NeedRetry, the
                // result stays Error: a count of 3 means three requests and three sleeps, and a
                // count of 0 means no request at all.
                for (int queryAttempt = 0; queryAttempt < _requestRetryCount; queryAttempt++)
                {
                    XmlDocument xmlDoc;
                    RequestStatusCode sourceStatus = _xmlDatasource.TryGetData(queryUrl, out xmlDoc);

                    if (sourceStatus == RequestStatusCode.OK)
                    {
                        // ToList runs the lazy deserializer inside the try, so reflection errors
                        // are caught below.
                        data = DeserializeXml(xmlDoc).ToList();
                        if (data.Any() && insertCacheAction != null)
                            insertCacheAction(data);
                        // An empty list is returned as NotFound and is not cached, so the next
                        // call fetches again.
                        return data.Any() ? RequestStatusCode.OK : RequestStatusCode.NotFound;
                    }
                    else if (sourceStatus == RequestStatusCode.NeedRetry)
                        Thread.Sleep(_requestRetryDelay);
                    else
                    {
                        // NotFound or Error from the XML source ends the loop and is returned
                        // unchanged.
                        result = sourceStatus;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorTracer.Instance.LogError(e, LogPoint.FeedDataSource_TryGetData);
                result = RequestStatusCode.Error;
            }
            // Paths that did not return above end here with null data.
            data = null;
            return result;
        }

        IEnumerable<T> DeserializeXml(XmlDocument doc)
        {
            XmlElement docEl = doc.DocumentElement;

            if (docEl == null) yield break;
            // Only the first child of the root named items, in any case, is read; without it the
            // sequence is empty.
            XmlNode node = docEl.ChildNodes.Cast<XmlNode>().FirstOrDefault(child => String.Equals(child.Name, "items", StringComparison.OrdinalIgnoreCase));
            if (node == null) yield break;
            foreach (var itemNode in node.ChildNodes.Cast<XmlNode>())
            {
                // Each child of items becomes one T, whatever its name; property elements that are
                // not mapped are ignored.
                T itemObj = new T();
                foreach (XmlNode propNode in itemNode.ChildNodes.Cast<XmlNode>())
                {
                    PropertyInfo propInfo;
                    // InnerText is assigned directly, so a mapped property must accept a string,
                    // or SetValue throws.
                    if (SerializationMapping.TryGetValue(propNode.Name, out propInfo))
                        propInfo.SetValue(itemObj, propNode.InnerText, null);
                }
                yield return itemObj;
            }
        }

        static Dictionary<string, PropertyInfo> GetSerializationMapping()
        {
            Dictionary<string, PropertyInfo> result = new Dictionary<string, PropertyInfo>(10, StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo pi in typeof(T).GetProperties())
            {
                FeedElementAttribute feedEl = pi.GetCustomAttributes(typeof(FeedElementAttribute), false).FirstOrDefault() as FeedElementAttribute;
                // Properties with no attribute or an empty name are skipped; when two share a
                // name, the first one found keeps it.
                if (feedEl != null && !String.IsNullOrEmpty(feedEl.ElementName) && !result.ContainsKey(feedEl.ElementName))
                    result.Add(feedEl.ElementName, pi);
            }
            return result;
        }
        #endregion
    }
}
