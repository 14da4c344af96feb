// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Global;

namespace DeepSoundClient.Classes.Albums
{
    public class DataAlbumsObject
    {
        public long Id { get; set; }
        public string AlbumId { get; set; }
        public long UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public long CategoryId { get; set; }
        public string Thumbnail { get; set; }
        public string Time { get; set; }
        public string Registered { get; set; }
        public double Price { get; set; }
        public string Purchases { get; set; }
        public string Views { get; set; }
        public string ThumbnailOriginal { get; set; }
        public UserDataObject Publisher { get; set; }
        public string Url { get; set; }
        public string TimeFormatted { get; set; }
        public string CategoryName { get; set; }
        public List<SoundDataObject> Songs { get; set; }
        public string CountSongs { get; set; }
        public string SongsCount { get; set; }
        public bool? IsPurchased { get; set; }
        public bool? IsOwner { get; set; }
        public long IsTopAlbum { get; set; }
        public UserDataObject UserData { get; set; }
    }

    public class GetAlbumSongsObject
    {
        public List<SoundDataObject> Songs { get; set; }
    }

    public class SubmitAlbumObject
    {
        public string AlbumId { get; set; }
    }
}
