using System.IO;
using System.Threading.Tasks;
using DeepSoundClient;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class StartTests
{
    [Fact]
    public async Task StartRestoresTheStoredLogin()
    {
        TestEnvironment.InitializeClient();
        var (_, respond) = await RequestsAsync.Auth.LoginAsync("demo", "demo1234");
        var login = Assert.IsType<LoginObject>(respond);

        // App_OnStartup's order: cache folders, tables, then the stored login. SetMappers comes
        // between the first two but can't run here: AutoMapper reads the WPF types of
        // SongDataClass's members.
        IMethods.CreateCachedFolders();
        var db = new SqLiteDatabase();
        db.CheckTablesStatus();
        db.Insert_To_LoginTable(new LoginDataTb { AccessToken = login.AccessToken, UserData = JsonConvert.SerializeObject(login.Data), Username = login.Data.Username });
        Current.AccessToken = null;

        var stored = db.Get_From_LoginTable();

        Assert.True(Directory.Exists(IMethods.CacheAudioFolder));
        Assert.Equal(login.AccessToken, Current.AccessToken);
        Assert.Equal("demo", stored.Username);
        var (status, _) = await Current.GetOptionsAsync();
        Assert.Equal(200, status);
    }
}
