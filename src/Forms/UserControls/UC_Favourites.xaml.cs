/*
 * Shows the signed-in user's favourite songs, first from the local SQLite table and then from the
 * server, which replaces or merges into the shown list. The constructor starts GetFavorites, which
 * loads the cached rows on a worker thread and then, if a connection is found, calls
 * GetFavourites_API under a retry policy. A successful response goes to LoadFavouritesList, which
 * maps the songs, updates the bound collection and writes the current set back to SQLite. The
 * _favourites collection is shared by all of these steps and by the play button, which hands it to
 * the player as the track list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_Favourites
    {
        #region Variables

        /// <summary>
        /// Window that owns the audio player; the play handler uses it to show the chosen song and
        /// start the queue.
        /// </summary>
        private readonly MainWindow MainContext;

        /// <summary>
        /// Collection bound to ListFavorites; it is replaced outright on local load and on the
        /// first server load, so ItemsSource is reassigned each time it is.
        /// </summary>
        public ObservableCollection<DeepSoundDesktop.Helpers.Model.FodyClasses.SongDataClass> _favourites = new ObservableCollection<DeepSoundDesktop.Helpers.Model.FodyClasses.SongDataClass>();

        #endregion

        public UC_Favourites(MainWindow main)
        {
            try
            {
                // Must run before any named control such as ProgressBar or ListFavorites is
                // touched.
                InitializeComponent();

                MainContext = main;

                ProgressBar.Visibility = Visibility.Visible;

                // GetFavorites is async void, so the constructor returns before loading ends; its
                // own errors are caught inside it, not here.
                GetFavorites();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async void GetFavorites()
        {
            try
            {
                // Local rows are loaded and bound before the server call, so cached favourites
                // show while the request runs; UI work inside goes through the Dispatcher.
                await Task.Run(() =>
                {
                    GetFavourites_Async();
                });

                if (IMethods.CheckForInternetConnection())
                {
                    // GetFavourites_API throws on a non-200 status, which gives the retry policy a
                    // failure to act on.
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        () => GetFavourites_API(20, 0)
                    }, 4, 4);
                }
                else
                {
                    // Offline, the no-connection style is shown only if the local table gave
                    // nothing, so cached songs stay visible.
                    if (_favourites.Count <= 0)
                        ListFavorites.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #region Functions

        private void LoadFavouritesList(GetSoundObject favourites)
        {
            try
            {
                // An empty server list switches to the no-content style and empties the shown
                // list; the count label is left as it was.
                if (favourites.Data.SoundList.Count <= 0)
                {
                    ListFavorites.Style = (Style)FindResource("StyleNoContent");
                    _favourites.Clear();
                    ProgressBar.Visibility = Visibility.Collapsed;
                    return;
                }

                // Titles and descriptions are HTML-decoded here, and each thumbnail is looked up
                // in the "Songs" image cache.
                var list = favourites.Data.SoundList.Select(t => new DeepSoundDesktop.Helpers.Model.FodyClasses.SongDataClass()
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
                    Description = IMethods.HtmlDecodestring(t.Description),
                    Duration = t.Duration,
                    Size = t.Size,
                    Shares = t.Shares,
                    IsFavoriated = t.IsFavoriated,
                    Spotlight = t.Spotlight,
                    Registered = t.Registered,
                    Tags = t.Tags,
                    Title = IMethods.HtmlDecodestring(t.Title),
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
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                }).ToList();

                // All thumbnail URLs from this response are passed to SaveToLocal under the
                // "Songs" key.
                List<string> urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));

                IMethods.SaveToLocal("Songs", urls);

                // With songs already shown, the server list is merged into the existing
                // collection; otherwise it replaces it. Example: shown [A, B], server [C, A] gives
                // C inserted at index 0, A kept and updated, B removed, so the result is [C, A].
                if (_favourites.Count > 0)
                {
                    var newIndex = 0;
                    foreach (var item in list)
                    {
                        // Songs whose AudioLocation is not a well-formed URI are not added or
                        // updated.
                        if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute) == false)
                            continue;

                        // Matching is by Id; only Thumbnail, Title and CategoryName are copied
                        // onto an existing item, and a changed thumbnail also reloads its cached
                        // image.
                        var existing = _favourites.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }

                            if (existing.Title != item.Title)
                                existing.Title = item.Title;

                            if (existing.CategoryName != item.CategoryName)
                                existing.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            // New favourites go to the top, in the server's order, so a song added
                            // on the server appears first without reordering the rest.
                            _favourites.Insert(newIndex++, item);
                        }
                    }

                    // Drops every shown song whose Id is missing from the server list, so
                    // favourites removed on the server disappear.
                    _favourites.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // ToList snapshots the songs to drop; removing from list while enumerating the
                    // lazy Where query over it would throw.
                    foreach (var audio in list.Where(audio => Uri.IsWellFormedUriString(audio.AudioLocation, UriKind.RelativeOrAbsolute) == false).ToList())
                    {
                        list.Remove(audio);
                    }

                    // A new collection is created, so ItemsSource must be reset on the next line
                    // for the ListBox to follow it.
                    _favourites = new ObservableCollection<DeepSoundDesktop.Helpers.Model.FodyClasses.SongDataClass>(list);
                    ListFavorites.ItemsSource = _favourites;
                }

                // Refresh makes the ListBox pick up the property changes on existing items as well
                // as inserts and removals.
                ListFavorites.Items.Refresh();

                // You currently have 0 Song(s) in your favorites !
                lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b\d+\b", ListFavorites.Items.Count.ToString());
                lbl_YouCurrentlyHave.Visibility = Visibility.Visible;

                ProgressBar.Visibility = Visibility.Collapsed;

                // The shown collection, after merge or replace, is written back to SQLite so the
                // next start shows it before the server answers.
                if (_favourites.Count > 0)
                {
                    var sqlEntity = new SqLiteDatabase();

                    // Nested objects are stored as JSON strings, and IsPlay is stored as false
                    // whatever the song's current state.
                    List<FavoriteTb> sqLiteData = _favourites.Select(t => new FavoriteTb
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
                        Title = IMethods.HtmlDecodestring(t.Title),
                        Description = IMethods.HtmlDecodestring(t.Description),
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
                        TagsArray = JsonConvert.SerializeObject(t.TagsArray)
                    }).ToList();

                    sqlEntity.Insert_To_FavouritesTable(new ObservableCollection<FavoriteTb>(sqLiteData));
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region Load data user

        // Get favourite songs from the server
        private async Task GetFavourites_API(int limit, int offset)
        {
            // Requests one page; GetFavorites always asks for the first 20 songs at offset 0.
            var (apiStatus, respond) = await RequestsAsync.User.GetFavoriteAsync(UserDetails.UserID.ToString(), limit.ToString(), offset.ToString());
            if (apiStatus.Equals(200))
            {
                // A 200 response of another type is ignored, leaving the list as it is.
                if (respond is GetSoundObject tracks)
                {
                    LoadFavouritesList(tracks);
                }
            }
            else
            {
                // The style is set before throwing, so a failed attempt shows the no-connection
                // look even if a later retry succeeds.
                ListFavorites.Style = (Style)FindResource("StyleNoConnection");
                throw new Exception();
            }
        }

        // Load favourite songs from the local database
        private void GetFavourites_Async()
        {
            try
            {
                // Runs on a worker thread via Task.Run, so the collection is assigned here but
                // bound only inside Dispatcher.Invoke.
                var sqlEntity = new SqLiteDatabase();
                var result = sqlEntity.Get_From_FavouritesTable();
                // A null result keeps the current _favourites instead of clearing the list.
                if (result != null)
                {
                    _favourites = result;
                }

                Dispatcher.Invoke(() =>
                {
                    ListFavorites.ItemsSource = _favourites;

                    // You currently have 0 Song(s) in your favorites !
                    lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b\d+\b", _favourites.Count.ToString());
                    lbl_YouCurrentlyHave.Visibility = Visibility.Visible;

                    if (_favourites.Count > 0)
                    {
                        // Each cached row's image is fetched from the image cache here.
                        foreach (var item in _favourites)
                        {
                            item.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region Button

        // Function Click Play Button 
        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    // The button's DataContext is the song row it belongs to.
                    var item = button.DataContext;

                    // ContainerFromItem gives null when no container has been generated for the
                    // item, for example when it is virtualized, and then nothing plays.
                    var listBoxItem = ListFavorites.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        // Selecting the row highlights the song that is about to play.
                        listBoxItem.IsSelected = true;
                        var data = listBoxItem.DataContext;
                        if (data is DeepSoundDesktop.Helpers.Model.FodyClasses.SongDataClass favorite)
                        {
                            // DisplaySongOnUi runs off the UI thread, and ContinueWith starts the
                            // queue only after it ends, so the player gets the whole favourites
                            // list with the clicked song's index as the start.
                            Task.Run(() =>
                            {
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(favorite));
                            }).ContinueWith(i =>
                            {
                                // The index is taken from _favourites at the time the continuation
                                // runs; "_favourites" is passed to InitializeTracks as a name.
                                MainContext.AudioPlayer.InitializeTracks(_favourites, "_favourites", _favourites.IndexOf(favorite), true);
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion
    }
}
