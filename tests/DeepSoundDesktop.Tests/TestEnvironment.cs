using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DeepSoundClient;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeepSoundDesktop.Tests;

/// <summary>
/// Keeps the app's database, caches and the stand-in site in a temporary folder: the
/// application-data folder is pointed there before any app code runs.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string AppData = Path.Combine(Path.GetTempPath(), "DeepSoundDesktop.Tests", Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        Environment.SetEnvironmentVariable("APPDATA", AppData);
    }

    /// <summary>The client set-up that the app's start, sign-in form and main window make.</summary>
    public static void InitializeClient()
    {
        InitializeDeepSound.Initialize(AppSettings.TripleDesAppServiceProvider, typeof(AppSettings).Assembly.GetName(true).Name,
            AvoidNotVerifiedSslPeer: AppSettings.WebExceptionSecurity, AddDebuggingLogs: AppSettings.SetApisReportMode);
    }

    /// <summary>The app's database with its tables, as the start leaves it.</summary>
    public static SqLiteDatabase Database()
    {
        var db = new SqLiteDatabase();
        db.CheckTablesStatus();
        return db;
    }

    /// <summary>
    /// The app's ApiHelper without a window: the test host has no WPF to build its dispatcher
    /// from, and the methods tested use neither.
    /// </summary>
    public static ApiHelper ApiHelper()
    {
        return (ApiHelper)RuntimeHelpers.GetUninitializedObject(typeof(ApiHelper));
    }

    /// <summary>Signs the sample user in, as the sign-in form does.</summary>
    public static async Task<LoginObject> SignInAsync()
    {
        InitializeClient();
        var (_, respond) = await RequestsAsync.Auth.LoginAsync("demo", "demo1234");
        var login = (LoginObject)respond;
        Current.AccessToken = login.AccessToken;
        return login;
    }
}
