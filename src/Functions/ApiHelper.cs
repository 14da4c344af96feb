/*
 * Connects user actions in the desktop client to the server API and to a local SQLite cache. The
 * main window and its dispatcher are passed in once; each later change to a UI-bound collection is
 * marshalled through that dispatcher. Favourites and recently played tracks are kept twice: as
 * SongDataClass items in lists shown by user controls, and as table rows whose nested objects are
 * stored as JSON strings. Site options from the server are cached in ListUtils.SettingsSiteList
 * and an options table, and an error reply leads to a logout that drops the local tables before
 * the server is told. Each method's try block sends exceptions to
 * IMethods.DisplayReportResultTrack instead of rethrowing, so awaiting callers see the task
 * complete even when the work failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using Newtonsoft.Json;


namespace DeepSoundDesktop.Functions
{
    /// <summary>
    /// Holds no state beyond the two references set in the constructor, so one instance can serve
    /// any number of calls. Nothing here locks against overlapping calls: two quick favourite
    /// toggles on the same track can interleave their list, table and server work.
    /// </summary>
    public class ApiHelper
    {
        /// <summary>
        /// Source of UcFavouritesList, which the favourite toggle searches for an open favourites
        /// control; only its first entry is ever used.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Used through the synchronous Invoke, so the calling thread waits until the UI-thread
        /// work has finished before it goes on.
        /// </summary>
        private readonly Dispatcher Dispatcher;

        /// <summary>
        /// Both references are stored without checks. A null here only shows up later, when a
        /// method dereferences it.
        /// </summary>
        public ApiHelper(MainWindow main, Dispatcher dispatcher)
        {
            try
            {
                MainContext = main;
                Dispatcher = dispatcher;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            } 
        }

        /// <summary>
        /// Records the favourite change locally first, then sends the toggle to the server. The
        /// click flips IsFavoriated first: true then adds the track to the list and table, and
        /// false removes it, as the server's toggle does.
        /// </summary>
        public async Task AddOrRemoveFavoriteTrack(SongDataClass t)
        {
            try
            {
                // The flag is flipped before the row is built, so the stored IsFavoriated and the
                // branch taken below both use the new state. For example, a track at false becomes
                // true, is stored with IsFavoriated true and takes the add branch.
                t.IsFavoriated = !t.IsFavoriated;
                SqLiteDatabase sql = new SqLiteDatabase();
                // One row object serves both the insert and the delete below. Title and
                // Description are HTML-decoded, IsPlay is forced to false, and Publisher,
                // TagsFiltered, SongArray, Comments and TagsArray become JSON strings, unlike the
                // in-memory SongDataClass, which keeps them as objects.
                var favorite = new SQLite.DataTables.FavoriteTb()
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
                };

                if (t.IsFavoriated == true)
                {
                    // Task.Run moves the SQLite write off the caller's thread. Dispatcher.Invoke
                    // then blocks that pool thread until the list change on the UI thread returns,
                    // so the list is updated before the insert starts.
                    await Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {  
                            // If no favourites control is registered, or the first entry is some
                            // other type, the list is left alone and only the table changes.
                            if (MainContext.UcFavouritesList.FirstOrDefault() is UC_Favourites favourites)
                            {
                                // The Id check stops a second add of the same track from showing
                                // twice in the list. The thumbnail is loaded from the "Songs"
                                // image cache only for an item that is actually added.
                                if (favourites._favourites.FirstOrDefault(a => a.Id == t.Id) ==  null)
                                {
                                    t.BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail);
                                    favourites._favourites.Add(t);
                                }
                               
                            }
                        });
                        // Runs on the pool thread after Invoke has returned, outside the UI-thread
                        // lambda.
                        sql.Insert_To_FavouritesTable(favorite);
                    }).ConfigureAwait(false);
                }
                else if (t.IsFavoriated == false)
                {
                    // Same layout as the add branch: the UI-thread removal finishes first, then
                    // the delete runs on the pool thread.
                    await Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // The control must exist and must be a UC_Favourites; otherwise only
                            // the table row is deleted.
                            if (MainContext.UcFavouritesList.FirstOrDefault() != null)
                            {
                                if (MainContext.UcFavouritesList.First() is UC_Favourites favourites)
                                {
                                    // RemoveAll takes out every entry with a matching Id, so any
                                    // earlier duplicates are removed together.
                                    favourites._favourites.RemoveAll(a => a.Id == t.Id);
                                }
                            }
                        });

                        // Passes the same row object built above, with the flag already set to
                        // false.
                        sql.Delete_From_FavouritesTable(favorite);
                    }).ConfigureAwait(false);
                }

                // The server is called only after the local list and table have changed, so the UI
                // updates without waiting for the network. Because of ConfigureAwait(false), the
                // call may run on a pool thread rather than the UI thread.
                await RequestsAsync.Tracks.AddOrRemoveFavoriteTrackAsync(t.AudioId);
            }
            catch (Exception e)
            {
                // Also catches exceptions thrown inside the Task.Run lambdas, which the await
                // rethrows. The flag flip at the top is not undone here, so after a failure
                // t.IsFavoriated keeps its new value.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Local data is cleared before the server request. If the request then throws, the tables
        /// are already gone and the exception goes only to the report call.
        /// </summary>
        public async Task LogoutUserAsync()
        {
            try
            {
                SqLiteDatabase sql = new SqLiteDatabase();
                // DropAll runs synchronously on the calling thread before any await.
                sql.DropAll();

                await RequestsAsync.Auth.LogoutAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Three outcomes. A 200 reply carrying an OptionsObject is cached in memory and in the
        /// table. A non-200 reply carrying an ErrorObject logs the user out. Any other reply
        /// changes nothing.
        /// </summary>
        public async Task GetOptions_Async()
        {
            try
            {
                // The client returns a status code plus an untyped payload, so the payload's type
                // must be checked before use.
                var (apiStatus, dataSetting) = await DeepSoundClient.Current.GetOptionsAsync();
                if (apiStatus == 200)
                {
                    // A 200 reply whose payload is some other type falls through silently, leaving
                    // the previous cached options in place.
                    if (dataSetting is DeepSoundClient.Classes.Common.OptionsObject result)
                    {
                        // A field-for-field copy of DataOptions with no conversion. Any new option
                        // field must be added both here and to OptionsTb, or it will not be
                        // cached.
                        var settingsTable = new SQLite.DataTables.OptionsTb
                        {
                            Name = result.DataOptions.Name,
                            AjaxUrl = result.DataOptions.AjaxUrl,
                            AmazoneS3Key = result.DataOptions.AmazoneS3Key,
                            AmazoneS3SKey = result.DataOptions.AmazoneS3SKey,
                            AppsApiKey = result.DataOptions.AppsApiKey,
                            CensoredWords = result.DataOptions.CensoredWords,
                            Commission = result.DataOptions.Commission,
                            ConvertSpeed = result.DataOptions.ConvertSpeed,
                            Currency = result.DataOptions.Currency,
                            DeleteAccount = result.DataOptions.DeleteAccount,
                            Description = result.DataOptions.Description,
                            Email = result.DataOptions.Email,
                            FacebookAppKey = result.DataOptions.FacebookAppKey,
                            FbLogin = result.DataOptions.FbLogin,
                            FfmpegBinaryFile = result.DataOptions.FfmpegBinaryFile,
                            FfmpegSystem = result.DataOptions.FfmpegSystem,
                            FtpEndpoint = result.DataOptions.FtpEndpoint,
                            FtpHost = result.DataOptions.FtpHost,
                            FtpPassword = result.DataOptions.FtpPassword,
                            FtpPath = result.DataOptions.FtpPath,
                            FtpPort = result.DataOptions.FtpPort,
                            FtpUpload = result.DataOptions.FtpUpload,
                            FtpUsername = result.DataOptions.FtpUsername,
                            GoPro = result.DataOptions.GoPro,
                            Google = result.DataOptions.Google,
                            GoogleAppKey = result.DataOptions.GoogleAppKey,
                            IsOk = result.DataOptions.IsOk,
                            Keyword = result.DataOptions.Keyword,
                            Language = result.DataOptions.Language,
                            LastAdminCollection = result.DataOptions.LastAdminCollection,
                            LastBackup = result.DataOptions.LastBackup,
                            LastCreatedSitemap = result.DataOptions.LastCreatedSitemap,
                            MaxUpload = result.DataOptions.MaxUpload,
                            NightMode = result.DataOptions.NightMode,
                            PaypalId = result.DataOptions.PaypalId,
                            PaypalMode = result.DataOptions.PaypalMode,
                            PaypalSecret = result.DataOptions.PaypalSecret,
                            PlusLogin = result.DataOptions.PlusLogin,
                            ProPrice = result.DataOptions.ProPrice,
                            ProUploadLimit = result.DataOptions.ProUploadLimit,
                            Recaptcha = result.DataOptions.Recaptcha,
                            RecaptchaKey = result.DataOptions.RecaptchaKey,
                            Region = result.DataOptions.Region,
                            S3BucketName = result.DataOptions.S3BucketName,
                            S3Upload = result.DataOptions.S3Upload,
                            ScriptVersion = result.DataOptions.ScriptVersion,
                            SiteUrl = result.DataOptions.SiteUrl,
                            SmtpEncryption = result.DataOptions.SmtpEncryption,
                            SmtpHost = result.DataOptions.SmtpHost,
                            SmtpOrMail = result.DataOptions.SmtpOrMail,
                            SmtpPassword = result.DataOptions.SmtpPassword,
                            SmtpPort = result.DataOptions.SmtpPort,
                            SmtpUsername = result.DataOptions.SmtpUsername,
                            Theme = result.DataOptions.Theme,
                            ThemeUrl = result.DataOptions.ThemeUrl,
                            Title = result.DataOptions.Title,
                            TwLogin = result.DataOptions.TwLogin,
                            TwitterAppId = result.DataOptions.TwitterAppId,
                            TwitterAppKey = result.DataOptions.TwitterAppKey,
                            UserAds = result.DataOptions.UserAds,
                            UserMaxUpload = result.DataOptions.UserMaxUpload,
                            UserRegistration = result.DataOptions.UserRegistration,
                            UserStatics = result.DataOptions.UserStatics,
                            Validation = result.DataOptions.Validation,
                            VerificationBadge = result.DataOptions.VerificationBadge,
                            WowonderAppId = result.DataOptions.WowonderAppId,
                            WowonderAppKey = result.DataOptions.WowonderAppKey,
                            WowonderDomainUri = result.DataOptions.WowonderDomainUri,
                            WowonderImg = result.DataOptions.WowonderImg,
                            WowonderLogin = result.DataOptions.WowonderLogin,
                            ServerKey = result.DataOptions.ServerKey,
                            AudioStatics = result.DataOptions.AudioStatics,
                            AutoFriendUsers = result.DataOptions.AutoFriendUsers,
                            FacebookUrl = result.DataOptions.FacebookUrl,
                            GoogleUrl = result.DataOptions.GoogleUrl,
                            CurrencySymbol = result.DataOptions.CurrencySymbol,
                            MaintenanceMode = result.DataOptions.MaintenanceMode,
                            TwitterUrl = result.DataOptions.TwitterUrl,
                            WavesColor = result.DataOptions.WavesColor,
                        };
                        // The in-memory copy is set before the table write, so code that reads
                        // ListUtils.SettingsSiteList sees the new options even if the insert below
                        // throws.
                        ListUtils.SettingsSiteList = settingsTable;

                        SqLiteDatabase sql = new SqLiteDatabase();
                        // A new SqLiteDatabase is created per call, as in the other methods here.
                        // No connection is kept on this class.
                        sql.Insert_To_OptionsTable(settingsTable);
                    }
                }
                else
                {
                    // Only an ErrorObject payload triggers the logout. This is awaited without
                    // ConfigureAwait, so it resumes on the captured context, unlike
                    // LogoutUserAsync's own inner await.
                    if (dataSetting is DeepSoundClient.Classes.Global.ErrorObject)
                    {
                        // Drops every local table, including the options just cached in an earlier
                        // call, then asks the server to end the session.
                        await LogoutUserAsync();
                    }
                }
            }
            catch (Exception e)
            {
               IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Passes both strings to the request unchanged and ignores its result. Because of
        /// ConfigureAwait(false), a failure after the await may be reported from a pool thread.
        /// </summary>
        public async Task AddToPlaylist(string id, string playlists)
        {
            try
            {
                await RequestsAsync.Playlist.AddToPlaylistAsync(id, playlists).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Passes userId and action to the request unchanged. The returned result is discarded, so
        /// the caller cannot tell whether the server accepted the change.
        /// </summary>
        public async Task FollowUnfollowUser(string userId, bool action)
        {
            try
            {
                await RequestsAsync.User.FollowUnFollowUserAsync(userId, action).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Synchronous. The whole body, including the SQLite insert, runs on the UI thread through
        /// Invoke, and the caller blocks until it completes. _recentlyPlayed is reached through the
        /// type, so every UC_RecentlyPlayed view shares one list.
        /// </summary>
        public void AddToRecentlyPlayed(DeepSoundClient.Classes.Global.SoundDataObject t)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // A track already in the list is matched by Id and moved to the front instead
                    // of being added again, so the list holds at most one entry per Id.
                    var playedTrack = UC_RecentlyPlayed._recentlyPlayed.FirstOrDefault(a => a.Id == t.Id);
                    if (playedTrack != null)
                    {
                        int index = UC_RecentlyPlayed._recentlyPlayed.IndexOf(playedTrack);
                        // Move shifts the item and keeps the others in order. For example, with
                        // [A, B, C] and C played again, index is 2 and Move(2, 0) gives [C, A, B].
                        UC_RecentlyPlayed._recentlyPlayed.Move(index, 0);
                    }
                    else
                    {
                        // A new track goes to index 0, so the list stays ordered with the most
                        // recent play first. The SoundDataObject is copied into a SongDataClass
                        // with decoded Title and Description and a cached thumbnail; nested
                        // objects are assigned, not serialized.
                        UC_RecentlyPlayed._recentlyPlayed.Insert(0, new SongDataClass()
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
                            Publisher = t.Publisher,
                            TagsFiltered = t.TagsFiltered,
                            SongArray = t.SongArray,
                            Comments = t.Comments,
                            TagsArray = t.TagsArray,
                            BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                        });

                        // The table row is written only for a track not already in the list. A
                        // track that is only moved to the front keeps its existing row.
                        SqLiteDatabase sql = new SqLiteDatabase();
                        // Built from the same source fields as the list item, except that the
                        // nested objects are turned into JSON strings and no thumbnail image is
                        // kept, as with FavoriteTb above.
                        SQLite.DataTables.RecentlyPlayedTb recentlyPlayed = new SQLite.DataTables.RecentlyPlayedTb()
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
                        };
                        sql.Insert_To_RecentlyPlayedTable(recentlyPlayed);
                    }
                }
                catch (Exception e)
                {
                    // The catch is inside the dispatched lambda, so errors in the list or table
                    // work are reported on the UI thread and never reach the caller of Invoke.
                    IMethods.DisplayReportResultTrack(e);
                }
            });
        }
    }
}
