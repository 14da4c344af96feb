// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Comments;

namespace DeepSoundClient.Classes.Global
{
    public class SoundDataObject
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public string AudioId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public string Thumbnail { get; set; }
        public long Availability { get; set; }
        public long AgeRestriction { get; set; }
        public string Time { get; set; }
        public string Views { get; set; }
        public long ArtistId { get; set; }
        public string AlbumId { get; set; }
        public string SortOrder { get; set; }
        public double Price { get; set; }
        public string DemoDuration { get; set; }
        public string AudioLocation { get; set; }
        public string DemoTrack { get; set; }
        public long CategoryId { get; set; }
        public string Registered { get; set; }
        public string Size { get; set; }
        public string DarkWave { get; set; }
        public string LightWave { get; set; }
        public string Shares { get; set; }
        public string Spotlight { get; set; }
        public string Ffmpeg { get; set; }
        public string Lyrics { get; set; }
        public long AllowDownloads { get; set; }
        public string Duration { get; set; }
        public string IsReported { get; set; }
        public string YoutubeUrl { get; set; }
        public string ItunesAffiliateUrl { get; set; }
        public string ThumbnailOriginal { get; set; }
        public string AudioLocationOriginal { get; set; }
        public UserDataObject Publisher { get; set; }
        public string OrgDescription { get; set; }
        public string TimeFormatted { get; set; }
        public string TagsDefault { get; set; }
        public List<string> TagsArray { get; set; }
        public List<string> TagsFiltered { get; set; }
        public string Url { get; set; }
        public string CategoryName { get; set; }
        public string SecureUrl { get; set; }
        public SongArray SongArray { get; set; }
        public string ItunesToken { get; set; }
        public string CountLikes { get; set; }
        public string CountViews { get; set; }
        public string CountShares { get; set; }
        public string CountComment { get; set; }
        public string CountFavorite { get; set; }
        public bool? IsDisLiked { get; set; }
        public bool? IsOwner { get; set; }
        public bool? IsLiked { get; set; }
        public bool? IsFavoriated { get; set; }
        public bool? CanListen { get; set; }
        public string AlbumName { get; set; }
        public string ItunesTokenUrl { get; set; }
        public string DeezerUrl { get; set; }
        public List<CommentsDataObject> Comments { get; set; }
        public string CountDislikes { get; set; }
        public bool? IsPurchased { get; set; }
        public string Src { get; set; }
        public string DisplayEmbed { get; set; }
        public bool? IsPlay { get; set; }
    }

    public class UserDataObject
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string IpAddress { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }
        public string EmailCode { get; set; }
        public string Language { get; set; }
        public string Avatar { get; set; }
        public string Cover { get; set; }
        public string Src { get; set; }
        public long CountryId { get; set; }
        public string Age { get; set; }
        public string About { get; set; }
        public string Google { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Instagram { get; set; }
        public string Website { get; set; }
        public string Active { get; set; }
        public long Admin { get; set; }
        public string Verified { get; set; }
        public string LastActive { get; set; }
        public string Registered { get; set; }
        public string Uploads { get; set; }
        public string Wallet { get; set; }
        public string Balance { get; set; }
        public string Artist { get; set; }
        public long IsPro { get; set; }
        public string ProTime { get; set; }
        public string LastFollowId { get; set; }
        public string OrAvatar { get; set; }
        public string OrCover { get; set; }
        public string Url { get; set; }
        public string AboutDecoded { get; set; }
        public string NameV { get; set; }
        public string CountryName { get; set; }
        public string GenderText { get; set; }
        public string IsFollowing { get; set; }
        public string IsBloked { get; set; }
    }

    public class ActivityDataObject
    {
        public long AId { get; set; }
        public string ActivityText { get; set; }
        public string ActivityTime { get; set; }
        public string ActivityTimeFormatted { get; set; }
        public string Album { get; set; }
        public string AlbumText { get; set; }
        public bool? IsSongOwner { get; set; }
        public string SAudioId { get; set; }
        public string SCategory { get; set; }
        public string SDuration { get; set; }
        public long SId { get; set; }
        public string SName { get; set; }
        public string SPrice { get; set; }
        public string SThumbnail { get; set; }
        public string STime { get; set; }
        public string SUrl { get; set; }
        public SoundDataObject TrackData { get; set; }
        public UserDataObject UserData { get; set; }
    }

    public class SongArray
    {
    }

    public class ErrorObject
    {
        public string Error { get; set; }

        public override string ToString() => Error;
    }
}
