/*
 * Shows a music home page with four horizontal lists: top albums, top songs, best new releases and
 * latest music. The lists are bound to static observable collections that outlive any one instance
 * of the control. On construction the lists are bound, and CallTopAndNewApi first fills top albums
 * and top songs from the SQLite cache, then, when online, hands the trending and new-music
 * requests to PollyController. Each API loader either merges its response into the shown
 * collection by Id or replaces the collection, and the two top lists are written back to the cache
 * on a pool thread. Click handlers scroll a list, start playback with a copied queue, open an
 * album page, or toggle a favourite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls;

/// <summary>
///     Interaction logic for UC_Music.xaml
/// </summary>
public partial class UC_Music : UserControl
{
    /// <summary>
    /// Main window that owns the audio player, the song display and page navigation; the play,
    /// album and favourite handlers all go through it.
    /// </summary>
    private readonly MainWindow MainContext;

    /// <summary>
    /// These four collections are static, so every instance of this control shares them, and a
    /// newly built page shows whatever the last load left in them. Load methods either change a
    /// collection in place or assign a new collection to the field and rebind this instance's
    /// ListBox to it.
    /// </summary>
    private static ObservableCollection<AlbumDataClass> _topAlbums = new();
    private static ObservableCollection<SongDataClass> _topSongs = new();
    private static ObservableCollection<SongDataClass> _bestNewReleases = new();
    private static ObservableCollection<SongDataClass> _latestSongs = new();

    /// <summary>
    /// Shows all four progress bars and binds each list to its static collection before any data
    /// arrives. It then starts loading without waiting for it. Exceptions during setup are reported
    /// through DisplayReportResultTrack and are not thrown to the caller.
    /// </summary>
    public UC_Music(MainWindow main)
    {
        try
        {
            InitializeComponent();

            MainContext = main;

            ProgressBarBestNewReleases.Visibility = Visibility.Visible;
            ProgressBarLatestMusic.Visibility = Visibility.Visible;
            ProgressBarTopAlbums.Visibility = Visibility.Visible;
            ProgressBarTopSongs.Visibility = Visibility.Visible;

            // Binding first means a later cache or API merge that only changes the collection in
            // place shows up at once, without another ItemsSource assignment.
            ListTopAlbums.ItemsSource = _topAlbums;
            ListTopSongs.ItemsSource = _topSongs; 
            ListBestNewReleases.ItemsSource = _bestNewReleases;
            ListLatestMusic.ItemsSource = _latestSongs;

            // CallTopAndNewApi is async void, so the constructor returns while loading goes on.
            // Failures after its first await are caught and reported inside it, not here.
            CallTopAndNewApi();
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    /// <summary>
    /// Loads the cache first and calls the network only after that. Cached lists therefore appear
    /// before fresh data, and the API merge finds them already filled, so it takes the merge path
    /// rather than the replace path.
    /// </summary>
    private async void CallTopAndNewApi()
    {
        try
        {
            // GetTop_Async runs on a pool thread to keep the SQLite reads off the UI thread. It
            // sends its list changes back to the UI thread through Dispatcher.Invoke.
            await Task.Run(() => { GetTop_Async(); });

            // Both loaders throw on any status other than 200, so a failed request reaches
            // RunRetryPolicyFunction as an exception instead of passing silently. When there is no
            // connection, nothing more is requested and the cached lists stay as they are.
            if (IMethods.CheckForInternetConnection())
                PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                { GetNewMusicList_API, GetTrending_API }, 4, 4);
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    #region GET_Top_Or_New

    /// <summary>
    /// Fills top albums and top songs from the SQLite cache, but only when
    /// AppSettings.ImageOptimizerCachingSystem is on. With it off, the method does nothing and the
    /// lists keep what the static collections already hold. Thumbnails are read from the local
    /// image cache, not the network.
    /// </summary>
    private void GetTop_Async()
    {
        try
        {
            if (AppSettings.ImageOptimizerCachingSystem)
            {
                var dbDatabase = new SqLiteDatabase();

                // A null result keeps the current collection. A non-null result replaces the field
                // on this pool thread, and the list is rebound to it below on the UI thread when
                // it has items.
                var resultAlbums = dbDatabase.Get_From_AlbumsDataTable();
                if (resultAlbums != null) _topAlbums = resultAlbums;

                if (_topAlbums.Count > 0)
                    Dispatcher.Invoke(() =>
                    {
                        // Rebinding is needed because the field may now hold the collection
                        // returned by the database, not the one bound in the constructor. The loop
                        // sets each album's cached image and its song counter text; for example,
                        // CountSongs 12 becomes "12 " followed by the localized label.
                        ListTopAlbums.ItemsSource = _topAlbums;

                        foreach (var album in _topAlbums)
                        {
                            album.BitmapImageAlbum = IMethods.GetImageFromCache("Albums", album.Thumbnail);
                            album.SongCounter = album.CountSongs + " " + LocalResource.label_Songs;
                        }
                    });

                // Songs follow the album steps, with two differences: a null or empty result
                // leaves the collection untouched, and the rows are copied into a new
                // ObservableCollection before rebinding.
                var resultSongs = dbDatabase.Get_From_TopSongsTable();
                if (resultSongs != null)
                    if (resultSongs.Count > 0)
                    {
                        _topSongs = new ObservableCollection<SongDataClass>(resultSongs);

                        Dispatcher.Invoke(() =>
                        {
                            ListTopSongs.ItemsSource = _topSongs;

                            foreach (var song in _topSongs)
                            {
                                song.BitmapImageSong = IMethods.GetImageFromCache("Songs", song.Thumbnail);
                                // A favourited song gets the red heart brush and any other value
                                // of IsFavoriated gets gray. The same rule is applied wherever a
                                // song list is built in this control.
                                song.FavoritedColor = song.IsFavoriated == true
                                    ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                                    : new SolidColorBrush(Colors.Gray);
                            }
                        });
                    }
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    /// <summary>
    /// Maps the trending response's top albums into display objects and caches their thumbnails. It
    /// then merges them into the shown collection or replaces it, and finally stores them in the
    /// albums table. An empty TopAlbums list leaves the shown list and the table unchanged.
    /// </summary>
    private void LoadTopAlbumsList(GetTrendingObject trending)
    {
        try
        {
            if (trending.TopAlbums.Count > 0)
            {
                //Show Data Albums List
                var list = trending.TopAlbums.Select(t => new AlbumDataClass
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.Url,
                    Time = t.Time,
                    CategoryName = t.CategoryName,
                    Price = t.Price,
                    AlbumId = t.AlbumId,
                    CategoryId = t.CategoryId,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    Registered = t.Registered,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    UserId = t.UserId,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    Publisher = t.Publisher,
                    CountSongs = t.CountSongs,
                    SongCounter = t.CountSongs + " " + LocalResource.label_Songs,
                    BitmapImageAlbum = IMethods.GetImageFromCache("Albums", t.Thumbnail)
                }).ToList();

                // The thumbnail URLs are stored under the same "Albums" folder name that
                // GetImageFromCache reads from, so later cache loads can find the images.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                IMethods.SaveToLocal("Albums", urls);

                // Merge path, keyed by Id. A matching album is updated in place and an unseen one
                // is inserted at index 0, so new albums appear at the front in reverse response
                // order. Example: shown [A, B], response [C, D, A]. C gives [C, A, B], D gives [D,
                // C, A, B], A is updated, and the RemoveAll after the loop drops B, leaving [D, C,
                // A].
                if (_topAlbums.Count > 0)
                {
                    //Updated new data in running thread
                    foreach (var item in list)
                    {
                        // FirstOrDefault scans the whole shown collection for each response item,
                        // and RemoveAll scans the response for each shown item. The work therefore
                        // grows with the product of the two counts.
                        var existing = _topAlbums.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // The new image goes onto the shown album.
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImageAlbum = IMethods.GetImageFromCache("Albums", item.Thumbnail);
                            }

                            // The title was already decoded when the list was built.
                            if (existing.Title != item.Title)
                                existing.Title = item.Title;

                            // Only the displayed counter text is rebuilt here; the stored
                            // CountSongs of the existing album is not reassigned.
                            if (existing.CountSongs != item.CountSongs)
                                existing.SongCounter = item.CountSongs + " " + LocalResource.label_Songs;
                        }
                        else
                        {
                            _topAlbums.Insert(0, item);
                        }
                    }

                    //  new code here for fast remove one music from list
                    ListUtils.RemoveAll(_topAlbums, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    //Show Data Albums List
                    _topAlbums = new ObservableCollection<AlbumDataClass>(list);
                    // The field now refers to a new collection, not the one the list was bound to,
                    // so the list must be rebound or it keeps showing the old, empty one.
                    ListTopAlbums.ItemsSource = _topAlbums;
                }

                // The database write runs on a pool thread and is not awaited. This method returns
                // before the rows are stored, and an exception inside that task does not reach the
                // catch below.
                Task.Run(() =>
                {
                    if (list.Count > 0)
                    {
                        //insert data to database
                        var dbDatabase = new SqLiteDatabase();

                        // Rows are built from the full mapped list, whichever path was taken
                        // above. Publisher and Songs are stored as JSON strings and CountSongs as
                        // text. IsTopAlbum = 1 marks each row as a top album.
                        var rows = list.Select(t => new AlbumDataTb
                        {
                            Id = t.Id,
                            Thumbnail = t.Thumbnail,
                            Url = t.Url,
                            Time = t.Time,
                            CategoryName = t.CategoryName,
                            Price = t.Price,
                            AlbumId = t.AlbumId,
                            CategoryId = t.CategoryId,
                            Description = IMethods.HtmlDecodestring(t.Description),
                            Registered = t.Registered,
                            Title = IMethods.HtmlDecodestring(t.Title),
                            UserId = t.UserId,
                            ThumbnailOriginal = t.ThumbnailOriginal,
                            TimeFormatted = t.TimeFormatted,
                            Publisher = JsonConvert.SerializeObject(t.Publisher),
                            CountSongs = t.CountSongs.ToString(),
                            IsPurchased = t.IsPurchased,
                            IsOwner = t.IsOwner,
                            Purchases = t.Purchases,
                            Songs = JsonConvert.SerializeObject(t.Songs),
                            IsTopAlbum = 1
                        }).ToList();

                        dbDatabase.Insert_To_AlbumsDataTable(new ObservableCollection<AlbumDataTb>(rows));
                    }
                }).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    /// <summary>
    /// Same flow as LoadTopAlbumsList, applied to top songs, with two differences. Songs whose
    /// AudioLocation is not a well-formed URI are kept out of the shown collection. A merge also
    /// syncs CategoryName and the favourite flag and brush.
    /// </summary>
    private void LoadTopSongsList(GetTrendingObject trending)
    {
        try
        {
            if (trending.TopSongs.Count > 0)
            {
                var list = trending.TopSongs.Select(t => new SongDataClass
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
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                    FavoritedColor = t.IsFavoriated == true
                        ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                        : new SolidColorBrush(Colors.Gray)
                }).ToList();

                // All three song lists save their thumbnails under the shared "Songs" folder name,
                // the one GetImageFromCache reads for songs.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                IMethods.SaveToLocal("Songs", urls);

                // During a merge, a song with a malformed AudioLocation is neither updated nor
                // inserted. The RemoveAll after the loop compares against the whole mapped list,
                // malformed entries included, so an already shown song with that Id stays as it
                // was. New songs go to index 0 and Ids missing from the response are removed, as
                // for albums.
                if (_topSongs.Count > 0)
                {
                    //Updated new data in running thread
                    foreach (var item in list)
                    {
                        //Not URL
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;

                        var existing = _topSongs.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // A new thumbnail URL also reloads the image from the cache, because
                            // the bound image would otherwise keep the old picture.
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }

                            if (existing.Title != item.Title)
                                existing.Title = item.Title;

                            if (existing.CategoryName != item.CategoryName)
                                existing.CategoryName = item.CategoryName;

                            // The flag follows the service along with the brush, so a later heart
                            // toggle starts from the right state.
                            if (existing.IsFavoriated != item.IsFavoriated)
                            {
                                existing.IsFavoriated = item.IsFavoriated;
                                existing.FavoritedColor = item.IsFavoriated == true
                                    ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                                    : new SolidColorBrush(Colors.Gray);
                            }
                        }
                        else
                        {
                            _topSongs.Insert(0, item);
                        }
                    }

                    //  new code here for fast remove one music from list
                    ListUtils.RemoveAll(_topSongs, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // Songs with a malformed AudioLocation are dropped from the list before the
                    // collection is replaced with it.
                    foreach (var track in list.ToList())
                        //Not URL
                        if (!Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute))
                            list.Remove(track);

                    // In this path the filter above has already removed malformed entries, so both
                    // the shown collection and the database rows contain only songs with
                    // well-formed URIs. In the merge path the rows keep every mapped song.
                    _topSongs = new ObservableCollection<SongDataClass>(list);
                    ListTopSongs.ItemsSource = _topSongs;
                }

                Task.Run(() =>
                {
                    if (list.Count > 0)
                    {
                        //insert data to database
                        var dbDatabase = new SqLiteDatabase();

                        // Every nested object is stored as a JSON string, and IsPlay is always
                        // stored as false, so a cached song never loads marked as playing.
                        var rows = list.Select(t => new TopSongsTb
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

                        dbDatabase.Insert_ToTopSongsTable(new ObservableCollection<TopSongsTb>(rows));
                    }
                }).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    /// <summary>
    /// Requests trending data and passes the same response to both top-list loaders. Any status
    /// other than 200 hides the two bars and throws, which is how the retry runner learns the call
    /// failed. A 200 whose body is not a GetTrendingObject hides the bars without loading anything.
    /// </summary>
    private async Task GetTrending_API()
    {
        // The chained assignment sets this control's own Visibility to Visible as well as the
        // progress bar's.
        ProgressBarTopAlbums.Visibility = Visibility = Visibility.Visible;
        ProgressBarTopSongs.Visibility = Visibility = Visibility.Visible;

        var (apiStatus, respond) = await RequestsAsync.Common.GetTrendingAsync("12");
        switch (apiStatus)
        {
            case 200:
            {
                if (respond is GetTrendingObject trending)
                {
                    LoadTopAlbumsList(trending);

                    LoadTopSongsList(trending);
                }

                // The bars are hidden only after both loaders have returned. Each loader catches
                // its own exceptions, so a failure in one still lets this line run.
                ProgressBarTopAlbums.Visibility = ProgressBarTopSongs.Visibility = Visibility.Collapsed;

                break;
            }
            default:
                ProgressBarTopAlbums.Visibility = ProgressBarTopSongs.Visibility = Visibility.Collapsed;
                throw new Exception();
        }
    }

    /// <summary>
    /// Does for the new-music endpoint what GetTrending_API does for trending, filling best new
    /// releases and latest music from one response. Unlike the top lists, these two lists are never
    /// written to the database.
    /// </summary>
    private async Task GetNewMusicList_API()
    {
        // As in GetTrending_API, the chained assignment also makes this control itself Visible.
        ProgressBarBestNewReleases.Visibility = Visibility = Visibility.Visible;
        ProgressBarLatestMusic.Visibility = Visibility = Visibility.Visible;

        var (apiStatus, respond) = await RequestsAsync.Common.GetNewMusicListAsync();
        switch (apiStatus)
        {
            case 200:
            {
                if (respond is GetNewMusicObjectList newMusic)
                {
                    LoadNewReleasesList(newMusic);

                    LoadLatestMusicList(newMusic);
                }

                ProgressBarBestNewReleases.Visibility = ProgressBarLatestMusic.Visibility = Visibility.Collapsed;

                break;
            }
            default:
                ProgressBarBestNewReleases.Visibility = ProgressBarLatestMusic.Visibility = Visibility.Collapsed;
                throw new Exception();
        }
    }
    
    /// <summary>
    /// Builds best new releases from the new-music response and merges it or replaces it as
    /// LoadTopSongsList does, but with no database write. Url is taken from SecureUrl and Shares
    /// from CountShares. A merge updates only thumbnail, title and category, so an existing song
    /// keeps its old favourite flag and brush.
    /// </summary>
    private void LoadNewReleasesList(GetNewMusicObjectList newMusic)
    {
        try
        {
            // A null DataNewMusic or NewReleases throws inside the try, and the exception is
            // reported by the catch.
            if (newMusic.DataNewMusic.NewReleases.Count > 0)
            {
                var list = newMusic.DataNewMusic.NewReleases.Select(t => new SongDataClass()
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
                    FavoritedColor = t.IsFavoriated == true
                        ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                        : new SolidColorBrush(Colors.Gray)
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                IMethods.SaveToLocal("Songs", urls);

                // Merge example: shown [X, Y], response [Y, Z], with Z's AudioLocation malformed.
                // Y is updated in place, Z is skipped and not inserted, and the RemoveAll after
                // the loop drops X, leaving [Y].
                if (_bestNewReleases.Count > 0)
                {
                    foreach (var item in list)
                    {
                        //Not URL
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;

                        var existing = _bestNewReleases.FirstOrDefault(x => x.Id == item.Id);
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
                            _bestNewReleases.Insert(0, item);
                        }
                    }

                    ListUtils.RemoveAll(_bestNewReleases, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // Iterates over a copy so entries can be removed from list during the loop
                    // without breaking the enumeration.
                    foreach (var track in list.ToList())
                        //Not URL
                        if (!Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute))
                            list.Remove(track);

                    // The field gets a new collection, so ListBestNewReleases must be rebound on
                    // the next line to show it.
                    _bestNewReleases = new ObservableCollection<SongDataClass>(list);
                    ListBestNewReleases.ItemsSource = _bestNewReleases;
                }
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    /// <summary>
    /// Same steps as LoadNewReleasesList, applied to the LatestMusic part of the response and the
    /// latest-music collection, again with no database write.
    /// </summary>
    private void LoadLatestMusicList(GetNewMusicObjectList newMusic)
    {
        try
        {
            if (newMusic.DataNewMusic.LatestMusic.Count > 0)
            {
                var list = newMusic.DataNewMusic.LatestMusic.Select(t => new SongDataClass()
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
                    FavoritedColor = t.IsFavoriated == true
                        ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                        : new SolidColorBrush(Colors.Gray)
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                IMethods.SaveToLocal("Songs", urls);

                // The merge keys on Id, inserts unseen playable songs at the front and drops shown
                // songs whose Id is absent from the response.
                if (_latestSongs.Count > 0)
                {
                    foreach (var item in list)
                    {
                        //Not URL
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;

                        var existing = _latestSongs.FirstOrDefault(x => x.Id == item.Id);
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
                            _latestSongs.Insert(0, item);
                        }
                    }

                    ListUtils.RemoveAll(_latestSongs, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    foreach (var track in list.ToList())
                        //Not URL
                        if (!Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute))
                            list.Remove(track);

                    _latestSongs = new ObservableCollection<SongDataClass>(list);
                    ListLatestMusic.ItemsSource = _latestSongs;
                }
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }
    #endregion

    /// <summary>
    /// Scrolls the horizontal list named by the button's tag forward by selecting the first item
    /// whose right edge passes the visible right edge.
    /// </summary>
    private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = sender as Button;
            ListBox listBox = null;
            // Only the tags "TopAlbums" and "BestNewReleases" select a list. Any other tag leaves
            // listBox null, so the first use below throws, and the exception goes to the catch.
            switch (button?.Tag as string)
            {
                case "TopAlbums":
                    listBox = ListTopAlbums;
                    break;
                case "BestNewReleases":
                    listBox = ListBestNewReleases;
                    break;
            }

            // The list's left edge in this control's coordinates. Example: a list at X 100 with
            // width 800 has its right edge at 900. An item at X 850 with width 120 ends at 970,
            // which is past 900, so that item becomes the selection and ScrollIntoView brings it
            // into view.
            var listPosition = listBox.TransformToAncestor(this).Transform(new Point(0, 0));
            for (var i = 0; i < listBox.Items.Count; i++)
            {
                var item = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (item.TransformToAncestor(this).Transform(new Point(0, 0)).X + item.ActualWidth >
                    listPosition.X + listBox.ActualWidth)
                {
                    // Scrolling works by selecting, so each click also changes the list's
                    // SelectedIndex.
                    listBox.SelectedIndex = i;
                    listBox.ScrollIntoView(listBox.SelectedItem);
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Scrolls a horizontal list back by walking items from last to first and selecting the nearest
    /// one whose left edge lies left of the list's left edge. The tag-to-list mapping is the same
    /// as in Btn_ScrollRight_OnClick.
    /// </summary>
    private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = sender as Button;
            ListBox listBox = null;
            switch (button?.Tag as string)
            {
                case "TopAlbums":
                    listBox = ListTopAlbums;
                    break;
                case "BestNewReleases":
                    listBox = ListBestNewReleases;
                    break;
            }

            var listPosition = listBox.TransformToAncestor(this).Transform(new Point(0, 0));
            for (var i = listBox.Items.Count - 1; i >= 0; i--)
            {
                var item = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                // Example: with the list at X 100, items at X 40 and X -80 both qualify. Walking
                // backward finds the item at 40 first, so one click moves back to the closest item
                // cut off on the left.
                if (item.TransformToAncestor(this).Transform(new Point(0, 0)).X < listPosition.X)
                {
                    listBox.SelectedIndex = i;
                    listBox.ScrollIntoView(listBox.SelectedItem);
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Finds which list holds the clicked button's data object by asking each list's container
    /// generator, then selects that item. A song starts playing with its own list as the queue; an
    /// album opens its page.
    /// </summary>
    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                var data = button.DataContext;
                // ContainerFromItem gives a ListBoxItem only when that list contains this very
                // object, so each check tests whether the click came from that list.
                if (ListTopSongs.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem topSongItem)
                {
                    topSongItem.IsSelected = true;

                    var dataContext = topSongItem.DataContext;
                    if (dataContext is SongDataClass topSong)
                    {
                        //Update Song in UI
                        // The queue is a copy taken here, on the UI thread, so the continuation
                        // never reads the shown list while a refresh merges into it.
                        var queue = new ObservableCollection<SongDataClass>(_topSongs);
                        // DisplaySongOnUi runs on a pool thread with the song mapped to
                        // SoundDataObject; because of the null-conditional, a null Mapper passes
                        // null. The continuation runs after that call ends, whether it succeeded
                        // or threw. It starts the player at the song's index in the copied queue,
                        // named nameof(_topSongs).
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(topSong));
                        }).ContinueWith(i =>
                        {
                            //Open current Top Song list and it's will go to next or previous if exits
                            MainContext.AudioPlayer.InitializeTracks(queue, nameof(_topSongs),
                                queue.IndexOf(topSong),
                                true);
                        });
                    }
                }

                // This check is a separate if, not an else-if of the top-songs branch. After a
                // top-song click the latest, new-release and album checks run as well, but each
                // acts only if its own list contains the same object.
                if (ListLatestMusic.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem latestItem)
                {
                    latestItem.IsSelected = true;

                    var dataContext = latestItem.DataContext;
                    if (dataContext is SongDataClass latest)
                    {
                        // The copy is taken here on the UI thread, as for top songs. The player
                        // then walks a snapshot of latest music that later refreshes do not alter.
                        var queue = new ObservableCollection<SongDataClass>(_latestSongs);
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(latest));
                        }).ContinueWith(i =>
                        {
                            MainContext.AudioPlayer.InitializeTracks(queue, nameof(_latestSongs),
                                queue.IndexOf(latest),
                                true);
                        });
                    }
                }
                else if (ListBestNewReleases.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem newReleaseItem)
                {
                    newReleaseItem.IsSelected = true;

                    var dataContext = newReleaseItem.DataContext;
                    if (dataContext is SongDataClass newRelease)
                    {
                        // Same snapshot and play sequence, with best new releases as the queue and
                        // its field name as the queue's name.
                        var queue = new ObservableCollection<SongDataClass>(_bestNewReleases);
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(newRelease));
                        }).ContinueWith(i =>
                        {
                            MainContext.AudioPlayer.InitializeTracks(queue, nameof(_bestNewReleases),
                                queue.IndexOf(newRelease),
                                true);
                        });
                    }
                }
                else if (ListTopAlbums.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem albumItem)
                {
                    albumItem.IsSelected = true;

                    // Only a button whose content is a PackIcon opens the album; any other button
                    // on an album item just selects it.
                    if (button.Content is not PackIcon) return;
                    if (albumItem.DataContext is AlbumDataClass album)
                    {
                        // The album is handed to UC_Album as a JSON string, and UC_Append shows
                        // the new page in the main window.
                        var albumJson = JsonConvert.SerializeObject(album);
                        var albumPage = new UC_Album(MainContext, albumJson);
                        MainContext.UC_Append(albumPage);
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
    /// Switches the heart brush at once and then asks ApiHelper to add or remove the favourite.
    /// Only top songs and latest music are handled. The brush is picked from the current
    /// IsFavoriated: true gives gray and any other value red. The flag itself is not changed in
    /// this handler.
    /// </summary>
    private void BtnFavorite_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = sender as Button;
            if (button != null)
            {
                var data = button.DataContext;
                if (ListTopSongs.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem topSongItem)
                {
                    var dataContext = topSongItem.DataContext;
                    if (dataContext is SongDataClass topSong)
                    {
                        var apiHelper = new ApiHelper(MainContext, Dispatcher);
                        // The handler already runs on the UI thread, so Invoke runs the lambda at
                        // once, before the request starts.
                        Dispatcher.Invoke(() =>
                        {
                            topSong.FavoritedColor = topSong.IsFavoriated == true
                                ? new SolidColorBrush(Colors.Gray)
                                : new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"));
                        });

                        // The returned task is not awaited, so the handler returns while the
                        // request is still running. Its outcome and any exception stay with
                        // ApiHelper and that task, not this catch.
                        apiHelper.AddOrRemoveFavoriteTrack(topSong).ConfigureAwait(false);
                    }
                }
                else if (ListLatestMusic.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem latestItem)
                {
                    var dataContext = latestItem.DataContext;
                    if (dataContext is SongDataClass latest)
                    {
                        var apiHelper = new ApiHelper(MainContext, Dispatcher);
                        Dispatcher.Invoke(() =>
                        {
                            latest.FavoritedColor = latest.IsFavoriated == true
                                ? new SolidColorBrush(Colors.Gray)
                                : new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"));
                        });

                        // Same sequence for a latest-music song: the brush switches first, then
                        // the add or remove request runs without being awaited.
                        apiHelper.AddOrRemoveFavoriteTrack(latest).ConfigureAwait(false);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
}
