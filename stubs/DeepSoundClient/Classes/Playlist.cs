// Stand-in for the music site's API client: the data classes the app reads.
using System;
using System.Collections.Generic;
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Playlist
{
    public class PlaylistDataObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public long UserId { get; set; }
        public long Privacy { get; set; }
        public string Url { get; set; }
        public string Thumbnail { get; set; }
        public string Time { get; set; }
        public string Uid { get; set; }
        public string ThumbnailReady { get; set; }
        public string PrivacyText { get; set; }
        public string Songs { get; set; }
        public bool? IsOwner { get; set; }
        public PublisherUnion? Publisher { get; set; }
    }

    /// <summary>The playlist's owner; a plain user converts to it, and it is written as that user.</summary>
    [JsonConverter(typeof(PublisherUnionConverter))]
    public struct PublisherUnion
    {
        public UserDataObject PublisherClass;

        public static implicit operator PublisherUnion?(UserDataObject publisher) => publisher == null ? null : new PublisherUnion { PublisherClass = publisher };
    }

    internal class PublisherUnionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(PublisherUnion) || objectType == typeof(PublisherUnion?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var publisher = serializer.Deserialize<UserDataObject>(reader);
            return publisher == null ? null : new PublisherUnion { PublisherClass = publisher };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((PublisherUnion)value).PublisherClass);
        }
    }

    public class PlaylistObject
    {
        public List<PlaylistDataObject> Playlist { get; set; }
    }

    public class PlaylistSongsObject
    {
        public List<SoundDataObject> Songs { get; set; }
    }
}
