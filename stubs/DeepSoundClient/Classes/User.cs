// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;

namespace DeepSoundClient.Classes.User
{
    public class GenresObject
    {
        public List<DataGenres> Data { get; set; }

        public class DataGenres
        {
            public int Id { get; set; }
            public string CateogryName { get; set; }
            public string Time { get; set; }
            public string Color { get; set; }
            public string BackgroundThumb { get; set; }
            public string Tracks { get; set; }
        }
    }

    public class ProfileObject
    {
        public DataProfile Data { get; set; }

        public class DataProfile
        {
            public List<List<DataAlbumsObject>> Albums { get; set; }
            public List<List<SoundDataObject>> Latestsongs { get; set; }
            public List<List<PlaylistDataObject>> Playlists { get; set; }
        }
    }

    public class GetSoundObject
    {
        public DataClass Data { get; set; }

        public class DataClass
        {
            public List<SoundDataObject> SoundList { get; set; }
        }
    }

    public class GetUserObject
    {
        public DataClass Data { get; set; }

        public class DataClass
        {
            public List<UserDataObject> UserList { get; set; }
        }
    }

    public class GetFeedObject
    {
        public List<ActivityDataObject> Data { get; set; }
    }
}
