/*
 * Lets the user open the current song's address from a window sized to and centered on the main
 * window. It follows the video popup's sizing rules but has no video and no playback step. Closing
 * restores the main window and leaves the current song as it is. SetDynamic re-syncs owner, size
 * and visibility when the window is reused.
 */
using System;
using System.Diagnostics;
using System.Windows;
using DeepSoundDesktop.Functions;

namespace DeepSoundDesktop.Forms;

public partial class PurchasePaidSongPopoutWindow
{
    private readonly MainWindow MainContext;
    public PurchasePaidSongPopoutWindow(MainWindow main)
    {
        InitializeComponent();

        MainContext = main;

        Owner = MainContext;

        WindowStartupLocation = WindowStartupLocation.CenterOwner;


        // A minimized main window gives no size to copy, so the popup starts hidden.
        if (MainContext.WindowState == WindowState.Normal || MainContext.WindowState == WindowState.Maximized)
        {
            Height = MainContext.Height;
            Width = MainContext.Width;
        }
        else
        {
            Visibility = Visibility.Hidden;
        }
    }

    private void BtnPurchase_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var uri = MainContext.AudioPlayer.GetCurrentSongUri();
            // A null or empty address does nothing; otherwise the shell opens it with the system's
            // default handler.
            if (!string.IsNullOrEmpty(uri))
            {
                var openPageProcess = new Process
                {
                    StartInfo = new ProcessStartInfo(uri)
                    {
                        UseShellExecute = true
                    }
                };
                openPageProcess.Start();
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            CloseFun();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void CloseFun()
    {
        try
        {
            Close();

            // No NextSong call follows, so playback stays on the current song.
            MainContext.Visibility = Visibility.Visible;
            MainContext.Show();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    public void SetDynamic()
    {
        try
        {
            Owner = MainContext;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // When the main window is minimized, this popup is hidden and minimized too; otherwise
            // it copies the size and becomes visible.
            if (MainContext.WindowState == WindowState.Normal || MainContext.WindowState == WindowState.Maximized)
            {
                Height = MainContext.Height;
                Width = MainContext.Width;
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Hidden;
                WindowState = WindowState.Minimized;
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }
}
