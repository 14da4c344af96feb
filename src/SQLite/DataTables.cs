/*
 * Declares the row types that sqlite-net maps to tables in the local cache. Each [Table] attribute
 * gives the table name, and the public properties become its columns, including those inherited
 * from a client data object. Every type has its own integer key, which SQLite assigns on insert,
 * so a row's identity is local and separate from any id inside the data object. Several types
 * share one base and the same added text columns, which keeps the same object shape in separate
 * tables, one per list. Startup reads the login and settings tables to restore the session and the
 * language.
 */
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.User;
using SQLite;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;

namespace DeepSoundDesktop.SQLite.DataTables
{

/// <summary>
/// Table types for the local SQLite cache. Each one extends a client data object, which adds its
/// columns, and has its own auto-increment key.
/// </summary>
    /// <summary>
    /// Options data, with the blog and product category lists stored as text.
    /// </summary>
    [Table("OptionsTb")]
    public class OptionsTb : OptionsObject.Data
    {
        /// <summary>
        /// SQLite assigns this key on insert and sqlite-net writes it back to the object; the same
        /// holds for each key below.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int AutoIdOptions { get; set; }
        public string BlogCategories { get; set; }
        public string ProductsCategories { get; set; }
    }

    /// <summary>
    /// Holds the saved language. At startup a non-empty value here overrides the compiled default,
    /// and if it contains "ar" it turns on right-to-left.
    /// </summary>
    [Table("SettingsAppTb")]
    public class SettingsAppTb
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdSettingsApp { get; set; }
        public string LangResources { get; set; }
    }

    /// <summary>
    /// When startup gets a row from here, it opens the main window instead of the login form.
    /// </summary>
    [Table("LoginDataTb")]
    public class LoginDataTb
    {
        [PrimaryKey, AutoIncrement]
        public int AutoId { get; set; }
        public string UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Startup sets this as the client's access token.
        /// </summary>
        public string AccessToken { get; set; }
        public string Cookie { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public string Lang { get; set; }
        /// <summary>
        /// JSON of a user data object; startup deserialises it to fill in the current user's id,
        /// username, avatar, artist flag and pro flag.
        /// </summary>
        public string UserData { get; set; }
    }

    /// <summary>
    /// Has the same shape as MyPlaylistTb; the two differ only in table and key name, which keeps
    /// the lists apart.
    /// </summary>
    [Table("PlaylistTb")]
    public class PlaylistTb : PlaylistDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdPlaylists { get; set; } 
        public string Publisher { get; set; }
    } 

    /// <summary>
    /// This table shares a base and the same five added text columns with the top songs, recently
    /// played and favorite tables.
    /// </summary>
    [Table("WeeklyTopTb")]
    public class WeeklyTopTb : SoundDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdWeeklyTop { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    } 

    [Table("TopSongsTb")]
    public class TopSongsTb : SoundDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdTopSongs { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    } 

    /// <summary>
    /// Adds one text column per user section on top of the inherited user fields.
    /// </summary>
    [Table("UsersDataTb")]
    public class UsersDataTb : UserDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdUsersData { get; set; } 
        public string Followers { get; set; }
        public string Following { get; set; }
        public string Albums { get; set; }
        public string Playlists { get; set; }
        public string Blocks { get; set; }
        public string Favourites { get; set; }
        public string RecentlyPlayed { get; set; }
        public string Liked { get; set; }
        public string Activities { get; set; }
        public string Latestsongs { get; set; }
        public string TopSongs { get; set; }
        public string Store { get; set; }
        public string Stations { get; set; }
        public string Events { get; set; }
    }

    [Table("AlbumDataTb")]
    public class AlbumDataTb : DataAlbumsObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdAlbumData { get; set; }
        public string Publisher { get; set; }
        public string Songs { get; set; }
        public string UserData { get; set; }
    }

    /// <summary>
    /// Adds only the key to the genre fields.
    /// </summary>
    [Table("GenresCategoriesTb")]
    public class GenresCategoriesTb : GenresObject.DataGenres
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdGenresCategories { get; set; } 
    } 

    [Table("MyPlaylistTb")]
    public class MyPlaylistTb : PlaylistDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdMyPlaylist { get; set; }
        public string Publisher { get; set; }
    }

    [Table("RecentlyPlayedTb")]
    public class RecentlyPlayedTb : SoundDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdRecentlyPlayed { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }

    [Table("FavoriteTb")]
    public class FavoriteTb : SoundDataObject
    {
        [PrimaryKey, AutoIncrement]
        public int AutoIdFavorite { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }
}
