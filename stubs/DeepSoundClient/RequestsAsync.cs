// Stand-in for the music site's API client: each request is worked out on the local site store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using static DeepSoundClient.SiteStore;

namespace DeepSoundClient.Requests
{
    public static class RequestsAsync
    {
        public static class Auth
        {
            /// <summary>
            /// Credentials are checked here against the accounts in the local store, with a plain
            /// comparison of the password, rather than sent to the site as the real client does.
            /// </summary>
            public static Task<(int apiStatus, object respond)> LoginAsync(string username, string password)
            {
                return Run(site =>
                {
                    var account = site.Users.FirstOrDefault(a =>
                        (string.Equals(a.User.Username, username, StringComparison.OrdinalIgnoreCase) || string.Equals(a.User.Email, username, StringComparison.OrdinalIgnoreCase)) && a.Password == password);
                    if (account == null)
                        return Error(400, "Invalid username or password");

                    var token = StartSession(site, account);
                    return (200, new LoginObject { AccessToken = token, Data = User(site, account.User.Id, account) });
                });
            }

            public static Task<(int apiStatus, object respond)> RegisterAsync(string username, string email, string name, string password, string confirmPassword)
            {
                return Run(site =>
                {
                    if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                        return Error(400, "Please fill in all the fields");
                    if (password != confirmPassword)
                        return Error(400, "Passwords don't match");
                    if (site.Users.Any(a => string.Equals(a.User.Username, username, StringComparison.OrdinalIgnoreCase)))
                        return Error(400, "This username is already taken");
                    if (site.Users.Any(a => string.Equals(a.User.Email, email, StringComparison.OrdinalIgnoreCase)))
                        return Error(400, "This e-mail is already used");

                    var account = new Account
                    {
                        Password = password,
                        User = new UserDataObject
                        {
                            Id = site.Users.Max(a => a.User.Id) + 1, Username = username, Email = email, Name = name,
                            Avatar = site.Users.First().User.Avatar, Artist = "0", Admin = 0, IsPro = 0, Registered = Now(),
                        },
                    };
                    site.Users.Add(account);
                    var token = StartSession(site, account);
                    return (200, new RegisterObject { AccessToken = token, Data = User(site, account.User.Id, account) });
                });
            }

            public static Task<(int apiStatus, object respond)> LogoutAsync()
            {
                return RunAsMe((site, me) =>
                {
                    site.Sessions.Remove(Current.AccessToken);
                    Save();
                    return (200, "Logged out");
                });
            }

            private static string StartSession(Site site, Account account)
            {
                var token = Guid.NewGuid().ToString("N");
                site.Sessions[token] = account.User.Id;
                Save();
                return token;
            }
        }

        public static class Albums
        {
            public static Task<(int apiStatus, object respond)> GetAlbumSongsAsync(string albumId)
            {
                return Run(site =>
                {
                    var album = site.Albums.FirstOrDefault(a => a.Id.ToString() == albumId);
                    return album == null ? Error(404, "Album not found") : (200, new GetAlbumSongsObject { Songs = Album(site, album, Me(site), true).Songs });
                });
            }

            public static Task<(int apiStatus, object respond)> SubmitAlbumAsync(string title, string description, string thumbnailPath, string categoryId, string price)
            {
                return RunAsMe((site, me) =>
                {
                    if (string.IsNullOrWhiteSpace(title))
                        return Error(400, "The album title is required");
                    if (string.IsNullOrEmpty(thumbnailPath))
                        return Error(400, "The album cover is required");

                    var album = new DataAlbumsObject
                    {
                        Id = site.Albums.Select(a => a.Id).DefaultIfEmpty().Max() + 1, AlbumId = Guid.NewGuid().ToString("N").Substring(0, 12),
                        UserId = me.User.Id, Title = title, Description = description, Thumbnail = thumbnailPath,
                        CategoryId = long.TryParse(categoryId, out var genre) ? genre : 0, Price = ParsePrice(price), Time = Now(), Registered = Now(), Views = "0",
                    };
                    site.Albums.Add(album);
                    Save();
                    return (200, new SubmitAlbumObject { AlbumId = album.AlbumId });
                });
            }
        }

        public static class Common
        {
            public static Task<(int apiStatus, object respond)> GetDiscoverAsync()
            {
                return RunAsMe((site, me) => (200, new DiscoverObject
                {
                    Randoms = new DiscoverObject.RandomsClass
                    {
                        Recommended = site.Tracks.Where(t => t.UserId != me.User.Id && !site.Of(site.Favourites, me.User.Id).Contains(t.Id))
                            .OrderByDescending(t => Views(t)).Take(10).Select(t => Track(site, t, me)).ToList(),
                    },
                    RecentlyPlayed = new DiscoverObject.RecentlyPlayedUnion
                    {
                        RecentlyPlayedClass = new DiscoverObject.RecentlyPlayedClass { Data = Tracks(site, site.Of(site.RecentlyPlayed, me.User.Id).Take(10), me) },
                    },
                    NewReleases = new DiscoverObject.NewReleasesUnion
                    {
                        NewReleasesClass = new DiscoverObject.NewReleasesClass { Data = new DiscoverObject.DataUnion { AnythingArray = Newest(site, me, 10) } },
                    },
                }));
            }

            public static Task<(int apiStatus, object respond)> GetNewMusicListAsync()
            {
                return Run(site => (200, new GetNewMusicObjectList
                {
                    DataNewMusic = new GetNewMusicObjectList.DataNewMusicClass
                    {
                        NewReleases = site.Tracks.Where(t => !string.IsNullOrEmpty(t.AlbumId)).OrderByDescending(t => t.Id).Take(10).Select(t => Track(site, t, Me(site))).ToList(),
                        LatestMusic = Newest(site, Me(site), 20),
                    },
                }));
            }

            /// <summary>
            /// The genre argument is ignored in this stub, so trending songs and albums come from
            /// every genre; the real client passes it on in its request to the site.
            /// </summary>
            public static Task<(int apiStatus, object respond)> GetTrendingAsync(string limit, string offset = "", string genre = "")
            {
                return Run(site =>
                {
                    var (skip, take) = Page(limit, offset);
                    var me = Me(site);
                    return (200, new GetTrendingObject
                    {
                        TopSongs = site.Tracks.OrderByDescending(t => Views(t)).Skip(skip).Take(take).Select(t => Track(site, t, me)).ToList(),
                        TopAlbums = site.Albums.OrderByDescending(a => site.Tracks.Where(t => t.AlbumId == a.AlbumId).Sum(t => Views(t)))
                            .Skip(skip).Take(take).Select(a => Album(site, a, me, false)).ToList(),
                    });
                });
            }

            /// <summary>
            /// This stub fetches nothing from the link. The new track reuses the first stored
            /// track's audio and is named after the link's last path segment, whereas the real
            /// client asks the site to import the track from the link.
            /// </summary>
            public static Task<(int apiStatus, object respond)> ImportAsync(string trackUrl)
            {
                return RunAsMe((site, me) =>
                {
                    if (!Uri.TryCreate(trackUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                        return Error(400, "The link is not a valid URL");

                    var segment = Uri.UnescapeDataString(uri.Segments.Last().Trim('/'));
                    var track = NewTrack(site, me, string.IsNullOrEmpty(segment) ? uri.Host : Path.GetFileNameWithoutExtension(segment), site.Tracks.First().AudioLocation);
                    track.YoutubeUrl = trackUrl;
                    site.Tracks.Add(track);
                    Save();
                    return (200, new ImportTrackObject { Message = "The track was imported", Data = Track(site, track, me) });
                });
            }

            /// <summary>
            /// Only the keyword and the song and album paging take effect in this stub. Genres,
            /// prices, the artist paging, the playlist offset and types are ignored, and no
            /// playlist results are filled in; the real client sends each of these with its search
            /// request.
            /// </summary>
            public static Task<(int apiStatus, object respond)> SearchAsync(string keyword, string genres, string prices, string songsLimit, string songsOffset,
                string albumsLimit, string albumsOffset, string artistsLimit, string artistsOffset, string playlistsOffset, string types)
            {
                return Run(site =>
                {
                    var me = Me(site);
                    bool Matches(string text) => text?.Contains(keyword ?? "", StringComparison.OrdinalIgnoreCase) == true;
                    var (songsSkip, songsTake) = Page(songsLimit, songsOffset);
                    var (albumsSkip, albumsTake) = Page(albumsLimit, albumsOffset);
                    return (200, new SearchObject
                    {
                        Data = new SearchObject.DataClass
                        {
                            Songs = new SearchObject.SongsUnion
                            {
                                AnythingArray = site.Tracks.Where(t => Matches(t.Title)).Skip(songsSkip).Take(songsTake).Select(t => Track(site, t, me)).ToList(),
                            },
                            Albums = site.Albums.Where(a => Matches(a.Title)).Skip(albumsSkip).Take(albumsTake).Select(a => Album(site, a, me, false)).ToList(),
                            Artist = site.Users.Where(a => a.User.Artist == "1" && (Matches(a.User.Name) || Matches(a.User.Username))).Select(a => User(site, a.User.Id, me)).ToList(),
                        },
                    });
                });
            }

            /// <summary>The site's price list, for the price choice of an upload.</summary>
            public static Task<(int apiStatus, object respond)> GetPricesAsync()
            {
                return Run(site => (200, new PriceObject { Data = Clone(site.Prices) }));
            }

            private static List<SoundDataObject> Newest(Site site, Account me, int count)
            {
                return site.Tracks.OrderByDescending(t => t.Id).Take(count).Select(t => Track(site, t, me)).ToList();
            }

            private static long Views(SoundDataObject track)
            {
                return long.TryParse(track.Views, out var views) ? views : 0;
            }
        }

        public static class Playlist
        {
            public static Task<(int apiStatus, object respond)> AddToPlaylistAsync(string trackId, string playlistIds)
            {
                return RunAsMe((site, me) =>
                {
                    if (!long.TryParse(trackId, out var id) || site.Tracks.All(t => t.Id != id))
                        return Error(404, "Track not found");

                    var ids = (playlistIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    foreach (var playlist in site.Playlists.Where(p => p.UserId == me.User.Id && ids.Contains(p.Id.ToString())))
                        if (!playlist.TrackIds.Contains(id))
                            playlist.TrackIds.Add(id);
                    Save();
                    return (200, "Added to the playlists");
                });
            }

            public static Task<(int apiStatus, object respond)> GetPlaylistAsync(string userId, string limit, string offset)
            {
                return Run(site =>
                {
                    if (site.Users.All(a => a.User.Id.ToString() != userId))
                        return Error(404, "User not found");

                    var me = Me(site);
                    var (skip, take) = Page(limit, offset);
                    var list = site.Playlists.Where(p => p.UserId.ToString() == userId && (p.Privacy == 0 || p.UserId == me?.User.Id));
                    return (200, new PlaylistObject { Playlist = list.Skip(skip).Take(take).Select(p => Playlist(site, p, me)).ToList() });
                });
            }

            public static Task<(int apiStatus, object respond)> GetPlaylistSongsAsync(string playlistId)
            {
                return Run(site =>
                {
                    var me = Me(site);
                    var playlist = site.Playlists.FirstOrDefault(p => p.Id.ToString() == playlistId && (p.Privacy == 0 || p.UserId == me?.User.Id));
                    return playlist == null ? Error(404, "Playlist not found") : (200, new PlaylistSongsObject { Songs = Tracks(site, playlist.TrackIds, me) });
                });
            }

            public static Task<(int apiStatus, object respond)> GetPublicPlaylistAsync(string limit, string offset)
            {
                return Run(site =>
                {
                    var (skip, take) = Page(limit, offset);
                    return (200, new PlaylistObject { Playlist = site.Playlists.Where(p => p.Privacy == 0).Skip(skip).Take(take).Select(p => Playlist(site, p, Me(site))).ToList() });
                });
            }
        }

        public static class Tracks
        {
            public static Task<(int apiStatus, object respond)> AddOrRemoveFavoriteTrackAsync(string audioId)
            {
                return RunAsMe((site, me) =>
                {
                    var track = site.Tracks.FirstOrDefault(t => t.AudioId == audioId);
                    if (track == null)
                        return Error(404, "Track not found");

                    var favourites = site.Of(site.Favourites, me.User.Id);
                    var added = !favourites.Remove(track.Id);
                    if (added)
                        favourites.Add(track.Id);
                    Save();
                    return (200, added ? "Added to favourites" : "Removed from favourites");
                });
            }

            /// <summary>
            /// The song location is ignored and nothing is converted here. The stub only sets the
            /// stored track's Ffmpeg flag to "1", while the real client sends both arguments to the
            /// site.
            /// </summary>
            public static Task<(int apiStatus, object respond)> ConvertTrackAsync(string audioId, string songLocation)
            {
                return RunAsMe((site, me) =>
                {
                    var track = site.Tracks.FirstOrDefault(t => t.AudioId == audioId && t.UserId == me.User.Id);
                    if (track == null)
                        return Error(404, "Track not found");

                    track.Ffmpeg = "1";
                    Save();
                    return (200, "The track was converted");
                });
            }

            /// <summary>
            /// The isAlbum argument is ignored in this stub, which edits the track the same way
            /// either way; the real client passes it with the edit request.
            /// </summary>
            public static Task<(int apiStatus, object respond)> EditTrackAsync(string audioId, bool isAlbum, Dictionary<string, string> fields)
            {
                return RunAsMe((site, me) =>
                {
                    var track = site.Tracks.FirstOrDefault(t => t.AudioId == audioId);
                    if (track == null)
                        return Error(404, "Track not found");
                    if (track.UserId != me.User.Id)
                        return Error(400, "Only the track's owner can edit it");

                    string Field(string key, string current) => fields.TryGetValue(key, out var value) ? value : current;
                    track.Title = Field("title", track.Title);
                    track.Description = Field("description", track.Description);
                    track.Tags = Field("tags", track.Tags);
                    track.Lyrics = Field("lyrics", track.Lyrics);
                    track.Thumbnail = Field("song-thumbnail", track.Thumbnail);
                    track.CategoryId = long.TryParse(Field("category_id", null), out var genre) ? genre : track.CategoryId;
                    track.Availability = long.TryParse(Field("privacy", null), out var privacy) ? privacy : track.Availability;
                    track.AgeRestriction = long.TryParse(Field("age_restriction", null), out var age) ? age : track.AgeRestriction;
                    track.AllowDownloads = long.TryParse(Field("allow_downloads", null), out var downloads) ? downloads : track.AllowDownloads;
                    track.Price = fields.ContainsKey("song-price") ? ParsePrice(fields["song-price"]) : track.Price;
                    Save();
                    return (200, new EditTrackObject { Data = Track(site, track, me) });
                });
            }

            public static Task<(int apiStatus, object respond)> SubmitTrackAsync(string title, string description, string lyrics, string tags, string thumbnailPath, string songLocation,
                string categoryId, string privacy, string ageRestriction, string allowDownloads, string price, string albumId = "")
            {
                return RunAsMe((site, me) =>
                {
                    if (string.IsNullOrWhiteSpace(title) || string.IsNullOrEmpty(songLocation))
                        return Error(400, "The title and the song are required");
                    if (!string.IsNullOrEmpty(albumId) && !site.Albums.Any(a => a.AlbumId == albumId && a.UserId == me.User.Id))
                        return Error(404, "Album not found");

                    var track = NewTrack(site, me, title, songLocation);
                    track.Description = description;
                    track.Lyrics = lyrics;
                    track.Tags = tags;
                    track.Thumbnail = thumbnailPath;
                    track.AlbumId = albumId ?? "";
                    track.CategoryId = long.TryParse(categoryId, out var genre) ? genre : 0;
                    track.Availability = long.TryParse(privacy, out var availability) ? availability : 0;
                    track.AgeRestriction = long.TryParse(ageRestriction, out var age) ? age : 0;
                    track.AllowDownloads = long.TryParse(allowDownloads, out var downloads) ? downloads : 0;
                    track.Price = ParsePrice(price);
                    site.Tracks.Add(track);
                    Save();
                    return (200, new SubmitTrackObject { AudioId = track.AudioId, SongLocation = songLocation, TrackData = Track(site, track, me) });
                });
            }

            /// <summary>
            /// Neither upload in this stub sends a file to the site as the real client does. Each
            /// one only checks that the local file exists and passes its path to StoreMedia.
            /// </summary>
            public static Task<(int apiStatus, object respond)> UploadThumbnailAsync(string localFilePath)
            {
                return RunAsMe((site, me) => !File.Exists(localFilePath) ? Error(400, "The image file was not found") : (200, new UploadThumbnailObject { Thumbnail = StoreMedia(localFilePath) }));
            }

            public static Task<(int apiStatus, object respond)> UploadTrackAsync(string localFilePath)
            {
                return RunAsMe((site, me) => !File.Exists(localFilePath)
                    ? Error(400, "The audio file was not found")
                    : (200, new UploadTrackObject { FileName = Path.GetFileNameWithoutExtension(localFilePath), FilePath = StoreMedia(localFilePath) }));
            }

            public static Task<(int apiStatus, object respond)> GetTracksByGenresAsync(string genreId, string limit, string offset)
            {
                return Run(site =>
                {
                    if (site.Genres.All(g => g.Id.ToString() != genreId))
                        return Error(404, "Genre not found");

                    var (skip, take) = Page(limit, offset);
                    var tracks = site.Tracks.Where(t => t.CategoryId.ToString() == genreId).Skip(skip).Take(take).Select(t => Track(site, t, Me(site))).ToList();
                    return (200, new GetTracksByGenresObject
                    {
                        Tracks = new GetTracksByGenresObject.TracksClass { Data = new GetTracksByGenresObject.DataUnion { AnythingArray = tracks } },
                    });
                });
            }
        }

        public static class User
        {
            public static Task<(int apiStatus, object respond)> FollowUnFollowUserAsync(string userId, bool follow)
            {
                return RunAsMe((site, me) =>
                {
                    var user = site.Users.FirstOrDefault(a => a.User.Id.ToString() == userId);
                    if (user == null)
                        return Error(404, "User not found");
                    if (user == me)
                        return Error(400, "You can't follow yourself");

                    var follows = site.Of(site.Follows, me.User.Id);
                    follows.Remove(user.User.Id);
                    if (follow)
                        follows.Add(user.User.Id);
                    Save();
                    return (200, follow ? "Followed" : "Unfollowed");
                });
            }

            public static Task<(int apiStatus, object respond)> GenresAsync()
            {
                return Run(site =>
                {
                    var genres = Clone(site.Genres);
                    genres.ForEach(g => g.Tracks = site.Tracks.Count(t => t.CategoryId == g.Id).ToString());
                    return (200, new GenresObject { Data = genres });
                });
            }

            public static Task<(int apiStatus, object respond)> GetArtistsAsync(string limit, string offset)
            {
                return Run(site =>
                {
                    var (skip, take) = Page(limit, offset);
                    var artists = site.Users.Where(a => a.User.Artist == "1").Skip(skip).Take(take).Select(a => User(site, a.User.Id, Me(site))).ToList();
                    return (200, new GetUserObject { Data = new GetUserObject.DataClass { UserList = artists } });
                });
            }

            public static Task<(int apiStatus, object respond)> GetFavoriteAsync(string userId, string limit, string offset)
            {
                return UserTracks(userId, limit, offset, site => site.Favourites, true);
            }

            public static Task<(int apiStatus, object respond)> GetRecentlyPlayedAsync(string userId, string limit, string offset)
            {
                return UserTracks(userId, limit, offset, site => site.RecentlyPlayed, false);
            }

            /// <summary>What the users I follow uploaded or liked, newest first.</summary>
            public static Task<(int apiStatus, object respond)> GetNewsFeedAsync(string limit, string offset)
            {
                return RunAsMe((site, me) =>
                {
                    var (skip, take) = Page(limit, offset);
                    var feed = site.Of(site.Follows, me.User.Id).SelectMany(userId =>
                            site.Tracks.Where(t => t.UserId == userId).Select(t => (userId, t.Id, text: "uploaded a new song"))
                                .Concat(site.Of(site.Favourites, userId).Select(id => (userId, id, text: "liked a song"))))
                        .OrderByDescending(a => a.Item2).Skip(skip).Take(take)
                        .Select((a, index) => Activity(site, me, a.userId, a.Item2, a.text, index + 1 + skip)).Where(a => a != null).ToList();
                    return (200, new GetFeedObject { Data = feed });
                });
            }

            /// <summary>
            /// The fetch argument is ignored here, so albums, latest songs and playlists are always
            /// all returned, each wrapped as a single inner list; the real client sends fetch to
            /// the site with the request.
            /// </summary>
            public static Task<(int apiStatus, object respond)> ProfileAsync(string userId, string fetch)
            {
                return Run(site =>
                {
                    var me = Me(site);
                    var user = site.Users.FirstOrDefault(a => a.User.Id.ToString() == userId)?.User;
                    if (user == null)
                        return Error(404, "User not found");

                    return (200, new ProfileObject
                    {
                        Data = new ProfileObject.DataProfile
                        {
                            Albums = new List<List<DataAlbumsObject>> { site.Albums.Where(a => a.UserId == user.Id).Select(a => Album(site, a, me, false)).ToList() },
                            Latestsongs = new List<List<SoundDataObject>> { site.Tracks.Where(t => t.UserId == user.Id).OrderByDescending(t => t.Id).Select(t => Track(site, t, me)).ToList() },
                            Playlists = new List<List<PlaylistDataObject>>
                            {
                                site.Playlists.Where(p => p.UserId == user.Id && (p.Privacy == 0 || p.UserId == me?.User.Id)).Select(p => Playlist(site, p, me)).ToList(),
                            },
                        },
                    });
                });
            }

            private static Task<(int apiStatus, object respond)> UserTracks(string userId, string limit, string offset, Func<Site, Dictionary<long, List<long>>> lists, bool newestLast)
            {
                return Run(site =>
                {
                    if (!long.TryParse(userId, out var id) || site.Users.All(a => a.User.Id != id))
                        return Error(404, "User not found");

                    var (skip, take) = Page(limit, offset);
                    IEnumerable<long> ids = site.Of(lists(site), id);
                    ids = newestLast ? ids.Reverse() : ids;
                    return (200, new GetSoundObject { Data = new GetSoundObject.DataClass { SoundList = Tracks(site, ids.Skip(skip).Take(take), Me(site)) } });
                });
            }

            private static ActivityDataObject Activity(Site site, Account me, long userId, long trackId, string text, long id)
            {
                var stored = site.Tracks.FirstOrDefault(t => t.Id == trackId);
                if (stored == null)
                    return null;

                var track = Track(site, stored, me);
                return new ActivityDataObject
                {
                    AId = id, ActivityText = text, ActivityTime = track.Time, ActivityTimeFormatted = track.Time, Album = track.AlbumId, AlbumText = track.AlbumName,
                    IsSongOwner = track.IsOwner, SAudioId = track.AudioId, SCategory = track.CategoryName, SDuration = track.Duration, SId = track.Id, SName = track.Title,
                    SPrice = track.Price.ToString(System.Globalization.CultureInfo.InvariantCulture), SThumbnail = track.Thumbnail, STime = track.Time, SUrl = track.Url,
                    TrackData = track, UserData = User(site, userId, me),
                };
            }
        }

        private static SoundDataObject NewTrack(Site site, Account me, string title, string audioLocation)
        {
            var id = site.Tracks.Select(t => t.Id).DefaultIfEmpty().Max() + 1;
            var audioId = Guid.NewGuid().ToString("N").Substring(0, 15);
            return new SoundDataObject
            {
                Id = id, AudioId = audioId, UserId = me.User.Id, ArtistId = me.User.Id, Title = title, AudioLocation = audioLocation,
                Thumbnail = site.Tracks.First().Thumbnail, Time = Now(), Registered = Now(), Views = "0", Duration = site.Tracks.First().Duration, Url = site.WebsiteUrl + "/track/" + audioId,
            };
        }

        private static double ParsePrice(string price)
        {
            return double.TryParse(price, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }
}
