/*
 * Shows the signed-in user's playlists in a list and opens a playlist page when an item's play
 * button is clicked. The list is filled first from the SQLite cache and then from the playlist
 * API. A static collection holds the playlists for every instance: the static constructor fills it
 * from the cache and starts its own background API merge, and each instance reloads the cache,
 * binds the list to the collection, then refreshes from the API through a retry policy. Both API
 * paths merge by Id, updating matching entries in place, putting new ones at the front and
 * dropping those the site no longer returns. LoadPlaylistsList then saves the thumbnails locally
 * and writes the fresh rows back to the cache table on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_MyPlaylists
    {
        /// <summary>
        /// Main window of the most recently constructed instance. The static constructor's
        /// background task uses it to show the add-to-playlist button, and the click handler uses
        /// it to append the playlist page.
        /// </summary>
        private static MainWindow MainContext;
        /// <summary>
        /// Shared by all instances and the static constructor. Several paths replace the object
        /// rather than fill it, so the ListBox must be bound again to the current object
        /// afterwards, as GetPlaylists_Async and the empty branch of LoadPlaylistsList do.
        /// </summary>
        public static ObservableCollection<PlaylistDataClass> _myPlaylists = new ObservableCollection<PlaylistDataClass>();

        /// <summary>
        /// The progress bar stays visible and the count label hidden until the cache or API path
        /// changes them. GetMyPlaylists is not awaited, so the constructor returns before any data
        /// arrives.
        /// </summary>
        public UC_MyPlaylists(MainWindow main)
        {
            try
            {
                InitializeComponent();

                MainContext = main;

                ProgressBar.Visibility = Visibility.Visible;
                lbl_YouCurrentlyHave.Visibility = Visibility.Collapsed;

                GetMyPlaylists();
            }
            catch (Exception e)
            {
                Functions.IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Runs once, before the first instance is built. The cache only replaces the collection
        /// when it has at least one row, so a null or empty result keeps the initial empty
        /// collection.
        /// </summary>
        static UC_MyPlaylists()
        {
            try
            {
                var db = new SqLiteDatabase();
                var cachedPlaylists = db.Get_From_MyPlaylistsTable();
                if (cachedPlaylists is { Count: > 0 })
                {
                    _myPlaylists = cachedPlaylists;
                    foreach (var playlistDataClass in _myPlaylists)
                    {
                        // Cached rows hold only stored fields, so the icon, the localized count
                        // text and the cached image are rebuilt here. Privacy 0 gives the Earth
                        // icon and any other value gives Lock.
                        playlistDataClass.PrivacyIcon = playlistDataClass.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock;
                        playlistDataClass.SongCounter = playlistDataClass.Songs + " " + LocalResource.label_Songs;
                        playlistDataClass.BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", playlistDataClass.ThumbnailReady);
                    }
                }

                // Fire-and-forget task: it reports its own exceptions, since the surrounding try
                // can't catch them.
                Task.Run(async () =>
                {
                    try
                    {
                        // Requests the current user's playlists with the arguments "15" and "0",
                        // the same call GetPlaylists_API makes.
                        var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistAsync(Helpers.UserDetails.UserID.ToString(), "15", "0");
                        // A non-200 status or any other response type leaves the collection as the
                        // cache filled it, with no error shown.
                        if (apiStatus == 200 && respond is DeepSoundClient.Classes.Playlist.PlaylistObject playlists)
                        {
                            var list = playlists.Playlist.Select(playlist => new PlaylistDataClass
                            {
                                Thumbnail = playlist.Thumbnail,
                                Id = playlist.Id,
                                Name = Functions.IMethods.HtmlDecodestring(playlist.Name),
                                Privacy = playlist.Privacy,
                                PrivacyIcon = playlist.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock,
                                Time = playlist.Time,
                                Uid = playlist.Uid,
                                UserId = playlist.UserId,
                                Url = playlist.Url,
                                PrivacyText = playlist.PrivacyText,
                                Songs = playlist.Songs,
                                ThumbnailReady = playlist.ThumbnailReady,
                                Publisher = playlist.Publisher,
                                SongCounter = playlist.Songs + " " + LocalResource.label_Songs,
                                BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
                            }).ToList();
                            // The shared collection is bound on the UI thread, so the merge runs
                            // there, after the first instance has set MainContext.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (_myPlaylists.Count != 0)
                                {
                                    foreach (var item in list)
                                    {
                                        var playlistDataClass = _myPlaylists.FirstOrDefault(x => x.Id == item.Id);
                                        if (playlistDataClass != null)
                                        {
                                            // The changed image is set on the cached object that stays in
                                            // the list, so the displayed thumbnail follows the site.
                                            if (playlistDataClass.Thumbnail != item.Thumbnail)
                                            {
                                                playlistDataClass.Thumbnail = item.Thumbnail;
                                                playlistDataClass.BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", item.Thumbnail);
                                            }
                                    
                                            if (playlistDataClass.Name != item.Name)
                                            {
                                                playlistDataClass.Name = item.Name;
                                            }
                                    
                                            if (playlistDataClass.PrivacyText != item.PrivacyText)
                                            {
                                                playlistDataClass.PrivacyText = item.PrivacyText;
                                            }

                                            // Privacy 0 maps to the public Earth icon; any other value
                                            // maps to Lock. The icon is worked out from the merged Privacy.
                                            playlistDataClass.Privacy = item.Privacy;
                                            playlistDataClass.PrivacyIcon = playlistDataClass.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock;
                                        }
                                        else
                                        {
                                            // Each new playlist goes to index 0, so several new
                                            // ones end up in reverse API order: new A then B gives
                                            // B, A ahead of the cached entries.
                                            _myPlaylists.Insert(0, item);
                                        }
                                    }
                                    // Keeps only entries whose Id the API returned. With cache 1,
                                    // 2, 3 and API 2, 4, entry 4 is inserted and 2 is updated,
                                    // then 1 and 3 are removed, leaving 4, 2.
                                    _myPlaylists.RemoveAll(x => list.All(y => y.Id != x.Id));
                                }
                                else
                                {
                                    // Fills the collection instead of replacing it, so a ListBox
                                    // already bound to it shows the playlists.
                                    _myPlaylists.AddRange(list);
                                }
                    
                                if (_myPlaylists.Count > 0)
                                {
                                    MainContext.btnAddToPlaylist.Visibility = Visibility.Visible;
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Functions.IMethods.DisplayReportResultTrack(e);
                    }
                });
            }
            catch (Exception e)
            {
                Functions.IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// This is async void, so its own try reports every failure, including those after the
        /// await. The cache load runs on a thread-pool thread, and the continuation resumes on the
        /// UI thread's context, where the style and progress bar are set.
        /// </summary>
        private async void GetMyPlaylists()
        {
            try
            {
                await Task.Run(GetPlaylists_Async);

                if (Functions.IMethods.CheckForInternetConnection())
                {
                    // GetPlaylists_API is handed to the retry helper with retryCount 4. It throws
                    // on a non-200 status, and that throw is what marks an attempt as failed.
                    Functions.PollyController.RunRetryPolicyFunction(new List<Func<Task>> { GetPlaylists_API }, retryCount: 4);
                }
                else
                {
                    // Without a connection, the no-connection style is shown only when the cache
                    // gave nothing; otherwise the cached playlists stay visible.
                    if (_myPlaylists.Count <= 0)
                        ListMyPlaylist.Style = (Style)FindResource("StyleNoConnection");

                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Functions.IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Applies an API result to the list. It builds display objects, saves the thumbnails,
        /// merges into or replaces the shared collection, updates the count label and writes the
        /// rows back to SQLite.
        /// </summary>
        private void LoadPlaylistsList(DeepSoundClient.Classes.Playlist.PlaylistObject playlists)
        {
            try
            {
                // An empty API result shows the no-content style but leaves the shared collection
                // and the cache table untouched, so cached entries stay listed.
                if (playlists.Playlist.Count <= 0)
                {
                    ListMyPlaylist.Style = (Style)FindResource("StyleNoContent");
                    ProgressBar.Visibility = Visibility.Collapsed;
                    return;
                }

                // Unlike the static constructor's mapping, this one also copies IsOwner, which is
                // then stored in the cache row.
                var list = playlists.Playlist.Select(playlist => new PlaylistDataClass
                {
                    Thumbnail = playlist.Thumbnail,
                    Id = playlist.Id,
                    Name = Functions.IMethods.HtmlDecodestring(playlist.Name),
                    Privacy = playlist.Privacy,
                    PrivacyIcon = playlist.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock,
                    Time = playlist.Time,
                    Uid = playlist.Uid,
                    UserId = playlist.UserId,
                    Url = playlist.Url,
                    PrivacyText = playlist.PrivacyText,
                    Songs = playlist.Songs,
                    ThumbnailReady = playlist.ThumbnailReady,
                    Publisher = playlist.Publisher,
                    IsOwner = playlist.IsOwner,
                    SongCounter = playlist.Songs + " " + LocalResource.label_Songs,
                    BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
                }).ToList();
                // Collects every thumbnail URL and hands them to SaveToLocal under "Playlists",
                // the same name GetImageFromCache reads images from.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                Functions.IMethods.SaveToLocal("Playlists", urls);

                if (_myPlaylists.Count != 0)
                {
                    foreach (var item in list)
                    {
                        // Uses the same merge as the static constructor, plus the song count. It
                        // matches by Id and edits the existing object rather than swapping it for
                        // the fresh one.
                        var existing = _myPlaylists.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        { 
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", item.Thumbnail);
                            }

                            if (existing.Name != item.Name)
                            {
                                existing.Name = item.Name;
                            }
                            
                            if (existing.PrivacyText != item.PrivacyText)
                            {
                                existing.PrivacyText = item.PrivacyText;
                            }

                            // The song count follows the site, for example after a track was
                            // added to the playlist.
                            existing.Songs = item.Songs;
                            existing.SongCounter = item.SongCounter;

                            existing.Privacy = item.Privacy;
                            existing.PrivacyIcon = existing.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock;
                        }
                        else
                        {
                            _myPlaylists.Insert(0, item);
                        }
                    }

                    // Drops entries the API no longer returns. As in the static constructor, new
                    // ones were inserted at the front in reverse API order.
                    _myPlaylists.RemoveAll(x => list.All(y => y.Id != x.Id));

                }
                else
                {
                    // With nothing loaded, a new collection replaces the shared one, so the
                    // ListBox is bound to it again.
                    _myPlaylists = new ObservableCollection<PlaylistDataClass>(list);
                    ListMyPlaylist.ItemsSource = _myPlaylists;
                }

                // Makes the ListBox re-read its items from the source collection after the
                // in-place edits.
                ListMyPlaylist.Items.Refresh();

                // The regex swaps the number in the label for the count, whichever count the
                // cache put there first.
                lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b\d+\b", ListMyPlaylist.Items.Count.ToString());
                lbl_YouCurrentlyHave.Visibility = Visibility.Visible;
                ProgressBar.Visibility = Visibility.Collapsed;

                // Writes the fresh rows back on a thread-pool task that is not awaited, so the
                // method returns before the insert finishes. The Publisher object is stored as a
                // JSON string.
                Task.Run(() =>
                {
                    if (list.Count <= 0) return;
                    var db = new SqLiteDatabase();
                    var rows = list.Select(pl => new MyPlaylistTb
                    {
                        Thumbnail = pl.Thumbnail,
                        Id = pl.Id,
                        ThumbnailReady = pl.ThumbnailReady,
                        Name = Functions.IMethods.HtmlDecodestring(pl.Name),
                        Songs = pl.Songs,
                        Time = pl.Time,
                        UserId = pl.UserId,
                        Publisher = JsonConvert.SerializeObject(pl.Publisher),
                        IsOwner = pl.IsOwner,
                        Privacy = pl.Privacy,
                        PrivacyText = pl.PrivacyText,
                        Uid = pl.Uid,
                        Url = pl.Url,
                    }).ToList();
                    db.Insert_To_MyPlaylistsTable(new ObservableCollection<MyPlaylistTb>(rows));
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Hides the progress bar through the control's dispatcher, so a failure does not
                // leave it showing. A failure while hiding it is reported on its own.
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ProgressBar.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception exception)
                    {
                        Functions.IMethods.DisplayReportResultTrack(exception);
                    }
                });

                Functions.IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Fetches the first playlist page for the current user. A 200 with a different response
        /// type ends without loading anything or throwing.
        /// </summary>
        private async Task GetPlaylists_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistAsync(Helpers.UserDetails.UserID.ToString(), "15", "0");
            if (apiStatus == 200)
            {
                if (respond is DeepSoundClient.Classes.Playlist.PlaylistObject playlists)
                {
                    LoadPlaylistsList(playlists);

                    if (_myPlaylists.Count > 0)
                    {
                        MainContext.btnAddToPlaylist.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // Any other status shows the no-connection style and throws a bare exception, so
                // the caller's retry policy counts the attempt as failed.
                ListMyPlaylist.Style = (Style)FindResource("StyleNoConnection");
                throw new Exception();
            }
        }

        /// <summary>
        /// Runs synchronously, and GetMyPlaylists calls it on a thread-pool thread. The SQLite read
        /// therefore happens off the UI thread, and all control access goes through
        /// Dispatcher.Invoke.
        /// </summary>
        private void GetPlaylists_Async()
        {
            try
            {
                var db = new SqLiteDatabase();
                var cachedPlaylists = db.Get_From_MyPlaylistsTable();
                // Unlike the static constructor, any non-null result replaces the collection, even
                // an empty one.
                if (cachedPlaylists != null)
                    _myPlaylists = cachedPlaylists;

                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Runs before the API refresh, so the cached count claims the "0" first.
                        // With 3 cached playlists the label reads "You currently have 3
                        // playlists" until LoadPlaylistsList puts the site's count there.
                        lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b0\b", _myPlaylists.Count.ToString());
                        lbl_YouCurrentlyHave.Visibility = Visibility.Visible;
                    }
                    catch (Exception exception)
                    {
                        Functions.IMethods.DisplayReportResultTrack(exception);
                    }

                    // The list is bound here, before the loop, so it shows the cached items as
                    // their display properties are filled in.
                    ListMyPlaylist.ItemsSource = _myPlaylists;

                    if (_myPlaylists.Count <= 0) return;
                    foreach (var playlistDataClass in _myPlaylists)
                    {
                        playlistDataClass.PrivacyIcon = playlistDataClass.Privacy.Equals(0) ? PackIconKind.Earth : PackIconKind.Lock;
                        playlistDataClass.SongCounter = playlistDataClass.Songs + " " + LocalResource.label_Songs;
                        playlistDataClass.BitmapImage = Functions.IMethods.GetImageFromCache("Playlists", playlistDataClass.ThumbnailReady);
                    }
                });
            }
            catch (Exception e)
            {
                Functions.IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Selects the row whose button was clicked, then opens that playlist. The playlist object
        /// is serialized to JSON and passed to a new UC_Playlist, which is appended to the main
        /// window.
        /// </summary>
        private void btn_Play_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not Button btn) return;
                var dataContext = btn.DataContext;
                // ContainerFromItem gives null when no container exists for the item, and the
                // handler then does nothing.
                if (ListMyPlaylist.ItemContainerGenerator.ContainerFromItem(dataContext) is not ListBoxItem item) return;
                item.IsSelected = true;

                // Only a button whose content is a PackIcon opens the playlist; any other button
                // stops after selecting the row.
                if (btn.Content is not PackIcon) return;

                if (item.DataContext is not PlaylistDataClass playlistDataClass) return;
                var playlistJson = JsonConvert.SerializeObject(playlistDataClass);

                var ucPlaylist = new UC_Playlist(MainContext, playlistJson);
                MainContext.UC_Append(ucPlaylist);
            }
            catch (Exception exception)
            {
                Functions.IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
