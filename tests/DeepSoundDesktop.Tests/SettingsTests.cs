/*
 * Checks two settings actions: switching the interface language changes the resource texts and is
 * stored in the settings table, and clearing the cache removes the files while keeping the
 * folders.
 */
using System.IO;
using System.Resources;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite.DataTables;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class SettingsTests
{
    [Fact]
    public void ChangingTheLanguageSwitchesTheTextsAndIsSaved()
    {
        var db = TestEnvironment.Database();
        var resources = new ResourceManager("DeepSoundDesktop.Language.LocalResource", typeof(LocalResource).Assembly);
        try
        {
            IMethods.ChangeLanguage("ar");
            db.InsertOrUpdateSettingsApp(new SettingsAppTb { LangResources = AppSettings.LangResources });

            Assert.Equal("تشغيل", LocalResource.btn_Play);
            Assert.Equal("حفظ", resources.GetString("lblSave"));
            Assert.Equal("ar", db.GetSettingsApp().LangResources);
        }
        finally
        {
            // Switching back in finally keeps the Arabic texts from leaking into other tests, even
            // when an assert fails.
            IMethods.ChangeLanguage("en-US");
        }
        Assert.Equal("Play", LocalResource.btn_Play);
    }

    [Fact]
    public void ClearingTheCacheEmptiesItsFolders()
    {
        IMethods.CreateCachedFolders();
        // The file name is appended to CacheAudioFolder directly, so the test relies on that path
        // ending with a separator.
        var cached = IMethods.CacheAudioFolder + "track.wav";
        File.WriteAllText(cached, "sound");

        IMethods.DeleteCacheFolders(true);

        Assert.False(File.Exists(cached));
        Assert.True(Directory.Exists(IMethods.CacheAudioFolder));
    }
}
