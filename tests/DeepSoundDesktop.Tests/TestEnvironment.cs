using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DeepSoundClient;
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
}
