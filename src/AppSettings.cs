namespace DeepSoundDesktop;

/// <summary>
/// App-wide settings; readonly fields are fixed at build time, while the others can change at
/// runtime.
/// </summary>
public static class AppSettings 
{
    // This value is required from you to decrypt the encrypted data in the login form
    public static readonly string TripleDesAppServiceProvider = "YOUR_TRIPLE_DES_APP_SERVICE_PROVIDER_KEY";

    // --- Update from backend files (api,functions,config file)
    public static string Version = "1.4";
    /// <summary>
    /// DatabaseName is used as the prefix for the local SQLite file name.
    /// </summary>
    public static readonly string ApplicationName = "DalvoLin";
    public static readonly string DatabaseName = "sql_music_white_";

    /// <summary>
    /// This is set during startup from the chosen language, before any window is created.
    /// </summary>
    public static bool FlowDirectionRightToLeft = false;
    /// <summary>
    /// Used only when no language is saved in SettingsAppTb.
    /// </summary>
    public static string LangResources = "eu"; // Default language lang
    public static string MainColor = "#de0000"; // Main Color

    // Just set value => true or false , default is true
    public static readonly bool SetApisReportMode = true; 

    // Security Web Exception in App.cs 
    public static readonly bool WebExceptionSecurity = true;

    // Image Optimizer & Caching
    public static readonly bool ImageOptimizerCachingSystem = true;

    // Record Optimizer & Caching 
    public static readonly bool SongCachingSystem = true;

    /// <summary>
    /// These upload and import switches are properties, so they can be changed at runtime.
    /// </summary>
    public static bool ShowButtonUploadSingleSong { get; set; } = true;

    public static bool ShowButtonUploadAlbum { get; set; } = true;
    public static bool ShowButtonImportSong { get; set; } = true;

    // Image Optimizer
    public static int CachedImageQuality = 70;

    // if is true showing UC_InAppPurchase else showing UC_BuyPro in Upgrade Window
    public static readonly bool ShowNormalPurchaseDialog = true;

    /// <summary>
    /// Whether text is shown with spacing; it cannot be changed at runtime.
    /// </summary>
    public static readonly bool ShowTextWithSpace = false;
}
