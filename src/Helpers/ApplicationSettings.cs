using System;
using System.IO;

namespace DeepSoundDesktop.Helpers;

/// <summary>
/// User settings kept in a file, so that they last across starts.
/// </summary>
public static class ApplicationSettings
{
    private static readonly string WalkTroughFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSettings.ApplicationName, "ShowWalkTroughSlides");

    /// <summary>
    /// True until the walkthrough has been finished once.
    /// </summary>
    public static bool GetShowWalkTroughSlidesSettings()
    {
        return !File.Exists(WalkTroughFile) || bool.Parse(File.ReadAllText(WalkTroughFile));
    }

    public static void SaveShowWalkTroughSlidesSettings(bool show)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(WalkTroughFile));
        File.WriteAllText(WalkTroughFile, show.ToString());
    }
}
