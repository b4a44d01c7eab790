/*
 * Backs the player window: searching, playing and deleting run as commands whose parameter names
 * the list box they act on. A search runs off the calling thread, and its outcome replaces
 * SearchResults and Message. Playing a found track also adds it to the model's local list.
 * IsVersionOutdated can veto searches and plays, and commands that reach the model expect SetModel
 * to have been called first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DAL;
using Elvovan.Common;
using Elvovan.Model;

namespace Elvovan.ViewModel
{
    public class PlayerViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// These are the names the list boxes pass as command parameters; any other parameter
        /// selects no track, so the command does nothing.
        /// </summary>
        private const string SearchListName = "LbSearch";
        private const string LocalListName = "LbLocal";

        private PlayerModel _model;
        private ObservableCollection<TrackModel> _searchResults = new ObservableCollection<TrackModel>();
        private string _message;
        #endregion Fields

        #region Ctor
        public PlayerViewModel()
        {
            // BeginSearch takes no parameter, so the command's parameter is dropped.
            BeginSearchCommand = new RelayCommand(o => BeginSearch());
            LoadAndPlayCommand = new RelayCommand(LoadAndPlay);
            DeleteSelectedTrackCommand = new RelayCommand(DeleteSelectedTrack);
        }
        #endregion Ctor

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asked before a search or a play; true stops it.
        /// </summary>
        public Func<bool> IsVersionOutdated { get; set; }

        public ICommand BeginSearchCommand { get; private set; }

        public ICommand LoadAndPlayCommand { get; private set; }

        public ICommand DeleteSelectedTrackCommand { get; private set; }

        /// <summary>
        /// Raises no change notice; its value is read once, when a search starts.
        /// </summary>
        public string SearchText { get; set; }

        public TrackModel SelectedSearchTrack { get; set; }

        public TrackModel SelectedLocalTrack { get; set; }

        /// <summary>
        /// Null until SetModel, which raises the change so bindings pick up the list.
        /// </summary>
        public ObservableCollection<TrackModel> LocalTracks => _model?.LocalTracks;

        public ObservableCollection<TrackModel> SearchResults
        {
            get { return _searchResults; }
            private set
            {
                _searchResults = value;
                OnPropertyChanged(nameof(SearchResults));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        #endregion Properties

        #region Methods
        public void SetModel(PlayerModel model)
        {
            _model = model;
            OnPropertyChanged(nameof(LocalTracks));
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            PlayerAdapter.Instance.StopTrack();
        }

        /// <summary>
        /// The source retries and waits, so the search runs in the background and its result comes back on the
        /// caller's context.
        /// </summary>
        private void BeginSearch()
        {
            string text = SearchText;
            if (string.IsNullOrWhiteSpace(text) || IsOutdated())
                return;
            // With no synchronization context, as on a pool thread or in a test, the continuation
            // runs on the default scheduler rather than on a UI thread.
            TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            // Set by the background search through its out parameter and read only by the
            // continuation, after the search task has ended.
            List<TrackModel> tracks = null;
            Task.Run(() => _model.Search(text, out tracks)).ContinueWith(search =>
            {
                // OK clears the message, while NotFound or any other status shows one. The list is
                // replaced either way, and is empty when no tracks came back.
                Message = search.Result == RequestStatusCode.OK ? null
                    : search.Result == RequestStatusCode.NotFound ? "Ничего не найдено."
                    : "Ошибка при поиске. Попробуйте позже.";
                SearchResults = new ObservableCollection<TrackModel>(tracks ?? new List<TrackModel>());
            }, scheduler);
        }

        private void LoadAndPlay(object listName)
        {
            TrackModel track = GetSelectedTrack(listName);
            if (track == null || IsOutdated())
                return;
            // Only a search result that started playing is kept locally; a track from the local
            // list is only played.
            if (PlayerAdapter.Instance.PlayTrack(track) && Equals(listName, SearchListName))
                _model.AddLocalTrack(track);
        }

        private void DeleteSelectedTrack(object listName)
        {
            TrackModel track = GetSelectedTrack(listName);
            if (track == null)
                return;
            // From the local list the track leaves the settings and the track cache; from the
            // search list it only leaves the current results.
            if (Equals(listName, LocalListName))
                _model.RemoveLocalTrack(track);
            else
                SearchResults.Remove(track);
        }

        private TrackModel GetSelectedTrack(object listName)
        {
            return Equals(listName, SearchListName) ? SelectedSearchTrack
                : Equals(listName, LocalListName) ? SelectedLocalTrack
                : null;
        }

        private bool IsOutdated()
        {
            // With no callback set, nothing counts as outdated.
            return IsVersionOutdated != null && IsVersionOutdated();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Methods
    }
}
