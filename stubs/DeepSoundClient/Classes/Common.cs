// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;

namespace DeepSoundClient.Classes.Common
{
    public class DiscoverObject
    {
        public RandomsClass Randoms { get; set; }
        public RecentlyPlayedUnion? RecentlyPlayed { get; set; }
        public NewReleasesUnion? NewReleases { get; set; }

        public class RandomsClass
        {
            public List<SoundDataObject> Recommended { get; set; }
        }

        public struct RecentlyPlayedUnion
        {
            public RecentlyPlayedClass RecentlyPlayedClass;
        }

        public class RecentlyPlayedClass
        {
            public List<SoundDataObject> Data { get; set; }
        }

        public struct NewReleasesUnion
        {
            public NewReleasesClass NewReleasesClass;
        }

        public class NewReleasesClass
        {
            public DataUnion? Data { get; set; }
        }

        public struct DataUnion
        {
            public List<SoundDataObject> AnythingArray;
        }
    }

    public class GetNewMusicObjectList
    {
        public DataNewMusicClass DataNewMusic { get; set; }

        public class DataNewMusicClass
        {
            public List<SoundDataObject> NewReleases { get; set; }
            public List<SoundDataObject> LatestMusic { get; set; }
        }
    }

    public class SearchObject
    {
        public DataClass Data { get; set; }

        public class DataClass
        {
            public SongsUnion? Songs { get; set; }
            public List<DataAlbumsObject> Albums { get; set; }
            public List<UserDataObject> Artist { get; set; }
        }

        /// <summary>The songs come either as a list or keyed by id.</summary>
        public struct SongsUnion
        {
            public List<SoundDataObject> AnythingArray;
            public Dictionary<string, SoundDataObject> NewReleasesDataList;
        }
    }

    /// <summary>The site's price list, for tracks that are sold.</summary>
    public class PriceObject
    {
        public List<DataPrice> Data { get; set; }

        public class DataPrice
        {
            public long Id { get; set; }
            public string Price { get; set; }
        }
    }

    public class GetTrendingObject
    {
        public List<DataAlbumsObject> TopAlbums { get; set; }
        public List<SoundDataObject> TopSongs { get; set; }
    }

    public class ImportTrackObject
    {
        public string Message { get; set; }
        public SoundDataObject Data { get; set; }
    }

    public class OptionsObject
    {
        public Data DataOptions { get; set; }

        public class Data
        {
            public string Name { get; set; }
            public string AjaxUrl { get; set; }
            public string AmazoneS3Key { get; set; }
            public string AmazoneS3SKey { get; set; }
            public string AppsApiKey { get; set; }
            public string CensoredWords { get; set; }
            public string Commission { get; set; }
            public string ConvertSpeed { get; set; }
            public string Currency { get; set; }
            public string DeleteAccount { get; set; }
            public string Description { get; set; }
            public string Email { get; set; }
            public string FacebookAppKey { get; set; }
            public string FbLogin { get; set; }
            public string FfmpegBinaryFile { get; set; }
            public string FfmpegSystem { get; set; }
            public string FtpEndpoint { get; set; }
            public string FtpHost { get; set; }
            public string FtpPassword { get; set; }
            public string FtpPath { get; set; }
            public string FtpPort { get; set; }
            public string FtpUpload { get; set; }
            public string FtpUsername { get; set; }
            public string GoPro { get; set; }
            public string Google { get; set; }
            public string GoogleAppKey { get; set; }
            public string IsOk { get; set; }
            public string Keyword { get; set; }
            public string Language { get; set; }
            public string LastAdminCollection { get; set; }
            public string LastBackup { get; set; }
            public string LastCreatedSitemap { get; set; }
            public string MaxUpload { get; set; }
            public string NightMode { get; set; }
            public string PaypalId { get; set; }
            public string PaypalMode { get; set; }
            public string PaypalSecret { get; set; }
            public string PlusLogin { get; set; }
            public string ProPrice { get; set; }
            public string ProUploadLimit { get; set; }
            public string Recaptcha { get; set; }
            public string RecaptchaKey { get; set; }
            public string Region { get; set; }
            public string S3BucketName { get; set; }
            public string S3Upload { get; set; }
            public string ScriptVersion { get; set; }
            public string SiteUrl { get; set; }
            public string SmtpEncryption { get; set; }
            public string SmtpHost { get; set; }
            public string SmtpOrMail { get; set; }
            public string SmtpPassword { get; set; }
            public string SmtpPort { get; set; }
            public string SmtpUsername { get; set; }
            public string Theme { get; set; }
            public string ThemeUrl { get; set; }
            public string Title { get; set; }
            public string TwLogin { get; set; }
            public string TwitterAppId { get; set; }
            public string TwitterAppKey { get; set; }
            public string UserAds { get; set; }
            public string UserMaxUpload { get; set; }
            public string UserRegistration { get; set; }
            public string UserStatics { get; set; }
            public string Validation { get; set; }
            public string VerificationBadge { get; set; }
            public string WowonderAppId { get; set; }
            public string WowonderAppKey { get; set; }
            public string WowonderDomainUri { get; set; }
            public string WowonderImg { get; set; }
            public string WowonderLogin { get; set; }
            public string ServerKey { get; set; }
            public string AudioStatics { get; set; }
            public string AutoFriendUsers { get; set; }
            public string FacebookUrl { get; set; }
            public string GoogleUrl { get; set; }
            public string CurrencySymbol { get; set; }
            public string MaintenanceMode { get; set; }
            public string TwitterUrl { get; set; }
            public string WavesColor { get; set; }
        }
    }
}
