/*
 * Shows and changes app settings: the interface language, kept in the SQLite settings row, and the
 * size of the application data folder, with a button that clears the caches. The constructor
 * preselects the saved language and sums the folder size, which SizeSuffix formats. Choosing
 * another language applies it, saves it, starts the executable again and shuts this instance down.
 * Clearing the cache releases the player, deletes the cache folders and restarts the app. Failures
 * in these steps are reported through DisplayReportResultTrack rather than thrown.
 */
#region

using DeepSoundDesktop.Functions;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;

#endregion

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Settings
{
    /// <summary>
    /// Indexed by power of 1024: 0 is bytes, 1 is KB, up to 8 for YB.
    /// </summary>
    private readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

    public UC_Settings()
    {
        try
        {
            InitializeComponent();

            SqLiteDatabase dbSqLite = new SqLiteDatabase();
            // With no stored row, a default row stands in.
            var readSetting = dbSqLite.GetSettingsApp() ?? new SettingsAppTb();

            // Only "ar" selects item 1; "en-US", an empty code and any unknown code all fall back
            // to item 0, so the combo's item order must match.
            switch (readSetting.LangResources)
            {
                case "en-US":
                case "":
                    comboLanguage.SelectedIndex = 0;
                    break;
                case "ar":
                    comboLanguage.SelectedIndex = 1;
                    break;
                default:
                    comboLanguage.SelectedIndex = 0;
                    break;
            }

            // The data folder is named after AppSettings.ApplicationName, inside the roaming
            // application data folder.
            string myAppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + AppSettings.ApplicationName;

            txtSizeFolder.Text = SizeSuffix(GetDirectorySize(myAppDataFolder));
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void ComboLanguage_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Only a choice the user makes counts: the constructor's selection comes before the
            // control is loaded.
            if (!IsLoaded)
                return;

            //get Code Language From XAML
            var langCode = (comboLanguage.SelectedValue as ComboBoxItem)?.Tag as string;
            // Items without a string Tag are ignored.
            if (langCode == null)
                return;

            //run Function Change Language
            IMethods.ChangeLanguage(langCode);

            //save data
            SqLiteDatabase dbSqLite = new SqLiteDatabase();
            var readSetting = dbSqLite.GetSettingsApp() ?? new SettingsAppTb();
            // The chained assignment updates the running AppSettings and the stored row together.
            readSetting.LangResources = AppSettings.LangResources = langCode;
            dbSqLite.InsertOrUpdateSettingsApp(readSetting);

            //Code to automatically restart application
            var curPath = Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe");
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = curPath,
                    CreateNoWindow = true
                }
            };
            proc.Start();
            // This instance ends only after the new process has been started.
            Application.Current.Shutdown();
        }
        catch (Exception exception) 
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void BtnDeleteCache_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The player lets go of the track's file, which may be in the cache, first. The cache
            // is cleared before the restart so the new instance starts without it.
            (Window.GetWindow(this) as MainWindow)?.AudioPlayer.Dispose();
            IMethods.DeleteCacheFolders(true);

            // Restart launches a new instance, then the WPF application is shut down.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }
        catch (Exception exception) 
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private long GetDirectorySize(string path)
    {
        try
        {
            string[] files = Directory.GetFiles(path, "*.*", System.IO.SearchOption.AllDirectories);
            // Adds up the length of every file in all subfolders. A missing folder or a read error
            // is reported, and the size counts as 0.
            return files.Select(name => new FileInfo(name)).Select(info => info.Length).Sum();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
            return 0;
        }
    }

    private string SizeSuffix(long value, int decimalPlaces = 1)
    {
        if (decimalPlaces < 0)
        {
            throw new ArgumentOutOfRangeException("decimalPlaces");
        }
        if (value < 0)
        {
            // A negative size is formatted as its magnitude with a leading minus.
            return "-" + SizeSuffix(-value);
        }
        if (value == 0)
        {
            // Zero is handled apart because Math.Log of 0 gives negative infinity.
            return string.Format("{0:n" + decimalPlaces + "} bytes", 0);
        }

        // The integer part of log base 1024 picks the unit, e.g. 1536 gives mag 1 and 1536 / 1024
        // = 1.5, printed as "1.5 KB".
        var mag = (int)Math.Log(value, 1024);
        var adjustedSize = (decimal)value / (1L << (mag * 10));

        // Moves up one unit when rounding would print four digits. For example, 1048000 bytes
        // gives mag 1 and 1023.44, which rounds to 1023.4 and stays; a value rounding to 1000 or
        // more is divided by 1024 and gets the next suffix.
        if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
        {
            mag += 1;
            adjustedSize /= 1024;
        }

        return string.Format("{0:n" + decimalPlaces + "} {1}", adjustedSize, SizeSuffixes[mag]);
    }
}
