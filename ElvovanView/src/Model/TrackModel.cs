/*
 * A found track: each FeedElement name gives the feed element a property is read from, and
 * ToString shows "Artist - Title".
 */
using Common;

namespace Elvovan.Model
{
    public class TrackModel
    {
        [FeedElement("id")]
        public string Id { get; set; }

        [FeedElement("artist")]
        public string Artist { get; set; }

        [FeedElement("title")]
        public string Title { get; set; }

        [FeedElement("url")]
        public string Url { get; set; }

        public override string ToString()
        {
            return Artist + " - " + Title;
        }
    }
}
