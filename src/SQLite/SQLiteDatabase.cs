/*
 * Keeps a local SQLite copy of the client's data: options, app settings, login, and lists of
 * playlists, songs, albums, genres, recently played tracks and favourites. Every public method
 * opens its own connection through OpenConnection, works on it inside a using block and closes it
 * before returning, so no connection is shared between calls. Writers for lists make a table hold
 * exactly the incoming rows, matched by Id, inside one transaction. Readers turn rows back into
 * display classes, HTML-decoding some text and parsing JSON columns. Any exception is reported
 * through IMethods.DisplayReportResultTrack; a "database is locked" error instead re-runs the
 * whole method through RetryWhenLocked, which counts nested attempts per thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DeepSoundClient;
using DeepSoundClient.Classes.Comments;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using Newtonsoft.Json;
using SQLite;
using DataTables = DeepSoundDesktop.SQLite.DataTables;
using IMethods = DeepSoundDesktop.Functions.IMethods;

namespace DeepSoundDesktop.SQLite
{
    /// <summary>
    /// Instances hold no state of their own: the paths and the retry counter are static, and each
    /// method opens and disposes its own connection, so separate instances can be used side by
    /// side. Exceptions from the database work are caught inside every public method and become a
    /// null or default result, so a caller sees null both for "nothing stored" and for "the read
    /// failed". CheckTablesStatus has to have run against the current file before the other methods
    /// can find their tables.
    /// </summary>
    public class SqLiteDatabase
    {
        //*****Start OpenConnection Database*********** 
        private static readonly string Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppSettings.ApplicationName + "\\Database\\";
        /// <summary>
        /// The database file sits inside Folder and is named after AppSettings.DatabaseName with
        /// "_.db" appended. Folder already ends in a backslash, so on Windows Path.Combine adds no
        /// second separator.
        /// </summary>
        private static readonly string PathCombine = Path.Combine(Folder, AppSettings.DatabaseName + "_.db");
        /// <summary>
        /// Built like Folder but ending in Images. In this class it is referenced only by
        /// OpenConnection, which makes sure the folder exists.
        /// </summary>
        private static readonly string ImageCacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppSettings.ApplicationName + "\\Images\\";

        /// <summary>
        /// Opens a new connection on each call, and the caller's using block closes it when the
        /// caller's work ends. On failure it reports the error and returns null. using accepts a
        /// null, but methods that then use the connection without ?. throw a NullReferenceException
        /// there, and their catch reports that as an ordinary error.
        /// </summary>
        private SQLiteConnection OpenConnection()
        {
            try
            {
                // Both folders are checked on every open, so if they are removed while the app
                // runs, the next call recreates them. SQLite's Create flag makes a missing
                // database file but not missing directories, so this step has to come before the
                // connection is opened.
                if (!Directory.Exists(Folder)) Directory.CreateDirectory(Folder);

                if (!Directory.Exists(ImageCacheFolder))
                    Directory.CreateDirectory(ImageCacheFolder);


                // ReadWrite together with Create opens the file, or makes it when it is absent.
                // FullMutex puts this connection in SQLite's serialized threading mode. The final
                // true is sqlite-net's storeDateTimeAsTicks setting, so DateTime columns are
                // stored as tick counts; flipping it would make existing stored dates read back
                // wrongly.
                var connection = new SQLiteConnection(new SQLiteConnectionString(PathCombine, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true));
                return connection;
            }
            catch (Exception e)
            {
                // The failure is shown or logged here, and the caller gets null instead of the
                // exception.
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }
        //*****End OpenConnection Database*********** 

        /// <summary>
        /// How many times in a row a call that found the database locked is made again. Each
        /// attempt already waits out the connection's busy timeout.
        /// </summary>
        private const int LockedRetries = 3;

        /// <summary>
        /// Per-thread count of the retries now nested on the call stack. ThreadStatic gives each
        /// thread its own copy, starting at 0, so a locked database on one thread does not use up
        /// another thread's attempts.
        /// </summary>
        [ThreadStatic] private static int LockedDepth;

        /// <summary>
        /// Makes a call that found the database locked again, up to LockedRetries times in a row on
        /// this thread; past that the error is reported and the default result is returned.
        /// </summary>
        private static T RetryWhenLocked<T>(Exception e, Func<T> call)
        {
            // Worked trace: the first run fails locked at depth 0, so depth goes to 1 and the
            // method runs a second time. Each further locked failure inside that run nests one
            // level deeper. When the third retry, which is the fourth run overall, also fails,
            // this check sees 3 and gives up. The default returned here then passes back out
            // through every enclosing attempt.
            if (LockedDepth >= LockedRetries)
            {
                // Only the last locked error is reported; the earlier locked failures were
                // absorbed by the retries and never shown.
                IMethods.DisplayReportResultTrack(e);
                // default is null for the reference types the readers return, and false for the
                // bool the void overload wraps. Callers therefore see the same result they would
                // get from any other failure.
                return default;
            }

            // Raised before the call, so a locked failure inside that call sees the higher depth
            // and counts toward the limit.
            LockedDepth++;
            try
            {
                // The retried method opens a new connection, because the failed attempt's using
                // block closed its own connection before the catch ran.
                return call();
            }
            finally
            {
                // finally lowers the count even if the call throws. Once the outermost retry
                // unwinds, the thread is back at 0, and the next independent call gets all its
                // attempts again.
                LockedDepth--;
            }
        }

        /// <summary>
        /// Overload for methods that return nothing. It wraps the action in a function, so void and
        /// returning methods share one depth counter and one limit.
        /// </summary>
        private static void RetryWhenLocked(Exception e, Action call)
        {
            RetryWhenLocked(e, () =>
            {
                call();
                // The returned value is thrown away; it exists only to fit the generic overload's
                // Func<T>.
                return true;
            });
        }


        //**************************** Start Check Tables Status ****************************
        public void CheckTablesStatus()
        {
            // Must run before any other method here, since they all query the tables made below.
            // sqlite-net's CreateTable makes a missing table, and for an existing one it adds
            // columns for properties the table lacks, so repeated calls keep the stored rows.
            try
            {
                // This method and DropAll use ?. on every call, so a null connection makes them
                // skip all the work quietly instead of throwing.
                using (var connection = OpenConnection())
                {
                    // The same twelve table types that DropAll removes, in the same order; a new
                    // table type has to be added to both lists.
                    connection?.CreateTable<DataTables.OptionsTb>();
                    connection?.CreateTable<DataTables.SettingsAppTb>();
                    connection?.CreateTable<DataTables.LoginDataTb>();
                    connection?.CreateTable<DataTables.PlaylistTb>();
                    connection?.CreateTable<DataTables.WeeklyTopTb>();
                    connection?.CreateTable<DataTables.UsersDataTb>();
                    connection?.CreateTable<DataTables.AlbumDataTb>();
                    connection?.CreateTable<DataTables.TopSongsTb>();
                    connection?.CreateTable<DataTables.GenresCategoriesTb>();
                    connection?.CreateTable<DataTables.MyPlaylistTb>();
                    connection?.CreateTable<DataTables.RecentlyPlayedTb>();
                    connection?.CreateTable<DataTables.FavoriteTb>();

                }
            }
            catch (Exception e)
            {
                // "database is locked" is matched by message text. The whole method is made
                // again, a few times at most (RetryWhenLocked). Every public method here follows
                // this pattern.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, CheckTablesStatus);
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }
        //**************************** End Check Tables Status ****************************


        //**************************** Start Delete All Tables ****************************

        public void DropAll()
        {
            // Removes the twelve tables along with all their rows. Until CheckTablesStatus creates
            // them again, every other method fails with SQLite's no-such-table error, which its
            // catch reports, and readers return null.
            try
            {
                using (var connection = OpenConnection())
                {
                    connection?.DropTable<DataTables.OptionsTb>();
                    connection?.DropTable<DataTables.SettingsAppTb>();
                    connection?.DropTable<DataTables.LoginDataTb>();
                    connection?.DropTable<DataTables.PlaylistTb>();
                    connection?.DropTable<DataTables.WeeklyTopTb>();
                    connection?.DropTable<DataTables.UsersDataTb>();
                    connection?.DropTable<DataTables.AlbumDataTb>();
                    connection?.DropTable<DataTables.TopSongsTb>();
                    connection?.DropTable<DataTables.GenresCategoriesTb>();
                    connection?.DropTable<DataTables.MyPlaylistTb>();
                    connection?.DropTable<DataTables.RecentlyPlayedTb>();
                    connection?.DropTable<DataTables.FavoriteTb>();
                }
            }
            catch (Exception e)
            {
                // Re-running after a lock starts again from the first table. sqlite-net drops with
                // IF EXISTS, so tables already removed by the failed attempt raise no new error.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, DropAll);
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        //**************************** End Delete All Tables ****************************


        
        #region OptionsTable

        //**************************** Start Options Table ****************************
        public void Insert_To_OptionsTable(DataTables.OptionsTb options)
        {
            // Keeps the options table to a single row: the argument is stored only when the table
            // is empty, and it is ignored when a row already exists, even if its values differ.
            // Stored options are changed through UpdateInSettings instead.
            try
            {
                using (var connection = OpenConnection())
                {
                    var settings = connection.Table<DataTables.OptionsTb>().FirstOrDefault();
                    if (settings == null)
                    {
                        connection.Insert(options);
                    }
                }
            }
            catch (Exception e)
            {
                // The lambda captures options, so each retry tries to store the same object again.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_OptionsTable(options));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

       
        public void UpdateInSettings(DataTables.OptionsTb settings)
        {
            // sqlite-net's Update writes every column of the row whose primary key matches
            // settings. When no row matches, nothing is written and no error is raised, so this
            // method cannot create the first row; Insert_To_OptionsTable has to have stored it.
            try
            {
                using (var connection = OpenConnection())
                { 
                    connection.Update(settings);
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => UpdateInSettings(settings));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public DataTables.OptionsTb Get_From_OptionsTable()
        {
            try
            {
                // Reads the first options row and also puts it in ListUtils.SettingsSiteList
                // before returning it, so each call refreshes that shared copy, even for callers
                // that ignore the result. An empty table sets the shared copy to null as well.
                using (var connection = OpenConnection())
                {
                    var settings = connection.Table<DataTables.OptionsTb>().FirstOrDefault();
                    ListUtils.SettingsSiteList = settings;
                    return settings;
                }
            }
            catch (Exception e)
            {
                // The retry's result is passed straight through, so a later successful attempt
                // still returns the row and sets ListUtils.SettingsSiteList.
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_OptionsTable);

                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }
        #endregion
         
        #region SettingsApp
        // ************************* Start Settings  *************************  
        // ************************* Start SettingsApp Table ************************* 
        public void InsertOrUpdateSettingsApp(DataTables.SettingsAppTb settingsData)
        {
            // Keeps a single SettingsAppTb row. The first call inserts the whole argument; after
            // that only LangResources is copied onto the stored row, so every other column keeps
            // the value from the first insert. A null argument writes nothing.
            try
            {
                using (var connection = OpenConnection())
                {
                    // Returning from inside the using still disposes it. This check covers an
                    // OpenConnection that failed and returned null.
                    if (connection == null)
                        return;

                    if (settingsData != null)
                    {
                        var stored = connection.Table<DataTables.SettingsAppTb>().FirstOrDefault();
                        if (stored == null)
                        {
                            connection.Insert(settingsData);
                        }
                        else
                        {
                            // The loaded row is changed and written back, not the argument, so the
                            // primary key stays the stored one and Update always hits the existing
                            // row, whatever key settingsData carries.
                            stored.LangResources = settingsData.LangResources;
                            connection.Update(stored);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => InsertOrUpdateSettingsApp(settingsData));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public DataTables.SettingsAppTb GetSettingsApp()
        {
            // Returns a new object rather than the stored row, and it carries only LangResources;
            // every other property stays at its default. An empty table or a null connection gives
            // null.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (connection == null)
                        return null;

                    var item = connection.Table<DataTables.SettingsAppTb>().FirstOrDefault();
                    if (item != null)
                    {
                        var dataSettings = new DataTables.SettingsAppTb
                        {
                            LangResources = item.LangResources 
                        };
                        return dataSettings;
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, GetSettingsApp);

                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }
        // ************************* End SettingsApp Table ************************* 
        #endregion End Settings
        #region Login
        // *************** Start Login And Register *************** 
        public void Insert_To_LoginTable(DataTables.LoginDataTb userData)
        {
            // Inserts the login row unless a row with the same AutoId is already stored. An
            // existing row is left as it is, so newer values in userData for that AutoId are not
            // saved. sqlite-net turns the AutoId comparison into SQL, so only a matching row is
            // read.
            try
            {
                using (var connection = OpenConnection())
                {
                    // userData.AutoId is read while the query is built, so a null userData throws
                    // here, and the catch reports it.
                    var login = connection.Table<DataTables.LoginDataTb>().FirstOrDefault(x => x.AutoId == userData.AutoId);
                    if (login == null)
                    {
                        connection.Insert(userData);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_LoginTable(userData));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public DataTables.LoginDataTb Get_From_LoginTable()
        {
            // Takes the first login row, whatever its AutoId, and copies its AccessToken into
            // DeepSoundClient.Current before returning it. With no stored row, the token already
            // held there is left unchanged and null is returned.
            try
            {
                using (var connection = OpenConnection())
                {
                    var login = connection.Table<DataTables.LoginDataTb>().FirstOrDefault();
                    if (login != null)
                    {
                        DeepSoundClient.Current.AccessToken = login.AccessToken;
                        return login;
                    } 

                    return null;
                }
            }
            catch (Exception e)
            {
                // Each retry reads again and, on success, sets DeepSoundClient.Current.AccessToken
                // just as a first successful run would.
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_LoginTable);

                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        // *************** End Login And Register *************** 
        #endregion

        #region Playlists + Song
        // ************************* Start Playlist Table *********************** 
        public void Insert_To_PlaylistsTable(ObservableCollection<DataTables.PlaylistTb> playlists)
        {
            // Makes PlaylistTb hold exactly the rows in playlists. Rows with a new Id are
            // inserted, stored rows whose Id is absent are deleted, and UpdateAll then writes
            // every incoming row. Example: stored Ids 1, 2, 3 and incoming 2, 3, 4 insert 4,
            // delete 1 and update 2, 3 and 4, leaving only 2, 3 and 4 in the table.
            try
            {
                using (var connection = OpenConnection())
                {
                    // An empty collection returns before any change, so an empty list never clears
                    // the table; a null collection throws on Count, and the catch reports it. This
                    // check comes after OpenConnection, so the folders and the connection are
                    // still set up first.
                    if (playlists.Count <= 0)
                        return;

                    // The stored rows are read before the transaction begins; the two comparisons
                    // below work on this in-memory snapshot.
                    var dbItemList = connection.Table<DataTables.PlaylistTb>().ToList();

                    // The inserts, deletes and updates form one transaction. If a step throws,
                    // Commit is never reached, and when using closes the connection SQLite
                    // discards the uncommitted changes. A locked retry therefore starts again from
                    // the table as it was.
                    connection.BeginTransaction();

                    // For each incoming row, the stored Ids are projected and searched again, so
                    // the work grows with the product of the two list sizes.
                    var newRows = playlists.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    } 
                    var staleRows = dbItemList.Where(c => !playlists.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            // Each delete uses an object read from the table, so it matches the
                            // stored row's primary key.
                            connection.Delete(itemTable);
                        }
                    }

                    // UpdateAll matches by primary key and also rewrites the rows inserted a
                    // moment earlier, so any incoming row whose values changed since the last sync
                    // ends up with its new values.
                    connection.UpdateAll(playlists);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                // The retry passes the same collection and compares it against the table again,
                // because the failed attempt's changes were never committed.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_PlaylistsTable(playlists));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public ObservableCollection<PlaylistDataClass> Get_From_PlaylistsTable()
        {
            // Converts every stored PlaylistTb into a PlaylistDataClass, HTML-decodes Name and
            // parses Publisher from JSON, then returns the playlists in the reverse of the order
            // they were read. ToList never gives null, so the null check always passes and an
            // empty table yields an empty collection.
            try
            {
                using (var connection = OpenConnection())
                {
                    var playlist = connection.Table<DataTables.PlaylistTb>().ToList();
                    if (playlist != null)
                    {
                        // Publisher ?? "" keeps null away from JsonConvert, which throws on null.
                        // Json.NET returns null for an empty string, so a missing publisher
                        // becomes a null Publisher. Invalid JSON still throws, and that fails the
                        // whole read, which then returns null after the report.
                        var list = playlist.Select(playlistTb => new PlaylistDataClass()
                        {
                            Thumbnail = playlistTb.Thumbnail,
                            Id = playlistTb.Id,
                            ThumbnailReady = playlistTb.ThumbnailReady,
                            Name = IMethods.HtmlDecodestring(playlistTb.Name),
                            Songs = playlistTb.Songs,
                            Time = playlistTb.Time,
                            UserId = playlistTb.UserId,
                            Publisher = JsonConvert.DeserializeObject<UserDataObject>(playlistTb.Publisher ?? ""),  
                            IsOwner = playlistTb.IsOwner,
                            Privacy = playlistTb.Privacy,
                            PrivacyText = playlistTb.PrivacyText,
                            Uid = playlistTb.Uid,
                            Url = playlistTb.Url,
                        }).Reverse().ToList();

                        var result = new ObservableCollection<PlaylistDataClass>(list);
                        return result;
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_PlaylistsTable);
                // A null result can mean a read that failed or a locked database that never freed
                // up within the retries.
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public ObservableCollection<SongDataClass> Get_From_WeeklyTopTable()
        {
            // Rebuilds SongDataClass objects from WeeklyTopTb rows, in the reverse of the order
            // they were read. Unlike the playlist readers, an empty table returns null instead of
            // an empty collection, so callers meet null both for "no rows" and for failure.
            try
            {
                using (var connection = OpenConnection())
                {
                    // Reverse here is LINQ's Enumerable.Reverse over the query, so every row is
                    // pulled from the database before the order is flipped.
                    var topWeekly = connection.Table<DataTables.WeeklyTopTb>().Reverse().ToList();
                    if (topWeekly.Count > 0)
                    {
                        var list = new ObservableCollection<SongDataClass>();
                        foreach (var item in topWeekly)
                        {
                            // Publisher, TagsArray, TagsFiltered, SongArray and Comments start as
                            // empty objects, and the JSON columns below replace them only when
                            // they hold text. IsPlay starts false for every song read back.
                            // Description is HTML-decoded, while Title is copied exactly as
                            // stored.
                            var dataSongs = new SongDataClass()
                            {
                                ItunesAffiliateUrl = item.ItunesAffiliateUrl,
                                ThumbnailOriginal = item.ThumbnailOriginal,
                                AudioLocationOriginal = item.AudioLocationOriginal,
                                Publisher = new UserDataObject(),
                                OrgDescription = item.OrgDescription,
                                TimeFormatted = item.TimeFormatted,
                                TagsDefault = item.TagsDefault,
                                TagsArray = new List<string>(),
                                TagsFiltered = new List<string>(),
                                Url = item.Url,
                                CategoryName = item.CategoryName,
                                SecureUrl = item.SecureUrl,
                                SongArray = new SongArray(),
                                ItunesToken = item.ItunesToken,
                                CountLikes = item.CountLikes,
                                CountViews = item.CountViews,
                                CountShares = item.CountShares,
                                CountComment = item.CountComment,
                                CountFavorite = item.CountFavorite,
                                IsDisLiked = item.IsDisLiked,
                                IsOwner = item.IsOwner,
                                IsLiked = item.IsLiked,
                                IsFavoriated = item.IsFavoriated,
                                CanListen = item.CanListen,
                                AlbumName = item.AlbumName,
                                ItunesTokenUrl = item.ItunesTokenUrl,
                                DeezerUrl = item.DeezerUrl,
                                Comments = new List<CommentsDataObject>(),
                                CountDislikes = item.CountDislikes,
                                IsPurchased = item.IsPurchased,
                                Src = item.Src,
                                DisplayEmbed = item.DisplayEmbed,
                                Id = item.Id,
                                UserId = item.UserId,
                                AudioId = item.AudioId,
                                Title = item.Title,
                                Description = IMethods.HtmlDecodestring(item.Description),
                                Tags = item.Tags,
                                Thumbnail = item.Thumbnail,
                                Availability = item.Availability,
                                AgeRestriction = item.AgeRestriction,
                                Time = item.Time,
                                Views = item.Views,
                                ArtistId = item.ArtistId,
                                AlbumId = item.AlbumId,
                                SortOrder = item.SortOrder,
                                Price = item.Price,
                                DemoDuration = item.DemoDuration,
                                AudioLocation = item.AudioLocation,
                                DemoTrack = item.DemoTrack,
                                CategoryId = item.CategoryId,
                                Registered = item.Registered,
                                Size = item.Size,
                                DarkWave = item.DarkWave,
                                LightWave = item.LightWave,
                                Shares = item.Shares,
                                Spotlight = item.Spotlight,
                                Ffmpeg = item.Ffmpeg,
                                Lyrics = item.Lyrics,
                                AllowDownloads = item.AllowDownloads,
                                Duration = item.Duration,
                                IsPlay = false,
                                IsReported = item.IsReported,
                                YoutubeUrl = item.YoutubeUrl,
                            };

                            // string.IsNullOrEmpty guards each JSON column, so both null and ""
                            // keep the empty placeholders. A column holding the JSON literal null
                            // still replaces the placeholder with null.
                            if (!string.IsNullOrEmpty(item.Publisher))
                                dataSongs.Publisher = JsonConvert.DeserializeObject<UserDataObject>(item.Publisher);

                            if (!string.IsNullOrEmpty(item.TagsArray))
                                dataSongs.TagsArray = JsonConvert.DeserializeObject<List<string>>(item.TagsArray);

                            if (!string.IsNullOrEmpty(item.TagsFiltered))
                                dataSongs.TagsFiltered = JsonConvert.DeserializeObject<List<string>>(item.TagsFiltered);

                            if (!string.IsNullOrEmpty(item.SongArray))
                                dataSongs.SongArray = JsonConvert.DeserializeObject<SongArray>(item.SongArray);

                            // A malformed value in any of these JSON columns throws, which
                            // abandons the whole list; the catch reports it and the caller gets
                            // null.
                            if (!string.IsNullOrEmpty(item.Comments))
                                dataSongs.Comments = JsonConvert.DeserializeObject<List<CommentsDataObject>>(item.Comments);

                            list.Add(dataSongs);
                        }

                        return list; 
                    }
                     
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_WeeklyTopTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_To_WeeklyTopTable(ObservableCollection<DataTables.WeeklyTopTb> weeklyTops)
        {
            // The same Id-based mirroring as Insert_To_PlaylistsTable, applied to WeeklyTopTb.
            // After Commit the table holds exactly the incoming rows, and an empty collection
            // leaves it untouched.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (weeklyTops.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.WeeklyTopTb>().ToList();

                    // Because insert, delete and update share one transaction, other connections
                    // see either the old weekly list or the new one, never a mix.
                    connection.BeginTransaction();

                    var newRows = weeklyTops.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !weeklyTops.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(weeklyTops);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_WeeklyTopTable(weeklyTops));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        // ************************* Start Album Table *********************** 
        public ObservableCollection<AlbumDataClass> Get_From_AlbumsDataTable()
        {
            // Only rows with IsTopAlbum equal to 1 are read, and sqlite-net turns that Where into
            // SQL. Title and Description are HTML-decoded, CountSongs becomes text and SongCounter
            // repeats SongsCount. UserData, Publisher and Songs are parsed from JSON with the same
            // ?? "" handling as Publisher in the playlist readers. The list is reversed, and a
            // query that matches nothing gives an empty collection.
            try
            {
                using (var connection = OpenConnection())
                {
                    var album = connection.Table<DataTables.AlbumDataTb>().Where(a => a.IsTopAlbum == 1).ToList();
                    if (album != null)
                    {
                        var list = album.Select(t => new AlbumDataClass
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
                            CountSongs = t.CountSongs.ToString(),
                            IsPurchased = t.IsPurchased,
                            IsOwner = t.IsOwner,
                            IsTopAlbum = t.IsTopAlbum,
                            Purchases = t.Purchases,
                            SongsCount = t.SongsCount,
                            Views = t.Views,
                            UserData = JsonConvert.DeserializeObject<UserDataObject>(t.UserData ?? ""), 
                            Publisher = JsonConvert.DeserializeObject<UserDataObject>(t.Publisher ?? ""),
                            Songs = JsonConvert.DeserializeObject<List<SoundDataObject>>(t.Songs ?? ""),
                            SongCounter = t.SongsCount
                        }).Reverse().ToList();

                        var result = new ObservableCollection<AlbumDataClass>(list);
                        return result;
                    }
                     
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_AlbumsDataTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_To_AlbumsDataTable(ObservableCollection<DataTables.AlbumDataTb> albums)
        {
            // The stale check compares against every stored album, not only the IsTopAlbum ones,
            // so a row missing from albums is deleted whatever its IsTopAlbum value. Rows stored
            // with IsTopAlbum other than 1 stay in the table, but Get_From_AlbumsDataTable never
            // returns them.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (albums.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.AlbumDataTb>().ToList();

                    connection.BeginTransaction();

                    var newRows = albums.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !albums.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    // UpdateAll writes every column of each album, including the JSON text
                    // columns, so the stored UserData, Publisher and Songs always come from the
                    // latest sync.
                    connection.UpdateAll(albums);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_AlbumsDataTable(albums));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }
        // ************************* End Album Table *********************** 


        // ************************* Start Top Songs Table *********************** 
        public List<SongDataClass> Get_From_TopSongsTable()
        {
            // Uses the same row-to-song mapping as Get_From_WeeklyTopTable but returns a List in
            // read order, with no Reverse, and an empty table gives an empty list rather than
            // null.
            try
            {
                using (var connection = OpenConnection())
                {
                    var topSongs = connection.Table<DataTables.TopSongsTb>().ToList();
                    if (topSongs != null)
                    {
                        var list = new List<SongDataClass>();
                        foreach (var item in topSongs)
                        {
                            var dataSongs = new SongDataClass()
                            {
                                ItunesAffiliateUrl = item.ItunesAffiliateUrl,
                                ThumbnailOriginal = item.ThumbnailOriginal,
                                AudioLocationOriginal = item.AudioLocationOriginal,
                                Publisher = new UserDataObject(),
                                OrgDescription = item.OrgDescription,
                                TimeFormatted = item.TimeFormatted,
                                TagsDefault = item.TagsDefault,
                                TagsArray = new List<string>(),
                                TagsFiltered = new List<string>(),
                                Url = item.Url,
                                CategoryName = item.CategoryName,
                                SecureUrl = item.SecureUrl,
                                SongArray = new SongArray(),
                                ItunesToken = item.ItunesToken,
                                CountLikes = item.CountLikes,
                                CountViews = item.CountViews,
                                CountShares = item.CountShares,
                                CountComment = item.CountComment,
                                CountFavorite = item.CountFavorite,
                                IsDisLiked = item.IsDisLiked,
                                IsOwner = item.IsOwner,
                                IsLiked = item.IsLiked,
                                IsFavoriated = item.IsFavoriated,
                                CanListen = item.CanListen,
                                AlbumName = item.AlbumName,
                                ItunesTokenUrl = item.ItunesTokenUrl,
                                DeezerUrl = item.DeezerUrl,
                                Comments = new List<CommentsDataObject>(),
                                CountDislikes = item.CountDislikes,
                                IsPurchased = item.IsPurchased,
                                Src = item.Src,
                                DisplayEmbed = item.DisplayEmbed,
                                Id = item.Id,
                                UserId = item.UserId,
                                AudioId = item.AudioId,
                                Title = item.Title,
                                Description = IMethods.HtmlDecodestring(item.Description),
                                Tags = item.Tags,
                                Thumbnail = item.Thumbnail,
                                Availability = item.Availability,
                                AgeRestriction = item.AgeRestriction,
                                Time = item.Time,
                                Views = item.Views,
                                ArtistId = item.ArtistId,
                                AlbumId = item.AlbumId,
                                SortOrder = item.SortOrder,
                                Price = item.Price,
                                DemoDuration = item.DemoDuration,
                                AudioLocation = item.AudioLocation,
                                DemoTrack = item.DemoTrack,
                                CategoryId = item.CategoryId,
                                Registered = item.Registered,
                                Size = item.Size,
                                DarkWave = item.DarkWave,
                                LightWave = item.LightWave,
                                Shares = item.Shares,
                                Spotlight = item.Spotlight,
                                Ffmpeg = item.Ffmpeg,
                                Lyrics = item.Lyrics,
                                AllowDownloads = item.AllowDownloads,
                                Duration = item.Duration,
                                IsPlay = false,
                                IsReported = item.IsReported,
                                YoutubeUrl = item.YoutubeUrl,
                            };

                            if (!string.IsNullOrEmpty(item.Publisher))
                                dataSongs.Publisher = JsonConvert.DeserializeObject<UserDataObject>(item.Publisher);

                            if (!string.IsNullOrEmpty(item.TagsArray))
                                dataSongs.TagsArray = JsonConvert.DeserializeObject<List<string>>(item.TagsArray);

                            if (!string.IsNullOrEmpty(item.TagsFiltered))
                                dataSongs.TagsFiltered = JsonConvert.DeserializeObject<List<string>>(item.TagsFiltered);

                            if (!string.IsNullOrEmpty(item.SongArray))
                                dataSongs.SongArray = JsonConvert.DeserializeObject<SongArray>(item.SongArray);

                            if (!string.IsNullOrEmpty(item.Comments))
                                dataSongs.Comments = JsonConvert.DeserializeObject<List<CommentsDataObject>>(item.Comments);

                            list.Add(dataSongs);
                        }

                        return list;
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_TopSongsTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_ToTopSongsTable(ObservableCollection<DataTables.TopSongsTb> topSongs)
        {
            // Mirrors TopSongsTb to topSongs by Id in one transaction, like the other list
            // writers; an empty collection returns early and leaves the table as it was.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (topSongs.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.TopSongsTb>().ToList();

                    connection.BeginTransaction();

                    var newRows = topSongs.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    // This guard, and the one before the delete loop, test topSongs.Count, which
                    // the early return has already made positive. So InsertAll and the loop run
                    // even when newRows or staleRows is empty, and the loop then does nothing.
                    if (topSongs.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !topSongs.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (topSongs.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(topSongs);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_ToTopSongsTable(topSongs));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }
        // ************************* End Top Songs Table ***********************  



         
        // ************************* Start Genres Table *********************** 
        public ObservableCollection<GenresDataClass> Get_From_GenresCategoriesTable()
        {
            // Copies six columns into GenresDataClass objects and reverses their order, with no
            // HTML decoding or JSON parsing. CateogryName is carried over under that exact name.
            // An empty table yields an empty collection.
            try
            {
                using (var connection = OpenConnection())
                {
                    var genres = connection.Table<DataTables.GenresCategoriesTb>().ToList();
                    if (genres != null)
                    {
                        var list = genres.Select(genre => new GenresDataClass()
                        {
                            Id = genre.Id,
                            CateogryName = genre.CateogryName,
                            Time = genre.Time, 
                            Color = genre.Color, 
                            BackgroundThumb = genre.BackgroundThumb, 
                            Tracks = genre.Tracks,  
                        }).Reverse().ToList();
                         
                        var result = new ObservableCollection<GenresDataClass>(list);
                        return result;
                    }
                     
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_GenresCategoriesTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_ToGenresCategoriesTable(ObservableCollection<DataTables.GenresCategoriesTb> genres)
        {
            // Mirrors GenresCategoriesTb to genres by Id inside one transaction. As in
            // Insert_ToTopSongsTable, the insert and delete guards test genres.Count, so both
            // steps run once past the early return.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (genres.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.GenresCategoriesTb>().ToList();

                    connection.BeginTransaction();

                    var newRows = genres.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (genres.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !genres.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (genres.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(genres);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_ToGenresCategoriesTable(genres));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }
        // ************************* End Genres Table *********************** 
         
        public void Insert_To_MyPlaylistsTable(ObservableCollection<DataTables.MyPlaylistTb> playlists)
        {
            // Mirrors MyPlaylistTb to playlists by Id. The stored rows are reversed when read,
            // which makes no difference here, since they are used only for Id lookups and deletes.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (playlists.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.MyPlaylistTb>().Reverse().ToList();

                    connection.BeginTransaction();

                    var newRows = playlists.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !playlists.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(playlists);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_MyPlaylistsTable(playlists));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        // ************************* Start My Playlists Table *********************** 
        public ObservableCollection<PlaylistDataClass> Get_From_MyPlaylistsTable()
        {
            // The same mapping as Get_From_PlaylistsTable, including the JSON handling for
            // Publisher, but without Reverse, so the collection keeps the order the rows were read
            // in.
            try
            {
                using (var connection = OpenConnection())
                {
                    var playlist = connection.Table<DataTables.MyPlaylistTb>().ToList();
                    if (playlist != null)
                    {
                        var list = playlist.Select(playlistTb => new PlaylistDataClass()
                        {
                            Thumbnail = playlistTb.Thumbnail,
                            Id = playlistTb.Id,
                            ThumbnailReady = playlistTb.ThumbnailReady,
                            Name = IMethods.HtmlDecodestring(playlistTb.Name),
                            Songs = playlistTb.Songs,
                            Time = playlistTb.Time,
                            UserId = playlistTb.UserId,
                            Publisher = JsonConvert.DeserializeObject<UserDataObject>(playlistTb.Publisher ?? ""), 
                            IsOwner = playlistTb.IsOwner,
                            Privacy = playlistTb.Privacy,
                            PrivacyText = playlistTb.PrivacyText,
                            Uid = playlistTb.Uid,
                            Url = playlistTb.Url,
                        }).ToList();
                         
                        var result = new ObservableCollection<PlaylistDataClass>(list);
                        return result;
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_MyPlaylistsTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public ObservableCollection<SongDataClass> Get_From_RecentlyPlayedTable()
        {
            // The same mapping as the other song readers. Rows keep their read order, and an empty
            // table yields an empty collection rather than null.
            try
            {
                using (var connection = OpenConnection())
                {
                    var recentlyPlayed = connection.Table<DataTables.RecentlyPlayedTb>().ToList();
                    if (recentlyPlayed != null)
                    {
                        var list = new ObservableCollection<SongDataClass>();
                        foreach (var item in recentlyPlayed)
                        {
                            var dataSongs = new SongDataClass()
                            {
                                ItunesAffiliateUrl = item.ItunesAffiliateUrl,
                                ThumbnailOriginal = item.ThumbnailOriginal,
                                AudioLocationOriginal = item.AudioLocationOriginal,
                                Publisher = new UserDataObject(),
                                OrgDescription = item.OrgDescription,
                                TimeFormatted = item.TimeFormatted,
                                TagsDefault = item.TagsDefault,
                                TagsArray = new List<string>(),
                                TagsFiltered = new List<string>(),
                                Url = item.Url,
                                CategoryName = item.CategoryName,
                                SecureUrl = item.SecureUrl,
                                SongArray = new SongArray(),
                                ItunesToken = item.ItunesToken,
                                CountLikes = item.CountLikes,
                                CountViews = item.CountViews,
                                CountShares = item.CountShares,
                                CountComment = item.CountComment,
                                CountFavorite = item.CountFavorite,
                                IsDisLiked = item.IsDisLiked,
                                IsOwner = item.IsOwner,
                                IsLiked = item.IsLiked,
                                IsFavoriated = item.IsFavoriated,
                                CanListen = item.CanListen,
                                AlbumName = item.AlbumName,
                                ItunesTokenUrl = item.ItunesTokenUrl,
                                DeezerUrl = item.DeezerUrl,
                                Comments = new List<CommentsDataObject>(),
                                CountDislikes = item.CountDislikes,
                                IsPurchased = item.IsPurchased,
                                Src = item.Src,
                                DisplayEmbed = item.DisplayEmbed,
                                Id = item.Id,
                                UserId = item.UserId,
                                AudioId = item.AudioId,
                                Title = item.Title,
                                Description = IMethods.HtmlDecodestring(item.Description),
                                Tags = item.Tags,
                                Thumbnail = item.Thumbnail,
                                Availability = item.Availability,
                                AgeRestriction = item.AgeRestriction,
                                Time = item.Time,
                                Views = item.Views,
                                ArtistId = item.ArtistId,
                                AlbumId = item.AlbumId,
                                SortOrder = item.SortOrder,
                                Price = item.Price,
                                DemoDuration = item.DemoDuration,
                                AudioLocation = item.AudioLocation,
                                DemoTrack = item.DemoTrack,
                                CategoryId = item.CategoryId,
                                Registered = item.Registered,
                                Size = item.Size,
                                DarkWave = item.DarkWave,
                                LightWave = item.LightWave,
                                Shares = item.Shares,
                                Spotlight = item.Spotlight,
                                Ffmpeg = item.Ffmpeg,
                                Lyrics = item.Lyrics,
                                AllowDownloads = item.AllowDownloads,
                                Duration = item.Duration,
                                IsPlay = false,
                                IsReported = item.IsReported,
                                YoutubeUrl = item.YoutubeUrl,
                            };

                            if (!string.IsNullOrEmpty(item.Publisher))
                                dataSongs.Publisher = JsonConvert.DeserializeObject<UserDataObject>(item.Publisher);

                            if (!string.IsNullOrEmpty(item.TagsArray))
                                dataSongs.TagsArray = JsonConvert.DeserializeObject<List<string>>(item.TagsArray);

                            if (!string.IsNullOrEmpty(item.TagsFiltered))
                                dataSongs.TagsFiltered = JsonConvert.DeserializeObject<List<string>>(item.TagsFiltered);

                            if (!string.IsNullOrEmpty(item.SongArray))
                                dataSongs.SongArray = JsonConvert.DeserializeObject<SongArray>(item.SongArray);

                            if (!string.IsNullOrEmpty(item.Comments))
                                dataSongs.Comments = JsonConvert.DeserializeObject<List<CommentsDataObject>>(item.Comments);

                            list.Add(dataSongs);
                        }

                        return list; 
                    }
                     
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_RecentlyPlayedTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_To_RecentlyPlayedTable(ObservableCollection<DataTables.RecentlyPlayedTb> recentlyPlayed)
        {
            // Replaces the whole recently played set with recentlyPlayed by Id, so any stored
            // track missing from the collection is deleted. To add one track without removing
            // others, use the single-track overload below.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (recentlyPlayed.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.RecentlyPlayedTb>().ToList();

                    connection.BeginTransaction();

                    var newRows = recentlyPlayed.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !recentlyPlayed.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(recentlyPlayed);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_RecentlyPlayedTable(recentlyPlayed));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public void Insert_To_RecentlyPlayedTable(DataTables.RecentlyPlayedTb track)
        {
            // Adds track unless a row with its Id is already stored. An existing row is not
            // updated and no other row is touched, so through this overload the table only grows.
            // The whole table is read, and the Id is searched in memory rather than in SQL.
            try
            {
                using (var connection = OpenConnection())
                {
                    var dbItemList = connection.Table<DataTables.RecentlyPlayedTb>().ToList();

                    connection.BeginTransaction();
                     
                    // The lookup uses the list read before BeginTransaction, and the insert
                    // happens inside the transaction.
                    var itemTable = dbItemList.FirstOrDefault(c => c.Id == track.Id); 
                    if (itemTable == null)
                    {
                        connection.Insert(track);
                    } 

                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                // The retry reads the table again, so a row with this Id stored in the meantime is
                // found, and the track is not inserted a second time.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_RecentlyPlayedTable(track));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        // ************************* Start Favourites Table ***********************
        public ObservableCollection<SongDataClass> Get_From_FavouritesTable()
        {
            // The same song mapping as the other readers, applied to FavoriteTb. Rows keep their
            // read order, and an empty table gives an empty collection, not null.
            try
            {
                using (var connection = OpenConnection())
                {
                    var favourites = connection.Table<DataTables.FavoriteTb>().ToList();
                    if (favourites != null)
                    {
                        var list = new ObservableCollection<SongDataClass>();
                        foreach (var item in favourites)
                        {
                            var dataSongs = new SongDataClass()
                            {
                                ItunesAffiliateUrl = item.ItunesAffiliateUrl,
                                ThumbnailOriginal = item.ThumbnailOriginal,
                                AudioLocationOriginal = item.AudioLocationOriginal,
                                Publisher = new UserDataObject(),
                                OrgDescription = item.OrgDescription,
                                TimeFormatted = item.TimeFormatted,
                                TagsDefault = item.TagsDefault,
                                TagsArray = new List<string>(),
                                TagsFiltered = new List<string>(),
                                Url = item.Url,
                                CategoryName = item.CategoryName,
                                SecureUrl = item.SecureUrl,
                                SongArray = new SongArray(),
                                ItunesToken = item.ItunesToken,
                                CountLikes = item.CountLikes,
                                CountViews = item.CountViews,
                                CountShares = item.CountShares,
                                CountComment = item.CountComment,
                                CountFavorite = item.CountFavorite,
                                IsDisLiked = item.IsDisLiked,
                                IsOwner = item.IsOwner,
                                IsLiked = item.IsLiked,
                                IsFavoriated = item.IsFavoriated,
                                CanListen = item.CanListen,
                                AlbumName = item.AlbumName,
                                ItunesTokenUrl = item.ItunesTokenUrl,
                                DeezerUrl = item.DeezerUrl,
                                Comments = new List<CommentsDataObject>(),
                                CountDislikes = item.CountDislikes,
                                IsPurchased = item.IsPurchased,
                                Src = item.Src,
                                DisplayEmbed = item.DisplayEmbed,
                                Id = item.Id,
                                UserId = item.UserId,
                                AudioId = item.AudioId,
                                Title = item.Title,
                                Description = IMethods.HtmlDecodestring(item.Description),
                                Tags = item.Tags,
                                Thumbnail = item.Thumbnail,
                                Availability = item.Availability,
                                AgeRestriction = item.AgeRestriction,
                                Time = item.Time,
                                Views = item.Views,
                                ArtistId = item.ArtistId,
                                AlbumId = item.AlbumId,
                                SortOrder = item.SortOrder,
                                Price = item.Price,
                                DemoDuration = item.DemoDuration,
                                AudioLocation = item.AudioLocation,
                                DemoTrack = item.DemoTrack,
                                CategoryId = item.CategoryId,
                                Registered = item.Registered,
                                Size = item.Size,
                                DarkWave = item.DarkWave,
                                LightWave = item.LightWave,
                                Shares = item.Shares,
                                Spotlight = item.Spotlight,
                                Ffmpeg = item.Ffmpeg,
                                Lyrics = item.Lyrics,
                                AllowDownloads = item.AllowDownloads,
                                Duration = item.Duration,
                                IsPlay = false,
                                IsReported = item.IsReported,
                                YoutubeUrl = item.YoutubeUrl,
                            };

                            if (!string.IsNullOrEmpty(item.Publisher))
                                dataSongs.Publisher = JsonConvert.DeserializeObject<UserDataObject>(item.Publisher);

                            if (!string.IsNullOrEmpty(item.TagsArray))
                                dataSongs.TagsArray = JsonConvert.DeserializeObject<List<string>>(item.TagsArray);

                            if (!string.IsNullOrEmpty(item.TagsFiltered))
                                dataSongs.TagsFiltered = JsonConvert.DeserializeObject<List<string>>(item.TagsFiltered);

                            if (!string.IsNullOrEmpty(item.SongArray))
                                dataSongs.SongArray = JsonConvert.DeserializeObject<SongArray>(item.SongArray);

                            if (!string.IsNullOrEmpty(item.Comments))
                                dataSongs.Comments = JsonConvert.DeserializeObject<List<CommentsDataObject>>(item.Comments);

                            list.Add(dataSongs);
                        }

                        return list; 
                    }
                     
                    return null;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    return RetryWhenLocked(e, Get_From_FavouritesTable);
                IMethods.DisplayReportResultTrack(e);
                return null;
            }
        }

        public void Insert_To_FavouritesTable(ObservableCollection<DataTables.FavoriteTb> favourites)
        {
            // Makes FavoriteTb hold exactly favourites by Id, deleting every stored favourite
            // missing from it; an empty collection returns early and keeps the stored favourites.
            try
            {
                using (var connection = OpenConnection())
                {
                    if (favourites.Count <= 0)
                        return;

                    var dbItemList = connection.Table<DataTables.FavoriteTb>().ToList();

                    connection.BeginTransaction();

                    var newRows = favourites.Where(c => !dbItemList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newRows.Count > 0)
                    {
                        connection.InsertAll(newRows);
                    }
                    var staleRows = dbItemList.Where(c => !favourites.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (staleRows.Count > 0)
                    {
                        foreach (var itemTable in staleRows)
                        {
                            connection.Delete(itemTable);
                        }
                    }

                    connection.UpdateAll(favourites);
                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_FavouritesTable(favourites));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public void Insert_To_FavouritesTable(DataTables.FavoriteTb favourite)
        {
            // Adds favourite unless a row with the same Id is stored. The Id comparison runs in
            // SQL, so only that row is read, and a stored row is not updated with newer values.
            try
            {
                using (var connection = OpenConnection())
                {
                    var itemTable = connection.Table<DataTables.FavoriteTb>().FirstOrDefault(a=> a.Id == favourite.Id);
                    if (itemTable == null)
                        connection.Insert(favourite);

                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Insert_To_FavouritesTable(favourite));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        public void Delete_From_FavouritesTable(DataTables.FavoriteTb favourite)
        {
            // Finds the stored row by favourite.Id and deletes that row, so the argument only
            // needs the right Id; when no row has that Id, nothing is deleted.
            try
            {
                using (var connection = OpenConnection())
                {
                    var itemTable = connection.Table<DataTables.FavoriteTb>().FirstOrDefault(a => a.Id == favourite.Id);
                    if (itemTable != null)
                        connection.Delete(itemTable);

                    connection.Commit();
                }
            }
            catch (Exception e)
            {
                // A locked retry looks up the row again, so if the failed attempt's delete had
                // already gone through, the retry finds nothing and deletes nothing.
                if (e.Message.Contains("database is locked"))
                    RetryWhenLocked(e, () => Delete_From_FavouritesTable(favourite));
                else
                    IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

    }
}
