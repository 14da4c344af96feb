// Stand-in for the music site's server: the site's data, kept in a working copy in the user's
// application-data folder and saved after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using Newtonsoft.Json;

namespace DeepSoundClient
{
    internal class Site
    {
        public string WebsiteUrl { get; set; }
        public List<Account> Users { get; set; } = new List<Account>();
        public List<GenresObject.DataGenres> Genres { get; set; } = new List<GenresObject.DataGenres>();
        public List<SoundDataObject> Tracks { get; set; } = new List<SoundDataObject>();
        public List<DataAlbumsObject> Albums { get; set; } = new List<DataAlbumsObject>();
        public List<StoredPlaylist> Playlists { get; set; } = new List<StoredPlaylist>();
        /// <summary>Each user's favourite track ids.</summary>
        public Dictionary<long, List<long>> Favourites { get; set; } = new Dictionary<long, List<long>>();
        /// <summary>Each user's played track ids, newest first.</summary>
        public Dictionary<long, List<long>> RecentlyPlayed { get; set; } = new Dictionary<long, List<long>>();
        /// <summary>The ids of the users each user follows.</summary>
        public Dictionary<long, List<long>> Follows { get; set; } = new Dictionary<long, List<long>>();
        /// <summary>Signed-in sessions: token to user id.</summary>
        public Dictionary<string, long> Sessions { get; set; } = new Dictionary<string, long>();
        public List<PriceObject.DataPrice> Prices { get; set; } = new List<PriceObject.DataPrice>();
        public OptionsObject.Data Options { get; set; }

        public List<long> Of(Dictionary<long, List<long>> lists, long userId)
        {
            if (!lists.TryGetValue(userId, out var list))
                lists[userId] = list = new List<long>();
            return list;
        }
    }

    internal class Account
    {
        public UserDataObject User { get; set; }
        public string Password { get; set; }
    }

    internal class StoredPlaylist : PlaylistDataObject
    {
        public List<long> TrackIds { get; set; } = new List<long>();
    }

    internal static class SiteStore
    {
        private static readonly object Lock = new object();

        public static Site Site { get; private set; }
        public static string Folder { get; private set; }
        private static string FilePath => Path.Combine(Folder, "site.json");

        public static void Load(string packageName)
        {
            lock (Lock)
            {
                if (Site != null)
                    return;

                Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), packageName, "DeepSoundSite");
                if (!File.Exists(FilePath))
                {
                    var seed = Path.Combine(AppContext.BaseDirectory, "Seed");
                    foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                    {
                        var target = Path.Combine(Folder, Path.GetRelativePath(seed, file));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    }
                }

                var site = JsonConvert.DeserializeObject<Site>(File.ReadAllText(FilePath));
                foreach (var t in site.Tracks)
                {
                    t.AudioLocation = Absolute(t.AudioLocation);
                    t.Thumbnail = Absolute(t.Thumbnail);
                }
                foreach (var u in site.Users.Select(a => a.User))
                {
                    u.Avatar = Absolute(u.Avatar);
                    u.Cover = Absolute(u.Cover);
                }
                foreach (var a in site.Albums)
                    a.Thumbnail = Absolute(a.Thumbnail);
                foreach (var p in site.Playlists)
                    p.Thumbnail = p.ThumbnailReady = Absolute(p.Thumbnail);
                foreach (var g in site.Genres)
                    g.BackgroundThumb = Absolute(g.BackgroundThumb);
                Site = site;
            }
        }

        /// <summary>A seed location made a file URI in the working copy's folder.</summary>
        private static string Absolute(string location)
        {
            return string.IsNullOrEmpty(location) || Uri.IsWellFormedUriString(location, UriKind.Absolute) ? location : new Uri(Path.Combine(Folder, location)).AbsoluteUri;
        }

        /// <summary>Runs a request against the loaded site, one at a time.</summary>
        public static Task<(int apiStatus, object respond)> Run(Func<Site, (int, object)> request)
        {
            return Task.Run(() =>
            {
                lock (Lock)
                {
                    return Site == null ? Error(400, "The client is not initialized") : request(Site);
                }
            });
        }

        /// <summary>Runs a request for the signed-in user; without a valid session it fails.</summary>
        public static Task<(int apiStatus, object respond)> RunAsMe(Func<Site, Account, (int, object)> request)
        {
            return Run(site =>
            {
                var me = Me(site);
                return me == null ? Error(400, "Not logged in: invalid or expired access token") : request(site, me);
            });
        }

        public static Account Me(Site site)
        {
            return Current.AccessToken != null && site.Sessions.TryGetValue(Current.AccessToken, out var id) ? site.Users.FirstOrDefault(a => a.User.Id == id) : null;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Site, Formatting.Indented));
        }

        /// <summary>Copies a local file into the site's media folder and returns its new location, a file URI.</summary>
        public static string StoreMedia(string localFilePath)
        {
            var folder = Path.Combine(Folder, "media", "upload");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(localFilePath));
            File.Copy(localFilePath, target);
            return new Uri(target).AbsoluteUri;
        }

        public static (int, object) Error(int status, string message)
        {
            return (status, new ErrorObject { Error = message });
        }

        public static T Clone<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        public static string Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        public static (int skip, int take) Page(string limit, string offset)
        {
            return (int.TryParse(offset, out var o) ? o : 0, int.TryParse(limit, out var l) ? l : int.MaxValue);
        }

        /// <summary>A user as the signed-in user sees them.</summary>
        public static UserDataObject User(Site site, long userId, Account me)
        {
            var user = Clone(site.Users.FirstOrDefault(a => a.User.Id == userId)?.User);
            if (user != null)
            {
                user.IsFollowing = me != null && site.Of(site.Follows, me.User.Id).Contains(userId) ? "1" : "0";
                user.Uploads = site.Tracks.Count(t => t.UserId == userId).ToString();
            }
            return user;
        }

        /// <summary>A track with its publisher, genre and the flags of the signed-in user.</summary>
        public static SoundDataObject Track(Site site, SoundDataObject stored, Account me)
        {
            var track = Clone(stored);
            track.Publisher = User(site, stored.UserId, me);
            track.CategoryName = site.Genres.FirstOrDefault(g => g.Id == stored.CategoryId)?.CateogryName;
            track.CountFavorite = site.Favourites.Values.Count(f => f.Contains(stored.Id)).ToString();
            track.IsFavoriated = me != null && site.Of(site.Favourites, me.User.Id).Contains(stored.Id);
            track.IsOwner = me != null && stored.UserId == me.User.Id;
            // No request sells a track here, so a track is never bought.
            track.IsPurchased = false;
            return track;
        }

        public static List<SoundDataObject> Tracks(Site site, IEnumerable<long> ids, Account me)
        {
            return ids.Select(id => site.Tracks.FirstOrDefault(t => t.Id == id)).Where(t => t != null).Select(t => Track(site, t, me)).ToList();
        }

        public static DataAlbumsObject Album(Site site, DataAlbumsObject stored, Account me, bool withSongs)
        {
            var album = Clone(stored);
            var songs = site.Tracks.Where(t => t.AlbumId == stored.AlbumId).ToList();
            album.Publisher = album.UserData = User(site, stored.UserId, me);
            album.CategoryName = site.Genres.FirstOrDefault(g => g.Id == stored.CategoryId)?.CateogryName;
            album.CountSongs = album.SongsCount = songs.Count.ToString();
            album.Songs = withSongs ? songs.Select(t => Track(site, t, me)).ToList() : null;
            album.IsOwner = me != null && stored.UserId == me.User.Id;
            album.IsPurchased = false;
            return album;
        }

        public static PlaylistDataObject Playlist(Site site, StoredPlaylist stored, Account me)
        {
            return new PlaylistDataObject
            {
                Id = stored.Id, Name = stored.Name, UserId = stored.UserId, Privacy = stored.Privacy, Url = stored.Url,
                Thumbnail = stored.Thumbnail, ThumbnailReady = stored.ThumbnailReady, Time = stored.Time, Uid = stored.Uid,
                PrivacyText = stored.Privacy == 0 ? "Public" : "Private",
                Songs = stored.TrackIds.Count.ToString(),
                IsOwner = me != null && stored.UserId == me.User.Id,
                Publisher = User(site, stored.UserId, me),
            };
        }
    }
}
