// Stand-in for the music site's API client: the data classes the app reads.
using System.Collections.Generic;
using DeepSoundClient.Classes.Global;

namespace DeepSoundClient.Classes.Auth
{
    public class LoginObject
    {
        public string AccessToken { get; set; }
        public UserDataObject Data { get; set; }
    }

    public class RegisterObject
    {
        public string AccessToken { get; set; }
        public UserDataObject Data { get; set; }
    }
}
