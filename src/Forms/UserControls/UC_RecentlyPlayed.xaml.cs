/*
 * Shows the user's recently played tracks in a WPF list, drawing first on a local SQLite cache and
 * then on the server. On construction the cached rows are loaded on a worker thread and bound to
 * the ListBox through the Dispatcher. If a connection is found, a request for the first 20 tracks
 * is run through PollyController. Its result is merged into the shared static collection, written
 * back to the cache, and used to show and queue the top track. Play buttons in the list send the
 * clicked track and a copy of the collection to the main window's audio player. Errors are
 * reported through DisplayReportResultTrack rather than rethrown, except a failed request, which
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_RecentlyPlayed.xaml
    /// </summary>
    public partial class UC_RecentlyPlayed
    {
        /// <summary>
        /// Shared by every instance of the control and read by the play handlers. It is replaced,
        /// not just changed, when the cache is loaded and on a first server load into an empty
        /// list. Each replacement is therefore followed by setting ListRecentlyPlayed.ItemsSource
        /// again, or the ListBox would keep showing the old collection.
        /// </summary>
        public static ObservableCollection<SongDataClass> _recentlyPlayed = new ObservableCollection<SongDataClass>();

        /// <summary>
        /// Main window supplying the add-to-playlist button, DisplaySongOnUi and the audio player;
        /// it is set once, in the constructor.
        /// </summary>
        private readonly MainWindow MainContext;
        public UC_RecentlyPlayed(MainWindow main)
        {
            try
            {
                InitializeComponent();
                ProgressBar.Visibility = Visibility.Visible;
                // Assigned before GetRecentlyPlayed is called, since that method reads it once the
                // cache load returns.
                MainContext = main;

                // Not awaited: the constructor returns while the cache and server loads run. The
                // progress bar shown above stays until one of the load paths collapses it.
                GetRecentlyPlayed();
            }
            catch (Exception e)
            {
               e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Runs the two loads in order. The cache load is awaited first, so the list is bound
        /// before any server data is merged into it; the server request follows. Because this async
        /// void method is called on the UI thread, the code after the await resumes there, so
        /// styles and visibility can be set directly.
        /// </summary>
        private async void GetRecentlyPlayed()
        {
            try
            {
                await Task.Run(GetRecentlyPlayed_Async);

                // With a connection, the first 20 tracks from offset 0 are requested through
                // PollyController; offline, the cached list stays as bound.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { () => GetRecentlyPlayed_API(20, 0) });
                else
                {
                    // Offline, the no-connection style is used only when the cache gave nothing,
                    // so cached tracks stay visible.
                    if (_recentlyPlayed.Count <= 0)
                        ListRecentlyPlayed.Style = (Style)FindResource("StyleNoConnection");
                    MainContext.btnAddToPlaylist.Visibility = Visibility.Collapsed;
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
 
        /// <summary>
        /// Takes the server's page of tracks, turns each into a SongDataClass and saves their
        /// thumbnails locally. It then merges them into _recentlyPlayed and writes the result back
        /// to the SQLite cache. Tracks whose AudioLocation is not a well-formed URI are left out in
        /// both the merge path and the first-load path.
        /// </summary>
        private void LoadRecentlyPlayedList(DeepSoundClient.Classes.User.GetSoundObject recentlyPlayed)
        {
            try
            {
                // An empty server result shows the no-content style, stops the bar and returns
                // before the cache is touched, so no local data is changed; the list stays bound
                // to _recentlyPlayed by the cache's load, so this session's plays still show.
                if (recentlyPlayed.Data.SoundList.Count <= 0)
                {
                    ListRecentlyPlayed.Style = (Style)FindResource("StyleNoContent");
                    MainContext.btnAddToPlaylist.Visibility = Visibility.Collapsed;
                    ProgressBar.Visibility = Visibility.Collapsed;
                    return;
                }

                // Title and Description are HTML-decoded here, and each bitmap is read from the
                // image cache under the Songs key.
                var list = recentlyPlayed.Data.SoundList.Select(t => new SongDataClass
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.Url,
                    Time = t.Time,
                    AudioId = t.AudioId,
                    CategoryName = t.CategoryName,
                    Price = t.Price,
                    IsOwner = t.IsOwner,
                    IsPurchased = t.IsPurchased,
                    AgeRestriction = t.AgeRestriction,
                    AlbumId = t.AlbumId,
                    ArtistId = t.ArtistId,
                    AudioLocation = t.AudioLocation,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    Availability = t.Availability,
                    CategoryId = t.CategoryId,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    CountLikes = t.CountLikes,
                    Views = t.Views,
                    CountShares = t.CountShares,
                    DarkWave = t.DarkWave,
                    CountViews = t.CountViews,
                    Description = t.Description.HtmlDecodestring(),
                    Duration = t.Duration,
                    Size = t.Size,
                    Shares = t.Shares,
                    IsFavoriated = t.IsFavoriated,
                    Spotlight = t.Spotlight,
                    Registered = t.Registered,
                    Tags = t.Tags,
                    Title = t.Title.HtmlDecodestring(),
                    UserId = t.UserId,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    LightWave = t.LightWave,
                    SecureUrl = t.SecureUrl,
                    TagsDefault = t.TagsDefault,
                    Publisher = t.Publisher,
                    Comments = t.Comments,
                    SongArray = t.SongArray,
                    TagsArray = t.TagsArray,
                    TagsFiltered = t.TagsFiltered,
                    CanListen = t.CanListen,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                }).ToList();

                // Every thumbnail URL of the page is handed to SaveToLocal under the Songs key,
                // including those of tracks dropped further down.
                List<string> urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                "Songs".SaveToLocal(urls);

                // Merge path, used when the cache or an earlier load already filled the list.
                // Example: cached [A, B, C] and server [D, A, E] give D inserted at 0, A updated
                // in place and E inserted at 1, so [D, E, A, B, C]. B and C are then removed,
                // leaving [D, E, A].
                if (_recentlyPlayed.Count > 0)
                {
                    var newIndex = 0;
                    foreach (var item in list)
                    {
                        // Tracks with a malformed AudioLocation are neither inserted nor updated.
                        if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        {
                            var oldItem = _recentlyPlayed.FirstOrDefault(x => x.Id == item.Id);
                            if (oldItem != null)
                            {
                                // Only thumbnail, title and category are refreshed on a known
                                // track; its other fields keep their cached values. The bitmap is
                                // reloaded only when the thumbnail URL changed.
                                if (oldItem.Thumbnail != item.Thumbnail)
                                {
                                    oldItem.Thumbnail = item.Thumbnail;
                                    oldItem.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                                }

                                if (oldItem.Title != item.Title) oldItem.Title = item.Title;
                                if (oldItem.CategoryName != item.CategoryName) oldItem.CategoryName = item.CategoryName;
                            }
                            else
                            {
                                // Tracks the cache has never seen go to the top of the list, in the
                                // server's order, in front of the cached ones.
                                _recentlyPlayed.Insert(newIndex++, item);
                            }
                        }
                    }

                    // Drops cached tracks whose Id is absent from this page. A track the server
                    // sent with a malformed AudioLocation still counts as present here, so its
                    // cached copy stays.
                    _recentlyPlayed.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // First-load path. The malformed tracks are collected with ToList before
                    // removal, since removing from list while its Where query is still being
                    // enumerated would throw.
                    foreach (var track in list.Where(track => !Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute)).ToList())
                    {
                        list.Remove(track);
                    }

                    _recentlyPlayed = new ObservableCollection<SongDataClass>(list);
                    ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                }

                ProgressBar.Visibility = Visibility.Collapsed;

                // The whole merged list, not just the new page, is written back. IsPlay is stored
                // as false and the nested members are stored as JSON strings.
                if (_recentlyPlayed.Count > 0)
                {
                    var sqLiteDatabase = new SqLiteDatabase();
                    var data = _recentlyPlayed.Select(t => new RecentlyPlayedTb
                    {
                        ItunesAffiliateUrl = t.ItunesAffiliateUrl,
                        ThumbnailOriginal = t.ThumbnailOriginal,
                        AudioLocationOriginal = t.AudioLocationOriginal,
                        OrgDescription = t.OrgDescription,
                        TimeFormatted = t.TimeFormatted,
                        TagsDefault = t.TagsDefault,
                        Url = t.Url,
                        CategoryName = t.CategoryName,
                        SecureUrl = t.SecureUrl,
                        ItunesToken = t.ItunesToken,
                        CountLikes = t.CountLikes,
                        CountViews = t.CountViews,
                        CountShares = t.CountShares,
                        CountComment = t.CountComment,
                        CountFavorite = t.CountFavorite,
                        IsDisLiked = t.IsDisLiked,
                        IsOwner = t.IsOwner,
                        IsLiked = t.IsLiked,
                        IsFavoriated = t.IsFavoriated,
                        CanListen = t.CanListen,
                        AlbumName = t.AlbumName,
                        ItunesTokenUrl = t.ItunesTokenUrl,
                        DeezerUrl = t.DeezerUrl,
                        CountDislikes = t.CountDislikes,
                        IsPurchased = t.IsPurchased,
                        Src = t.Src,
                        DisplayEmbed = t.DisplayEmbed,
                        Id = t.Id,
                        UserId = t.UserId,
                        AudioId = t.AudioId,
                        Title = t.Title.HtmlDecodestring(),
                        Description = t.Description.HtmlDecodestring(),
                        Tags = t.Tags,
                        Thumbnail = t.Thumbnail,
                        Availability = t.Availability,
                        AgeRestriction = t.AgeRestriction,
                        Time = t.Time,
                        Views = t.Views,
                        ArtistId = t.ArtistId,
                        AlbumId = t.AlbumId,
                        SortOrder = t.SortOrder,
                        Price = t.Price,
                        DemoDuration = t.DemoDuration,
                        AudioLocation = t.AudioLocation,
                        DemoTrack = t.DemoTrack,
                        CategoryId = t.CategoryId,
                        Registered = t.Registered,
                        Size = t.Size,
                        DarkWave = t.DarkWave,
                        LightWave = t.LightWave,
                        Shares = t.Shares,
                        Spotlight = t.Spotlight,
                        Ffmpeg = t.Ffmpeg,
                        Lyrics = t.Lyrics,
                        AllowDownloads = t.AllowDownloads,
                        Duration = t.Duration,
                        IsPlay = false,
                        IsReported = t.IsReported,
                        YoutubeUrl = t.YoutubeUrl,
                        Publisher = JsonConvert.SerializeObject(t.Publisher),
                        TagsFiltered = JsonConvert.SerializeObject(t.TagsFiltered),
                        SongArray = JsonConvert.SerializeObject(t.SongArray),
                        Comments = JsonConvert.SerializeObject(t.Comments),
                        TagsArray = JsonConvert.SerializeObject(t.TagsArray),
                    }).ToList();

                    sqLiteDatabase.Insert_To_RecentlyPlayedTable(new ObservableCollection<RecentlyPlayedTb>(data));
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Fetches one page of recently played tracks for the signed-in user, with limit and offset
        /// sent as strings.
        /// </summary>
        private async Task GetRecentlyPlayed_API(int limit, int offset)
        {
            var (apiStatus, respond) = await RequestsAsync.User.GetRecentlyPlayedAsync(UserDetails.UserID.ToString(), limit.ToString(), offset.ToString());
            switch (apiStatus)
            {
                case 200:
                {
                    // A 200 whose body is not a GetSoundObject does nothing, leaving the progress
                    // bar visible.
                    if (respond is DeepSoundClient.Classes.User.GetSoundObject result)
                    {
                        LoadRecentlyPlayedList(result);

                        // Runs after LoadRecentlyPlayedList, so the track it shows and queues
                        // comes from the merged list.
                        SetRecentlyPlayedAtFirstStart();
                    }
                    break;
                }
                default:
                    // Any other status sets the no-connection style and throws a bare exception,
                    // so the failure reaches RunRetryPolicyFunction, which called this method.
                    ListRecentlyPlayed.Style = (Style)FindResource("StyleNoConnection");
                    throw new Exception();
            }
        }

        /// <summary>
        /// Runs on a worker thread through Task.Run and reads the cached rows from SQLite. When the
        /// read returns null, whatever _recentlyPlayed already held is kept.
        /// </summary>
        private void GetRecentlyPlayed_Async()
        {
            try
            {
                var sqLiteDatabase = new SqLiteDatabase();
                var cachedTracks = sqLiteDatabase.Get_From_RecentlyPlayedTable();
                if (cachedTracks != null)
                    _recentlyPlayed = cachedTracks;

                // The list is bound even when empty, so the tracks played from now on show at
                // its top. This method runs through Task.Run, so binding and image loading for
                // the ListBox must go through the Dispatcher to reach the UI thread.
                Dispatcher?.Invoke(() =>
                {
                    ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                    foreach (var item in _recentlyPlayed)
                    {
                        item.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                    }
                });
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// After each successful server load, shows the top track in the main window and loads the
        /// list into the audio player at index 0; an empty list does nothing.
        /// </summary>
        private void SetRecentlyPlayedAtFirstStart()
        {
            try
            {
                if (_recentlyPlayed.Count <= 0)
                    return;

                Task.Run(() =>
                {
                    // The mapping runs off the UI thread, and the null-conditional Mapper gives
                    // DisplaySongOnUi null if no mapper is set. The continuation runs once this
                    // task ends, whether or not it threw. The surrounding try only catches errors
                    // raised while starting the tasks.
                    MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(_recentlyPlayed[0]));
                }).ContinueWith(i =>
                {
                    // A copy of the whole collection is passed with index 0, since playing moves
                    // tracks to the top of _recentlyPlayed; this call leaves out the final true
                    // argument given on a user click.
                    MainContext.AudioPlayer.InitializeTracks(new ObservableCollection<SongDataClass>(_recentlyPlayed), "_recentlyPlayed", 0);
                });
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Plays the track of the row whose button was clicked. The button's DataContext is the row
        /// item, which is used to find its ListBoxItem and select it before playback starts.
        /// </summary>
        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Button btn))
                    return;

                var item = btn.DataContext;
                // ContainerFromItem gives no ListBoxItem for a row without a generated container,
                // and in that case nothing is played.
                if (ListRecentlyPlayed.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem listBoxItem)
                {
                    listBoxItem.IsSelected = true;

                    //start play file
                    var clickItem = listBoxItem.DataContext;
                    if (clickItem is SongDataClass playedTrack)
                    {
                        Task.Run(() =>
                        {
                            // Same order as at first start: the song is shown first, and the
                            // player is loaded with the track list only after that task ends.
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(playedTrack));
                        }).ContinueWith(i =>
                        {
                            // The player gets a copy, which keeps the order the list had when play
                            // began while playing moves tracks to the top of _recentlyPlayed; if the
                            // track was removed by a merge in the meantime, IndexOf gives -1.
                            var tracks = new ObservableCollection<SongDataClass>(_recentlyPlayed);
                            MainContext.AudioPlayer.InitializeTracks(tracks, "_recentlyPlayed", tracks.IndexOf(playedTrack), true);
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void ListRecentlyPlayed_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
    }
}
