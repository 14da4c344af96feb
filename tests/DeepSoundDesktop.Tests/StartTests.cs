/*
 * Runs the start-up and sign-in steps against the local sample site without opening a window. Each
 * test signs in or initializes the client through TestEnvironment. The tests check that a stored
 * login row restores the access token, that a wrong password returns the site's 400 error, that
 * logging out removes the login row and ends the session, and that site options reach both the
 * in-memory settings and the options table.
 */
using System.IO;
using System.Threading.Tasks;
using DeepSoundClient;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;
using Xunit;

namespace DeepSoundDesktop.Tests;

/// <summary>Start and sign-in: the parts that run without a window.</summary>
public class StartTests
{
    [Fact]
    public async Task StartRestoresTheStoredLogin()
    {
        var login = await TestEnvironment.SignInAsync();

        // App_OnStartup's order: cache folders, tables, then the stored login. SetMappers comes
        // between the first two but can't run here: AutoMapper reads the WPF types of
        // SongDataClass's members.
        IMethods.CreateCachedFolders();
        var db = TestEnvironment.Database();
        // "Keep me signed in" stores the login row as the sign-in form does.
        db.Insert_To_LoginTable(new LoginDataTb { AccessToken = login.AccessToken, UserData = JsonConvert.SerializeObject(login.Data), Username = login.Data.Username });
        // Clearing the token first means the assert below can pass only if reading the login row
        // sets Current.AccessToken again.
        Current.AccessToken = null;

        var stored = db.Get_From_LoginTable();

        Assert.True(Directory.Exists(IMethods.CacheAudioFolder));
        Assert.Equal(login.AccessToken, Current.AccessToken);
        Assert.Equal("demo", JsonConvert.DeserializeObject<UserDataObject>(stored.UserData).Username);
        // A request made with the restored token gets status 200.
        var (status, _) = await Current.GetOptionsAsync();
        Assert.Equal(200, status);
    }

    [Fact]
    public async Task WrongPasswordGivesTheSitesError()
    {
        TestEnvironment.InitializeClient();

        var (status, respond) = await RequestsAsync.Auth.LoginAsync("demo", "wrong");

        Assert.Equal(400, status);
        Assert.False(string.IsNullOrEmpty(Assert.IsType<ErrorObject>(respond).Error));
    }

    [Fact]
    public async Task LogoutDropsTheLocalDataAndEndsTheSession()
    {
        var login = await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();
        db.Insert_To_LoginTable(new LoginDataTb { AccessToken = login.AccessToken, UserData = JsonConvert.SerializeObject(login.Data) });

        await TestEnvironment.ApiHelper().LogoutUserAsync();

        Assert.Null(TestEnvironment.Database().Get_From_LoginTable());
        var (status, _) = await Current.GetOptionsAsync();
        // With the session ended on the site, the same options request now fails with 400.
        Assert.Equal(400, status);
    }

    [Fact]
    public async Task SiteOptionsAreKeptInMemoryAndInTheTable()
    {
        await TestEnvironment.SignInAsync();
        var db = TestEnvironment.Database();

        await TestEnvironment.ApiHelper().GetOptions_Async();

        Assert.Equal("$", Helpers.Utils.ListUtils.SettingsSiteList.CurrencySymbol);
        var stored = db.Get_From_OptionsTable();
        Assert.Equal("on", stored.FfmpegSystem);
        Assert.Equal(("A local sample music site", "http://localhost:8080/themes/default"), (stored.Description, stored.ThemeUrl));
    }
}
