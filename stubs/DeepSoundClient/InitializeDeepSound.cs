// Stand-in for the music site's API client: its set-up and session state.
using System.Threading.Tasks;

namespace DeepSoundClient
{
    public static class InitializeDeepSound
    {
        public static string WebsiteUrl => SiteStore.Site?.WebsiteUrl;

        /// <summary>
        /// Loads the site store once; later calls keep the loaded site and the signed-in token.
        /// The key is taken as given.
        /// </summary>
        public static void Initialize(string tripleDesAppServiceProvider, string PackageName, bool AvoidNotVerifiedSslPeer, bool AddDebuggingLogs)
        {
            SiteStore.Load(PackageName);
        }
    }

    public static class Current
    {
        /// <summary>The token of the signed-in user; every request that acts as "me" reads it.</summary>
        public static string AccessToken { get; set; }

        public static Task<(int apiStatus, object respond)> GetOptionsAsync()
        {
            return SiteStore.RunAsMe((site, me) => (200, new Classes.Common.OptionsObject { DataOptions = SiteStore.Clone(site.Options) }));
        }
    }
}
