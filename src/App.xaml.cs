/*
 * Startup sets TLS options, initialises the client library and cache folders, and opens the local
 * SQLite store. It then picks the UI language and text direction, trying a saved setting first and
 * falling back to the compiled default. It opens either the main window or the login form,
 * depending on whether a saved login row is returned. The genre and price lists are requested
 * last, without waiting for them. Table setup has to come before the settings and login reads,
 * because both query that store.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Windows;
using DeepSoundClient;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using Newtonsoft.Json;

namespace DeepSoundDesktop;

public partial class App
{
    private void App_OnStartup(object sender, StartupEventArgs e)
    {
        // Any failure during startup is reported here instead of crashing; if it left no window
        // shown, the app shuts down rather than run on unseen.
        try
        {
            //WebExceptionSecurity
            if (AppSettings.WebExceptionSecurity)
            {
                // Force to use the latest security protocol versions(for .Net Framwork 4.7+)
                ServicePointManager.Expect100Continue = true;
                // Limits outgoing HTTPS to TLS 1.2 and 1.3 for the whole process, and does so
                // before the client library is initialised below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }

            //Just Add this line only to your project App_OnStartup
            InitializeDeepSound.Initialize(AppSettings.TripleDesAppServiceProvider, Assembly.GetExecutingAssembly().GetName(true).Name, AppSettings.WebExceptionSecurity, AppSettings.SetApisReportMode);

            //create folders as cachedDirectory
            IMethods.CreateCachedFolders();

            //Mapped all properties between ClassMapper files -> Object
            ClassMapper.SetMappers();
             
            var db = new SqLiteDatabase();
            // Runs before any read below so that the settings and login tables can be queried.
            db.CheckTablesStatus();

            //////////////////// LANGUAGES ///////////////////
            try
            {
                var settingsApp = db.GetSettingsApp();
                // A missing settings row and an empty saved value both fall through to the
                // compiled default.
                if (!string.IsNullOrEmpty(settingsApp?.LangResources))
                {
                    // This is a substring test, so a saved "ar" or "ar-AR" switches the app to
                    // right-to-left.
                    if (settingsApp.LangResources.Contains("ar"))
                        AppSettings.FlowDirectionRightToLeft = true;

                    IMethods.ChangeLanguage(settingsApp.LangResources);
                }
                else
                {
                    if (!string.IsNullOrEmpty(AppSettings.LangResources))
                    {
                        var lang = AppSettings.LangResources;

                        // Only these three exact values turn on right-to-left; the default "eu"
                        // stays left-to-right.
                        switch (lang)
                        {
                            case "ar":
                            case "Arabic":
                            case "ar-AR":
                                AppSettings.FlowDirectionRightToLeft = true;
                                break;
                        }

                        IMethods.ChangeLanguage(lang);
                    }
                }

            }
            catch (Exception exception)
            {
                // A language failure is reported, but startup goes on in the current language.
                IMethods.DisplayReportResultTrack(exception);
            }

            // Every window built from here on takes the language's direction.
            if (AppSettings.FlowDirectionRightToLeft)
                EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler((window, _) => ((Window)window).FlowDirection = FlowDirection.RightToLeft));

            // Get data from sqlite
            var dataUser = db.Get_From_LoginTable();
            if (dataUser != null)
            {
                // The saved token is set on the client before any window exists to send requests.
                DeepSoundClient.Current.AccessToken = dataUser.AccessToken;

                var datajson = JsonConvert.DeserializeObject<UserDataObject>(dataUser.UserData);
                // If the stored text yields no object, the user fields keep their previous values,
                // yet the main window still opens.
                if (datajson != null)
                {
                    UserDetails.UserID = datajson.Id;
                    UserDetails.IsArtist = datajson.Artist;
                    UserDetails.Username = datajson.Username;
                    UserDetails.Avatar = datajson.Avatar;
                    UserDetails.IsPro = datajson.IsPro;
                }


                var mainWindow = new MainWindow();
                // The home control is built with its window and attached before the window is
                // shown.
                mainWindow._ucHome = new Forms.UserControls.UC_Home(mainWindow);
                // Holds the startup thread for 2.5 seconds before the window appears.
                Thread.Sleep(2500);
                mainWindow.Show();
            }
            else
            {
                var login = new LoginForm();
                login.Show();
            }

            //Get Categories list
            _ = ListUtils.LoadGenresList();

            //Get Price list
            _ = ListUtils.LoadPriceList();


        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
            // Application.MainWindow is the first window created, so a main window or login form
            // that is already showing keeps the app running.
            if (MainWindow?.IsVisible != true)
                Shutdown();
        }
    }
}
