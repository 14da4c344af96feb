/*
 * Builds the home screen from three lists: public playlists, a news feed and weekly top tracks.
 * Each list is bound to an observable collection. The constructor binds the lists, starts the news
 * feed request when a connection check passes, and then calls CallHomeApi. CallHomeApi first fills
 * playlists and tops from SQLite and then starts the API loaders through PollyController. Each
 * loader maps server objects into display classes, queues image URLs for local saving, merges into
 * or replaces the shown collection, and writes rows back to SQLite for the next start. Click
 * handlers open playlist or artist pages, start playback through MainContext's audio player, or
 * toggle a favourite.
 */
using AutoMapper;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Home.xaml
    /// </summary>
    public partial class UC_Home : UserControl
    {
        /// <summary>
        /// Main window passed to the constructor; used to append pages, show the current song and
        /// reach AudioPlayer.
        /// </summary>
        private readonly MainWindow MainContext;
        private ObservableCollection<PlaylistDataClass> _playlists = new ObservableCollection<PlaylistDataClass>();
        /// <summary>
        /// Bound to ListNewsFeed and replaced wholesale by each successful feed load, which rebinds
        /// it.
        /// </summary>
        private ObservableCollection<NewsFeed> _newsFeed = new ObservableCollection<NewsFeed>();
        /// <summary>
        /// Bound to ListWeeklyTop. A refresh either merges into it in place or replaces it and
        /// rebinds, like _playlists.
        /// </summary>
        private ObservableCollection<SongDataClass> _weeklyTop = new ObservableCollection<SongDataClass>();

        public UC_Home(MainWindow main)
        {
            // Any exception during construction is reported through DisplayReportResultTrack
            // instead of reaching the caller, so the control can come back only partly set up.
            try
            {
                MainContext = main;

                // Must come before any use of the named XAML elements such as NewsProgressBar and
                // the three lists, which are not created until this runs.
                InitializeComponent();

                // Show All Loader App
                NewsProgressBar.Visibility = Visibility.Visible;

                // Set Source
                ListPlaylists.ItemsSource = _playlists;
                // Binding the empty collections now means in-place inserts and removals show up
                // later; loaders that build a new collection rebind it themselves.
                ListNewsFeed.ItemsSource = _newsFeed;
                ListWeeklyTop.ItemsSource = _weeklyTop;

                // Without a connection the feed is never requested: the bar is hidden and
                // StyleNoConnection is applied. FindResource throws if that style is missing, and
                // the catch below reports it.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { () => GetNewsFeed_API("30", "0") });
                else
                {
                    NewsProgressBar.Visibility = Visibility.Collapsed;
                    ListNewsFeed.Style = (Style)FindResource("StyleNoConnection");
                }

                // CallHomeApi is async void, so the constructor returns before any cached or
                // remote data has loaded; its exceptions are handled inside it.
                CallHomeApi();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
         
        /// <summary>
        /// Reads the SQLite cache first, then starts the API loaders, so fresh data merges onto
        /// cached items. If the cache read ran after a loader, GetPlaylists_Async would overwrite
        /// _playlists with the stored rows and the freshly fetched list would be lost from view.
        /// </summary>
        private async void CallHomeApi()
        {
            try
            {
                // Both cache reads run one after the other on one thread-pool thread. Each
                // marshals its UI work through Dispatcher.Invoke and catches its own exceptions,
                // so this await does not fault because of them.
                await Task.Run(() => { GetPlaylists_Async(); GetWeeklyTop_Async(); });

                // Load Home Data .. 
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { GetPlaylists_API });

                // The connection is checked again before each call, so playlists can load while
                // trending is skipped, or the other way round.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { GetTrending_API });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #region Playlists

        /// <summary>
        /// Fetches 15 public playlists at offset 0. Any non-200 status throws a plain Exception so
        /// the caller sees a failure. A 200 reply that is not a PlaylistObject, or that holds no
        /// playlists, returns without touching the list or the database.
        /// </summary>
        private async Task GetPlaylists_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Playlist.GetPublicPlaylistAsync("15","0");
            if (apiStatus == 200)
            {
                var data = respond as PlaylistObject;
                if (data != null)
                {
                    // An empty server list leaves the shown collection and the stored rows as they
                    // are.
                    if (data.Playlist.Count > 0)
                    {
                        // Create List Playlist  
                        var list = data.Playlist.Select(playlist => new PlaylistDataClass
                        {
                            Thumbnail = playlist.Thumbnail,
                            Id = playlist.Id,
                            Name = IMethods.HtmlDecodestring(playlist.Name),
                            Privacy = playlist.Privacy,
                            Time = playlist.Time,
                            Uid = playlist.Uid,
                            UserId = playlist.UserId,
                            Url = playlist.Url,
                            PrivacyText = playlist.PrivacyText,
                            Songs = playlist.Songs,
                            ThumbnailReady = playlist.ThumbnailReady,
                            Publisher = playlist.Publisher,
                            IsOwner = playlist.IsOwner,
                            BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady),
                        }).ToList();

                        // Playlists with Privacy 1 are dropped before display, image caching and
                        // saving. For example, 15 fetched with 3 of them Privacy 1 leaves 12, and
                        // the 3 are also removed from the screen by the stale-item sweep below.
                        list.RemoveAll(x => x.Privacy.Equals(1));

                        // Thumbnails go to SaveToLocal under the "Playlists" key, the same key
                        // GetImageFromCache reads from.
                        var urls = new List<string>();
                        list.ForEach(a => urls.Add(a.ThumbnailReady));
                        IMethods.SaveToLocal("Playlists", urls);

                        // If items are already shown (from the cache or an earlier fetch), they
                        // are updated in place so bound items and selection survive. Otherwise the
                        // whole collection is replaced and rebound.
                        if (_playlists.Count != 0 && list.Count > 0)
                        {

                            foreach (var item in list)
                            {
                                // Items are matched by Id. This is a linear search per item, which
                                // is fine for a page of 15.
                                var existing = _playlists.FirstOrDefault(x => x.Id == item.Id);
                                if (existing != null)
                                {
                                    // A new image is loaded into the item on screen.
                                    if (existing.ThumbnailReady != item.ThumbnailReady)
                                    {
                                        existing.ThumbnailReady = item.ThumbnailReady;
                                        existing.BitmapImage = IMethods.GetImageFromCache("Playlists", item.ThumbnailReady);
                                    }

                                    // item.Name was already HTML-decoded when the list was built.
                                    if (existing.Name != item.Name)
                                        existing.Name = item.Name;
                                }
                                else
                                {
                                    // Each new playlist goes to index 0, so new items appear
                                    // before old ones in reverse server order. For example, new A
                                    // then B gives B, A, followed by the existing items.
                                    _playlists.Insert(0, item);
                                }
                            }

                            // Clear All Not Exists 
                            _playlists.RemoveAll(x => list.All(y => y.Id != x.Id));
                        }
                        else
                        {
                            // This path also runs when the list became empty after the privacy
                            // filter. In that case an empty collection is bound.
                            _playlists = new ObservableCollection<PlaylistDataClass>(list);
                            ListPlaylists.ItemsSource = _playlists;
                        }

                        // The database write runs on a worker thread so the UI is not blocked.
                        // Nothing follows it, so ConfigureAwait(false) only means this method
                        // finishes off the UI context.
                        await Task.Run(() =>
                        {
                            // Still needed inside the Count > 0 branch, because the privacy filter
                            // above can leave the list empty.
                            if (list.Count <= 0) return;
                            // Save All To Database  
                            var sqlEntity = new SqLiteDatabase();
                            // Publisher is stored as JSON text in the row; the other fields are
                            // copied as they are.
                            var rows = list.Select(pl => new PlaylistTb
                            {
                                Thumbnail = pl.Thumbnail,
                                Id = pl.Id,
                                ThumbnailReady = pl.ThumbnailReady,
                                Name = IMethods.HtmlDecodestring(pl.Name),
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

                            // The rows are passed as a new ObservableCollection built from the
                            // mapped list.
                            sqlEntity.Insert_To_PlaylistsTable(new ObservableCollection<PlaylistTb>(rows));
                        }).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Loads cached playlists. It is called on a thread-pool thread from CallHomeApi, so every
        /// touch of _playlists and the list box goes through Dispatcher.Invoke. A null result
        /// leaves the current collection in place.
        /// </summary>
        private void GetPlaylists_Async()
        {
            try
            {
                var sqlEntity = new SqLiteDatabase();
                var data = sqlEntity.Get_From_PlaylistsTable();

                // Invoke blocks this worker until the UI thread has run the delegate, so the
                // method returns only after the list is updated.
                Dispatcher.Invoke(() =>
                {
                    if (data != null)
                        _playlists = data;

                    // An empty cache still replaces _playlists but leaves ListPlaylists bound to
                    // the constructor's empty collection. GetPlaylists_API then sees Count 0 and
                    // takes its replace-and-rebind path.
                    if (_playlists.Count <= 0) return;
                    ListPlaylists.ItemsSource = _playlists;

                    foreach (var playlist in _playlists)
                    {
                        // This is already on the UI thread, where Dispatcher.Invoke runs the
                        // delegate inline, one playlist at a time.
                        Dispatcher.Invoke(() =>
                        {
                            // Cached rows hold no image, so each thumbnail is reloaded from the
                            // local "Playlists" image cache by its URL.
                            playlist.BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady);
                        });
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region NewsFeed

        /// <summary>
        /// Loads the activity feed, by default 30 entries from offset 0. Unlike the other loaders,
        /// it always replaces the collection rather than merging into it. A non-200 status throws;
        /// a reply that is not a GetFeedObject returns with the list unchanged.
        /// </summary>
        private async Task GetNewsFeed_API(string limit = "30", string offset = "0")
        {
            var (apiStatus, respond) = await RequestsAsync.User.GetNewsFeedAsync(limit, offset);
            if (apiStatus.Equals(200))
            {
                if (!(respond is GetFeedObject feed))
                    return;

                // An empty Data list keeps the previous _newsFeed. The bar is still hidden and the
                // empty check below still runs, showing StyleNoContent if nothing was ever loaded.
                if (feed.Data.Count > 0)
                {
                    // Names and activity text are HTML-decoded. The user data is copied field by
                    // field into a UserDataClass, the pro badge is visible only when IsPro equals
                    // 1, both images come from the local cache, and every entry starts with the
                    // Play icon.
                    var list = feed.Data.Select(f => new NewsFeed
                    {
                        AId = f.AId,
                        ActivityText = IMethods.HtmlDecodestring(f.ActivityText),
                        ActivityTimeFormatted = f.ActivityTimeFormatted,
                        AlbumText = f.AlbumText,
                        SAudioId = f.SAudioId,
                        SCategory = f.SCategory,
                        SDuration = f.SDuration,
                        SId = f.SId,
                        SName = IMethods.HtmlDecodestring(f.SName),
                        SPrice = f.SPrice,
                        SThumbnail = f.SThumbnail,
                        STime = f.STime,
                        SUrl = f.SUrl,
                        Album = f.Album,
                        UserData = new UserDataClass
                        {
                            Id = f.UserData.Id,
                            Name = IMethods.HtmlDecodestring(f.UserData.Name),
                            Uploads = f.UserData.Uploads,
                            OrAvatar = f.UserData.OrAvatar,
                            CountryName = f.UserData.CountryName,
                            Username = f.UserData.Username,
                            About = f.UserData.About,
                            AboutDecoded = f.UserData.AboutDecoded,
                            Active = f.UserData.LastActive,
                            Admin = f.UserData.Admin,
                            Age = f.UserData.Age,
                            Artist = f.UserData.Artist,
                            Avatar = f.UserData.Avatar,
                            Balance = f.UserData.Balance,
                            CountryId = f.UserData.CountryId,
                            Cover = f.UserData.Cover,
                            Email = f.UserData.Email,
                            EmailCode = f.UserData.EmailCode,
                            Facebook = f.UserData.Facebook,
                            Gender = f.UserData.Gender,
                            GenderText = f.UserData.GenderText,
                            Google = f.UserData.Google,
                            Instagram = f.UserData.Instagram,
                            IpAddress = f.UserData.IpAddress,
                            IsPro = f.UserData.IsPro,
                            Language = f.UserData.Language,
                            LastActive = f.UserData.LastActive,
                            NameV = f.UserData.NameV,
                            OrCover = f.UserData.OrCover,
                            ProTime = f.UserData.ProTime,
                            Registered = f.UserData.Registered,
                            Src = f.UserData.Src,
                            Twitter = f.UserData.Twitter,
                            Url = f.UserData.Url,
                            Verified = f.UserData.Verified,
                            Wallet = f.UserData.Wallet,
                            Website = f.UserData.Website,
                            IsFollowing = f.UserData.IsFollowing
                        },
                        TrackData = f.TrackData,
                        VisibilityIsPro = f.UserData.IsPro.Equals(1) ? Visibility.Visible : Visibility.Collapsed,
                        BitmapImageSong = IMethods.GetImageFromCache("Songs", f.SThumbnail),
                        BitmapImageUser = IMethods.GetImageFromCache("Users", f.UserData.Avatar),
                        ActivityTime = f.ActivityTime,
                        IsSongOwner = f.IsSongOwner,
                        isPlaying = PackIconKind.Play
                    }).ToList();

                    // A new collection is built here, so ItemsSource is reassigned further down.
                    _newsFeed = new ObservableCollection<NewsFeed>(list);

                    // Song thumbnails are saved under "Songs" and user avatars under "Users",
                    // matching the keys GetImageFromCache was given above.
                    var urls = new List<string>();
                    list.ForEach(a => urls.Add(a.SThumbnail));
                    IMethods.SaveToLocal("Songs", urls);

                    var avatarUrls = new List<string>();
                    list.ForEach(a => avatarUrls.Add(a.UserData.Avatar));
                    IMethods.SaveToLocal("Users", avatarUrls);
                }

                NewsProgressBar.Visibility = Visibility.Collapsed;
                ListNewsFeed.ItemsSource = _newsFeed;

                try
                {
                    // A non-empty feed reveals NewsFeed_Panel; an empty one switches the list to
                    // the StyleNoContent template.
                    if (_newsFeed.Count > 0)
                    {
                        NewsFeed_Panel.Visibility = Visibility.Visible;
                    }
                    else if (_newsFeed.Count == 0)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ListNewsFeed.Style = (Style)FindResource("StyleNoContent");
                        });
                    }
                }
                catch (Exception e)
                {
                    // Failures here, such as a missing style resource, are reported and not
                    // rethrown, so they do not count as a failed request.
                    NewsProgressBar.Visibility = Visibility.Collapsed;
                    IMethods.DisplayReportResultTrack(e);
                }
            }
            else
            {
                // A non-200 status shows the no-connection style and is thrown, so the retry
                // policy tries again, as for playlists.
                NewsProgressBar.Visibility = Visibility.Collapsed;
                ListNewsFeed.Style = (Style)FindResource("StyleNoConnection");
                throw new Exception();
            }
        }

        #endregion

        #region TOPS

        /// <summary>
        /// Requests 12 trending entries with two empty arguments and uses only TopSongs. A non-200
        /// status throws a plain Exception; a reply of another type returns without changes.
        /// </summary>
        private async Task GetTrending_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Common.GetTrendingAsync("12", "", "");
            if (apiStatus.Equals(200))
            {
                if (!(respond is GetTrendingObject tracks))
                    return;

                if (tracks.TopSongs.Count > 0)
                {
                    // Url is filled from SecureUrl and Shares from CountShares. FavoritedColor is
                    // red only when IsFavoriated == true; any other value gives gray.
                    var list = tracks.TopSongs.Select(t => new SongDataClass
                    {
                        Id = t.Id,
                        Thumbnail = t.Thumbnail,
                        Url = t.SecureUrl,
                        Registered = t.Registered,
                        Time = t.Time,
                        Size = t.Size,
                        UserId = t.UserId,
                        Title = IMethods.HtmlDecodestring(t.Title),
                        SecureUrl = t.SecureUrl,
                        Description = IMethods.HtmlDecodestring(t.Description),
                        AgeRestriction = t.AgeRestriction,
                        AlbumId = t.AlbumId,
                        ArtistId = t.ArtistId,
                        Views = t.Views,
                        AudioId = t.AudioId,
                        AudioLocation = t.AudioLocation,
                        Publisher = t.Publisher,
                        AudioLocationOriginal = t.AudioLocationOriginal,
                        Availability = t.Availability,
                        CategoryId = t.CategoryId,
                        CategoryName = t.CategoryName,
                        Comments = t.Comments,
                        CountComment = t.CountComment,
                        CountFavorite = t.CountFavorite,
                        CountLikes = t.CountLikes,
                        CountShares = t.CountShares,
                        CountViews = t.CountViews,
                        DarkWave = t.DarkWave,
                        Duration = t.Duration,
                        IsFavoriated = t.IsFavoriated,
                        IsPlay = t.IsPlay,
                        LightWave = t.LightWave,
                        Price = t.Price,
                        IsOwner = t.IsOwner,
                        IsPurchased = t.IsPurchased,
                        Shares = t.CountShares,
                        SongArray = t.SongArray,
                        Spotlight = t.Spotlight,
                        Tags = t.Tags,
                        TagsArray = t.TagsArray,
                        TagsDefault = t.TagsDefault,
                        TagsFiltered = t.TagsFiltered,
                        ThumbnailOriginal = t.ThumbnailOriginal,
                        TimeFormatted = t.TimeFormatted,
                        CanListen = t.CanListen,
                        BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                        FavoritedColor = t.IsFavoriated == true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray),
                    }).ToList();

                    // Song thumbnails are saved under "Songs", the key also used by the news feed
                    // images.
                    var urls = new List<string>();
                    list.ForEach(a => urls.Add(a.Thumbnail));
                    IMethods.SaveToLocal("Songs", urls);

                    // Merge path, used when tops are already shown. Tracks whose AudioLocation
                    // fails the URI check are skipped here: they are neither updated nor inserted.
                    // They stay in list, though, so an existing entry with the same Id survives
                    // the stale sweep, and the track is still written to the database below.
                    if (_weeklyTop.Count != 0 && list.Count > 0)
                    {
                        // Get All Differences > New Or Changed  
                        foreach (var item in list)
                        {
                            // RelativeOrAbsolute accepts relative paths too, while the news-feed
                            // play path below requires an absolute URI.
                            if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                                continue;

                            var existing = _weeklyTop.FirstOrDefault(x => x.Id == item.Id);
                            if (existing != null)
                            {
                                // The favourite colour is rebuilt for every matched track, whether
                                // or not IsFavoriated changed.
                                existing.FavoritedColor = item.IsFavoriated == true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray);

                                // A changed thumbnail reloads the cached image, so the view shows
                                // the new picture without a new item.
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
                                // New tracks are inserted at index 0, so several new tracks end up
                                // in reverse server order, as with playlists.
                                _weeklyTop.Insert(0, item);
                            }
                        }

                        // Clear All Not Exists 
                        _weeklyTop.RemoveAll(x => list.All(y => y.Id != x.Id));
                    }
                    else
                    {
                        // Invalid-URI tracks are dropped from the list before the new collection
                        // is built from it.
                        foreach (var item in list.ToList())
                        {
                            // The loop walks a ToList copy, because removing from list while
                            // enumerating list itself would throw InvalidOperationException.
                            // Removed tracks are neither shown nor stored.
                            if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            {
                                list.Remove(item);
                            }
                        }

                        _weeklyTop = new ObservableCollection<SongDataClass>(list);

                        // The rebind goes through the Dispatcher so the list box is only touched
                        // on its own thread.
                        Dispatcher.Invoke(() =>
                        {
                            ListWeeklyTop.ItemsSource = _weeklyTop;
                        });
                    }

                    // In the merge path, list still holds tracks with invalid URIs, so those are
                    // stored. In the replace path they were removed first.
                    if (list.Count > 0)
                    {
                        // Save All To Database  
                        var sql = new SqLiteDatabase();
                        // Nested objects (Publisher, TagsFiltered, SongArray, Comments, TagsArray)
                        // are stored as JSON strings. IsPlay is always stored as false, so cached
                        // tracks never come back marked as playing. No image or colour is stored,
                        // which is why the cache loader rebuilds them.
                        var rows = list.Select(t => new WeeklyTopTb()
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
                            TagsArray = JsonConvert.SerializeObject(t.TagsArray),
                        }).ToList();

                        // All mapped rows are passed in one collection.
                        sql.Insert_To_WeeklyTopTable(new ObservableCollection<WeeklyTopTb>(rows));
                    }
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Loads cached weekly tops on the worker thread from CallHomeApi and hands all UI work to
        /// the Dispatcher. A null result keeps the current collection.
        /// </summary>
        private void GetWeeklyTop_Async()
        {
            try
            {
                var sqlEntity = new SqLiteDatabase();
                var data = sqlEntity.Get_From_WeeklyTopTable();

                Dispatcher.Invoke(() =>
                {
                    if (data != null)
                        _weeklyTop = data;

                    // An empty cache leaves ListWeeklyTop bound to the constructor's collection,
                    // and GetTrending_API then takes its replace path.
                    if (_weeklyTop.Count <= 0) return;

                    ListWeeklyTop.ItemsSource = _weeklyTop;
                      
                    foreach (var t in _weeklyTop)
                    {
                        // The table has no image or brush columns, so the thumbnail and the
                        // favourite colour are rebuilt for each cached track here.
                        t.BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail);
                        t.FavoritedColor = t.IsFavoriated == true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray);
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Scrolls the playlist strip back by one item. It takes the list's left edge in this
        /// control's coordinates, then walks the items from last to first and selects the first
        /// realised item that starts left of that edge. For example, with the list at X=100 and
        /// items 0, 1 and 2 at X=-60, 40 and 140, index 2 is passed over and index 1 is selected
        /// and scrolled into view.
        /// </summary>
        private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var listPosition = ListPlaylists.TransformToAncestor(this).Transform(new Point(0, 0));

                for (var i = ListPlaylists.Items.Count - 1; i >= 0; --i)
                {
                    // The items use a VirtualizingStackPanel, so ContainerFromIndex returns null
                    // for items not realised; those are passed over.
                    var item = ListPlaylists.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    if (item == null) continue;
                    var itemPosition = item.TransformToAncestor(this).Transform(new Point(0, 0));

                    // Items that start at or right of the list's left edge are fully in view on
                    // that side and are passed over.
                    if (itemPosition.X >= listPosition.X) continue;

                    ListPlaylists.SelectedIndex = i;
                    ListPlaylists.ScrollIntoView(ListPlaylists.SelectedItem);
                    break;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
         
        /// <summary>
        /// Scrolls forward by one item. It walks the items from first to last and selects the first
        /// realised item whose right edge lies past the list's right edge. For example, with the
        /// list at X=100 and width 600, the right edge is 700, so an item at X=620 with width 150
        /// ends at 770 and is chosen.
        /// </summary>
        private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var listPosition = ListPlaylists.TransformToAncestor(this).Transform(new Point(0, 0));

                for (var i = 0; i < ListPlaylists.Items.Count; ++i)
                {
                    var item = ListPlaylists.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    if (item == null) continue;
                    var itemPosition = item.TransformToAncestor(this).Transform(new Point(0, 0));
                    // The right edge is the item's left X plus its rendered width, in the same
                    // coordinates as listPosition.
                    var itemRight = itemPosition.X + item.ActualWidth;

                    if (itemRight <= listPosition.X + ListPlaylists.ActualWidth) continue;

                    ListPlaylists.SelectedIndex = i; // move to the nth item
                    ListPlaylists.ScrollIntoView(ListPlaylists.SelectedItem); // scroll to the selectedindex
                    break;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
         
        /// <summary>
        /// One handler serves the Play/Stop buttons in all three lists. It finds the list that owns
        /// the clicked data item by asking each list's ItemContainerGenerator in turn: playlists,
        /// then news feed, then weekly top. Buttons with any other Tag do nothing.
        /// </summary>
        private void btn_ClickOnListBoxItem(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not Button button)
                    return;

                // Tag is an object, so Equals on the string compares by value.
                if (button.Tag.Equals("Play/Stop"))
                { 
                    var item = button.DataContext;
                    // ContainerFromItem gives null when the item is not in this list, or has no
                    // realised container, so control falls through to the next list.
                    if (ListPlaylists.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem playlistItem)
                    {
                        // Set Select for item
                        playlistItem.IsSelected = true;

                        // Continues only when the button shows a PackIcon; other content stops
                        // after the item is selected.
                        if (button.Content is not PackIcon)
                            return;

                        var playlist = playlistItem.DataContext as PlaylistDataClass;

                        if (playlist == null)
                            return;

                        // UC_Playlist receives the playlist as a JSON string, not the object.
                        var playlistJson = JsonConvert.SerializeObject(playlist);
                          
                        var playlistPage = new UC_Playlist(MainContext, playlistJson);
                        MainContext.UC_Append(playlistPage); 
                    }
                    else
                    {
                        // Tried only when the item has no container in the playlists list.
                        if (ListNewsFeed.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem newsItem)
                        {
                            // Set Select for item
                            newsItem.IsSelected = true;

                            if (button.Content is not PackIcon)
                                return;

                            var data = newsItem.DataContext as NewsFeed;

                            if (data == null)
                                return;

                            // If Mapper is null, the collection holds a single null element, so
                            // Count is 1 and the tracks[0] access throws into the catch below.
                            var tracks = new ObservableCollection<SongDataClass>
                            {
                                ClassMapper.Mapper?.Map<SongDataClass>(data.TrackData)
                            };

                            // Playback starts only for an absolute audio URI. It gets a one-track
                            // queue at index 0, tagged with "_newsFeed?id=" plus the activity's
                            // AId.
                            if (tracks.Count > 0 && Uri.IsWellFormedUriString(tracks[0].AudioLocation, UriKind.Absolute))
                                MainContext.AudioPlayer.InitializeTracks(tracks, "_newsFeed?id=" + data.AId, 0, play:true);
                        }
                        else
                        {
                            // Last list tried. An item found in none of the three lists does
                            // nothing.
                            if (ListWeeklyTop.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem weeklyTopItem)
                            {
                                // Set Select for item
                                weeklyTopItem.IsSelected = true;

                                if (weeklyTopItem.DataContext is not SongDataClass weeklyTop)
                                    return;

                                // The song panel is updated on a worker thread. The continuation
                                // then starts playback with the whole weekly list, so next and
                                // previous walk through the tops starting at the clicked index. The
                                // queue is a copy taken here, on the UI thread, so the continuation
                                // never reads the shown list while a refresh merges into it.
                                var queue = new ObservableCollection<SongDataClass>(_weeklyTop);
                                // Not awaited, so the handler returns at once. ContinueWith with
                                // default options runs after DisplaySongOnUi whether it succeeded
                                // or threw. Exceptions from either step do not reach the catch
                                // below.
                                Task.Run(() =>
                                {
                                    MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(weeklyTop));
                                }).ContinueWith(i =>
                                {
                                    // IndexOf finds the clicked track in the copied queue because
                                    // both came from the shown collection. For example, clicking
                                    // the third top starts at index 2.
                                    MainContext.AudioPlayer.InitializeTracks(queue, "_weeklyTop", queue.IndexOf(weeklyTop), play: true);
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Toggles a weekly-top favourite. The colour flips at once from the current IsFavoriated
        /// value, then the request is sent. For example, true turns the heart gray, while false or
        /// null turns it red.
        /// </summary>
        private void BtnFavorite_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Button button))
                    return;

                var item = button.DataContext;
                if (ListWeeklyTop.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem listBoxItem)
                {
                    if (!(listBoxItem.DataContext is SongDataClass weeklyTop))
                        return;

                    // Create New Object from Api
                    var apiHelper = new ApiHelper(MainContext, Dispatcher);

                    // Already on the UI thread, so Invoke runs the colour change inline before the
                    // request starts.
                    Dispatcher.Invoke(() =>
                    {
                        weeklyTop.FavoritedColor = weeklyTop.IsFavoriated != true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray);
                    });

                    // The returned task is not awaited, so the handler finishes before the server
                    // replies.
                    apiHelper.AddOrRemoveFavoriteTrack(weeklyTop).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Clicking a news-feed avatar opens the artist page for that entry's user.
        /// </summary>
        private void UserAvatar_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!(sender is Image image))
                    return;

                var item = image.DataContext;
                if (ListNewsFeed.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem listBoxItem)
                {
                    if (listBoxItem.DataContext is not NewsFeed data)
                        return;

                    // UC_Artist receives the user as a JSON string built from the copied UserData.
                    var userJson = JsonConvert.SerializeObject(data.UserData);

                    var artistPage = new UC_Artist(MainContext, userJson);
                    MainContext.UC_Append(artistPage);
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
