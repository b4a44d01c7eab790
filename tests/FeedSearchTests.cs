/*
 * Checks FeedDataSource against a local test server. A malformed feed should still map to items, a
 * repeated query should be answered from cache without a second request, and empty, failing and
 * unknown queries should report their status. Each test builds its own server and source, and
 * Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using Common;
using DAL;
using Xunit;

namespace Tests
{
    public class FeedSearchTests : IDisposable
    {
        public class FeedItem
        {
            [FeedElement("id")]
            public string Id { get; set; }

            [FeedElement("title")]
            public string Title { get; set; }
        }

        private readonly TestServer _server = new TestServer();
        private readonly FeedDataSource<FeedItem> _source;

        public FeedSearchTests()
        {
            // The query is appended to the server URL as a path, so "rock" asks for /rock.
            // FailuresReportTheirStatus expects a failing request to be made twice, which matches
            // the 2 passed here.
            _source = new FeedDataSource<FeedItem>(query => _server.Url + "/" + query, new XmlFeedDataSource(TimeSpan.FromSeconds(15)), 2, TimeSpan.FromMilliseconds(10));
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void SearchMapsItemsOfMalformedFeed()
        {
            // The feed holds a bare '&', an end tag that closes nothing, a '<' in text and
            // elements never closed. Both items are still expected, with their text as written.
            _server.Serve("/rock", 200, "<feed><items><item><id>1</id><title>Tom & Jerry</title></b></item><item><id>2</id><title>1 < 2</item>");

            List<FeedItem> data;
            Assert.Equal(RequestStatusCode.OK, _source.TryGetData("rock", out data));

            Assert.Equal(new[] { "1", "2" }, data.ConvertAll(i => i.Id));
            Assert.Equal(new[] { "Tom & Jerry", "1 < 2" }, data.ConvertAll(i => i.Title));
        }

        [Fact]
        public void SameQueryIsAnsweredFromCache()
        {
            _server.Serve("/jazz", 200, "<feed><items><item><id>7</id></item></items></feed>");

            List<FeedItem> first, second;
            _source.TryGetData("jazz", out first);
            Assert.Equal(RequestStatusCode.OK, _source.TryGetData("jazz", out second));

            Assert.Same(first, second);
            Assert.Equal(1, _server.Requests("/jazz"));
        }

        [Fact]
        public void FailuresReportTheirStatus()
        {
            _server.Serve("/empty", 200, "<feed><items></items></feed>");
            _server.Serve("/broken", 500, "");

            List<FeedItem> data;
            Assert.Equal(RequestStatusCode.NotFound, _source.TryGetData("empty", out data));
            Assert.Equal(RequestStatusCode.Error, _source.TryGetData("broken", out data));
            Assert.Null(data);
            // A server error is expected to be tried again, while a path with nothing served is
            // asked for only once.
            Assert.Equal(2, _server.Requests("/broken"));
            Assert.Equal(RequestStatusCode.NotFound, _source.TryGetData("missing", out data));
            Assert.Equal(1, _server.Requests("/missing"));
        }
    }
}
