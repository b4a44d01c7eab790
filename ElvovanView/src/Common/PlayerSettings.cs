/*
 * Holds the player's window placement and local track list, read once from PlayerSettings.xml on
 * first use and stored as XML.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using Common.DataContext;
using Elvovan.Model;

namespace Elvovan.Common
{
    public class PlayerSettings : XmlSettings<PlayerSettings>
    {
        private static readonly global::Common.Lazy<PlayerSettings> Lazy = new global::Common.Lazy<PlayerSettings>(() => Load("PlayerSettings.xml"));
        private Rectangle _playerWindowRectangle;

        public static PlayerSettings Instance => Lazy.Value;

        public Rectangle PlayerWindowRectangle
        {
            get { return _playerWindowRectangle; }
            set
            {
                _playerWindowRectangle = value;
                // Every assignment rewrites PlayerSettings.xml, so a window move is saved at once.
                Save();
            }
        }

        /// <summary>
        /// The collection does not save itself; PlayerModel calls Save after each change it makes.
        /// </summary>
        public ObservableCollection<TrackModel> LocalTracks { get; set; } = new ObservableCollection<TrackModel>();
    }
}
