/*
 * Checks the local SQLite cache tables behind the screens against the sample site. Most tests sign
 * in through TestEnvironment, fetch lists with RequestsAsync, turn every item into a table row
 * with Row or Song, insert the rows and read them back. A second insert of a smaller collection
 * must then leave only the rows it carries. Favourites and recently played also check single-row
 * inserts, which add a track at most once. The last test holds an exclusive SQLite lock from a
 * second connection to check that reads retry for a while and then give up with null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace DeepSoundDesktop.Tests;

/// <summary>
/// Each screen's cache: rows made from the site's result are read back, and a later insert drops
/// the rows the site no longer returns.
/// </summary>
public class CacheTests
{
    /// <summary>A table row of a site object, its nested objects kept as JSON text as the screens do.</summary>
    internal static T Row<T>(object item, params string[] jsonMembers)
    {
        // The item becomes a JSON tree, and ToObject later fills T's members by name. Each member
        // named in jsonMembers is first replaced by its own serialized text, so a nested Publisher
        // object lands in a string column as a JSON string. A named member that the item lacks is
        // stored as the text "null".
        var row = JObject.FromObject(item);
        foreach (var member in jsonMembers)
            row[member] = JsonConvert.SerializeObject(row[member]);
        return row.ToObject<T>();
    }

    /// <summary>
    /// These track members are kept as JSON text in every song-shaped table used here: weekly top,
    /// top songs, recently played and favourites.
    /// </summary>
    internal static T Song<T>(SoundDataObject track) => Row<T>(track, "Publisher", "TagsArray", "TagsFiltered", "SongArray", "Comments");

    [Fact]
    public async Task HomeCachesPublicPlaylistsAndWeeklyTop()
    {
        await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        // Gets the first page of public playlists, with limit 15 and offset 0.
        var playlists = ((PlaylistObject)(await RequestsAsync.Playlist.GetPublicPlaylistAsync("15", "0")).respond).Playlist;
        var songs = ((GetTrendingObject)(await RequestsAsync.Common.GetTrendingAsync("12", "", "")).respond).TopSongs;

        db.Insert_To_PlaylistsTable(new ObservableCollection<PlaylistTb>(playlists.Select(p => Row<PlaylistTb>(p, "Publisher"))));
        db.Insert_To_WeeklyTopTable(new ObservableCollection<WeeklyTopTb>(songs.Select(Song<WeeklyTopTb>)));

        var cached = db.Get_From_PlaylistsTable();
        Assert.Equal(playlists.Select(p => p.Name).OrderBy(n => n), cached.Select(p => p.Name).OrderBy(n => n));
        // Publisher went into the table as text. Reading it back as an object and comparing the
        // publisher's name shows that the JSON round trip kept the nested data.
        Assert.Equal(playlists[0].Publisher.Value.PublisherClass.Name, cached.Single(p => p.Id == playlists[0].Id).Publisher.Value.PublisherClass.Name);
        Assert.Equal(songs.Select(s => s.Id).OrderBy(i => i), db.Get_From_WeeklyTopTable().Select(s => s.Id).OrderBy(i => i));

        // Inserting only the first playlist and the first song replaces the cached lists, so the
        // next asserts expect one row each. Assert.Single fails on zero rows or on several.
        db.Insert_To_PlaylistsTable(new ObservableCollection<PlaylistTb> { Row<PlaylistTb>(playlists[0], "Publisher") });
        db.Insert_To_WeeklyTopTable(new ObservableCollection<WeeklyTopTb> { Song<WeeklyTopTb>(songs[0]) });

        Assert.Equal(playlists[0].Id, Assert.Single(db.Get_From_PlaylistsTable()).Id);
        Assert.Equal(songs[0].Id, Assert.Single(db.Get_From_WeeklyTopTable()).Id);
    }

    [Fact]
    public async Task MusicCachesTopAlbumsAndTopSongs()
    {
        await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        var trending = (GetTrendingObject)(await RequestsAsync.Common.GetTrendingAsync("12")).respond;
        var albums = trending.TopAlbums.Select(a => Row<AlbumDataTb>(a, "Publisher", "Songs", "UserData")).ToList();
        albums.ForEach(a => a.IsTopAlbum = 1);

        db.Insert_To_AlbumsDataTable(new ObservableCollection<AlbumDataTb>(albums));
        db.Insert_ToTopSongsTable(new ObservableCollection<TopSongsTb>(trending.TopSongs.Select(Song<TopSongsTb>)));

        Assert.Equal(albums.Select(a => a.Title).OrderBy(t => t), db.Get_From_AlbumsDataTable().Select(a => a.Title).OrderBy(t => t));
        Assert.Equal(trending.TopSongs.Count, db.Get_From_TopSongsTable().Count);

        db.Insert_To_AlbumsDataTable(new ObservableCollection<AlbumDataTb> { albums[0] });
        db.Insert_ToTopSongsTable(new ObservableCollection<TopSongsTb> { Song<TopSongsTb>(trending.TopSongs[0]) });

        Assert.Equal(albums[0].Id, Assert.Single(db.Get_From_AlbumsDataTable()).Id);
        Assert.Equal(trending.TopSongs[0].Id, Assert.Single(db.Get_From_TopSongsTable()).Id);
    }

    [Fact]
    public async Task MyPlaylistsAreCachedWithTheirPrivacy()
    {
        var login = await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        var playlists = ((PlaylistObject)(await RequestsAsync.Playlist.GetPlaylistAsync(login.Data.Id.ToString(), "15", "0")).respond).Playlist;

        db.Insert_To_MyPlaylistsTable(new ObservableCollection<MyPlaylistTb>(playlists.Select(p => Row<MyPlaylistTb>(p, "Publisher"))));

        // Id and privacy are compared as pairs sorted by id, so a row whose privacy differs fails
        // even if every id is present.
        Assert.Equal(playlists.Select(p => (p.Id, p.Privacy)).OrderBy(p => p.Id), db.Get_From_MyPlaylistsTable().Select(p => (p.Id, p.Privacy)).OrderBy(p => p.Id));

        // Only the second playlist remains afterwards. The test needs at least two playlists from
        // the site, or the indexer throws.
        db.Insert_To_MyPlaylistsTable(new ObservableCollection<MyPlaylistTb> { Row<MyPlaylistTb>(playlists[1], "Publisher") });

        Assert.Equal(playlists[1].Id, Assert.Single(db.Get_From_MyPlaylistsTable()).Id);
    }

    [Fact]
    public async Task RecentlyPlayedIsCachedAndAPlayIsAddedOnce()
    {
        var login = await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        var played = ((GetSoundObject)(await RequestsAsync.User.GetRecentlyPlayedAsync(login.Data.Id.ToString(), "20", "0")).respond).Data.SoundList;

        // All but the newest play go in as one collection, and the newest is then added singly
        // twice. The comparison below holds only if the second single insert found the existing
        // row and added none, since a duplicate would leave that id in the table twice.
        db.Insert_To_RecentlyPlayedTable(new ObservableCollection<RecentlyPlayedTb>(played.Skip(1).Select(Song<RecentlyPlayedTb>)));
        db.Insert_To_RecentlyPlayedTable(Song<RecentlyPlayedTb>(played[0]));
        db.Insert_To_RecentlyPlayedTable(Song<RecentlyPlayedTb>(played[0]));

        Assert.Equal(played.Select(s => s.Id).OrderBy(i => i), db.Get_From_RecentlyPlayedTable().Select(s => s.Id).OrderBy(i => i));

        // Only the third play remains afterwards, so the site must return at least three plays.
        db.Insert_To_RecentlyPlayedTable(new ObservableCollection<RecentlyPlayedTb> { Song<RecentlyPlayedTb>(played[2]) });

        Assert.Equal(played[2].Id, Assert.Single(db.Get_From_RecentlyPlayedTable()).Id);
    }

    [Fact]
    public async Task FavouritesFollowTheHeart()
    {
        var login = await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        var favourites = ((GetSoundObject)(await RequestsAsync.User.GetFavoriteAsync(login.Data.Id.ToString(), "20", "0")).respond).Data.SoundList;
        // Picks a top song that is not yet a favourite. First throws, failing the test, if every
        // top song is already among them.
        var other = ((GetTrendingObject)(await RequestsAsync.Common.GetTrendingAsync("12")).respond).TopSongs.First(t => favourites.All(f => f.Id != t.Id));
        db.Insert_To_FavouritesTable(new ObservableCollection<FavoriteTb>(favourites.Select(Song<FavoriteTb>)));

        // A heart turned on adds the track once; one turned off removes the row of that track.
        db.Insert_To_FavouritesTable(Song<FavoriteTb>(other));
        db.Insert_To_FavouritesTable(Song<FavoriteTb>(other));
        // Only Id is set on the row passed in, so a favourite is deleted by its id alone.
        db.Delete_From_FavouritesTable(new FavoriteTb { Id = favourites[0].Id });

        // The expected ids are every favourite but the first, plus the added track once.
        var expected = favourites.Skip(1).Select(f => f.Id).Append(other.Id).OrderBy(i => i);
        Assert.Equal(expected, db.Get_From_FavouritesTable().Select(f => f.Id).OrderBy(i => i));
    }

    [Fact]
    public async Task ALockedDatabaseIsTriedAgainAFewTimes()
    {
        var db = TestEnvironment.Database();
        db.Insert_To_LoginTable(new LoginDataTb { Username = "demo" });
        // The database path comes from the private static field PathCombine through reflection, so
        // the second connection opens the same file.
        var path = (string)typeof(SqLiteDatabase).GetField("PathCombine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        using var other = new SQLiteConnection(path);

        // A lock let go while the read waits: the read goes through.
        other.Execute("BEGIN EXCLUSIVE");
        // The exclusive transaction on the other connection blocks this read until it ends.
        // Task.Run leaves the test free to release the lock.
        var read = Task.Run(() => db.Get_From_LoginTable());
        // The read waits on the lock for 1.5 seconds before the rollback lets it through.
        await Task.Delay(1500);
        other.Execute("ROLLBACK");
        Assert.Equal("demo", (await read).Username);

        // A lock held on: the read gives up after a few tries instead of retrying without end.
        other.Execute("BEGIN EXCLUSIVE");
        read = Task.Run(() => db.Get_From_LoginTable());
        // WaitAsync throws TimeoutException if the read is still blocked after 20 seconds, which
        // limits how long the retries may last. A read that gives up returns null.
        Assert.Null(await read.WaitAsync(TimeSpan.FromSeconds(20)));
        other.Execute("ROLLBACK");
    }
}
