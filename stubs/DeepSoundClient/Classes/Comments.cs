// Stand-in for the music site's API client: the data classes the app reads.
namespace DeepSoundClient.Classes.Comments
{
    public class CommentsDataObject
    {
        public long Id { get; set; }
        public string Value { get; set; }
    }
}
