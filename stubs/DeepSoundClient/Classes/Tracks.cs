// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Global;

namespace DeepSoundClient.Classes.Tracks
{
    public class GetTracksByGenresObject
    {
        public TracksClass Tracks { get; set; }

        public class TracksClass
        {
            public DataUnion Data { get; set; }
        }

        /// <summary>The tracks come either as a list or keyed by id.</summary>
        public struct DataUnion
        {
            public List<SoundDataObject> AnythingArray;
            public Dictionary<string, SoundDataObject> SoundList;
        }
    }

    public class EditTrackObject
    {
        public SoundDataObject Data { get; set; }
    }

    public class UploadThumbnailObject
    {
        public string Thumbnail { get; set; }
    }

    public class UploadTrackObject
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }

    public class SubmitTrackObject
    {
        public string AudioId { get; set; }
        public string SongLocation { get; set; }
        public SoundDataObject TrackData { get; set; }
    }
}
