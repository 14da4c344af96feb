using System;
using System.IO;

namespace DeepSoundDesktop.Helpers;

/// <summary>
/// User settings kept in a file, so that they last across starts.
/// </summary>
public static class ApplicationSettings
{
    private static readonly string WalkthroughFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSettings.ApplicationName, "ShowWalkTroughSlides");

    /// <summary>
    /// True until the walkthrough has been finished once.
    /// </summary>
    public static bool GetShowWalkthroughSlidesSettings()
    {
        return !File.Exists(WalkthroughFile) || bool.Parse(File.ReadAllText(WalkthroughFile));
    }

    public static void SaveShowWalkthroughSlidesSettings(bool show)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(WalkthroughFile));
        File.WriteAllText(WalkthroughFile, show.ToString());
    }
}
