/*
 * Plays a bundled video in a window sized to and centered on the main window, and lets the user
 * open the current song's address or dismiss the window. The video is written once from an
 * embedded resource into the cache folder and then loaded from that file. Play starts the video
 * and hooks its end, so both video end and the close button run CloseFun. CloseFun closes this
 * window, shows the main window again and advances the player to the next song. SetDynamic
 * re-applies owner, size and visibility from the main window's current state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Properties;

namespace DeepSoundDesktop.Forms
{
    public partial class PaidSongPopOutWindow
    {
        /// <summary>
        /// Owning main window: its size and state drive this popup's size and visibility, and its
        /// AudioPlayer supplies the song address and the next-song step.
        /// </summary>
        private readonly MainWindow MainContext;
        public PaidSongPopOutWindow(MainWindow main)
        {
            try
            {
                InitializeComponent();
                MainContext = main;

                Owner = MainContext;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // A minimized main window gives no size worth copying, so the popup starts hidden
                // instead.
                if (MainContext.WindowState == WindowState.Normal || MainContext.WindowState == WindowState.Maximized)
                {
                    Height = MainContext.Height;
                    Width = MainContext.Width;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }

                SetVideo();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void SetVideo()
        {
            try
            {
                // Plain string concatenation, so the cache folder value must end with a separator
                // for the file to land inside it.
                var fileName = IMethods.CacheVideoFolder + "video.wmv";

                // Extraction happens only when the file is missing; an existing file is reused as
                // is.
                if (!File.Exists(fileName))
                {
                    using (var stream = new MemoryStream(Properties.Resources.video))
                    {
                        using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }

                BackgroundVideo.Source = new Uri(fileName);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        public void Play()
        {
            try
            {
                BackgroundVideo.Play();
                // The end handler is attached only here, so the popup closes by itself only after
                // Play has been called.
                BackgroundVideo.MediaEnded += BackgroundVideo_MediaEnded;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        public void SetDynamic()
        {
            try
            {
                Owner = MainContext;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Same size rule as the constructor, but this path also makes the popup visible
                // again, or hides and minimizes it when the main window is minimized.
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

        private void BackgroundVideo_MediaEnded(object sender, RoutedEventArgs e)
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
                // The main window is restored after this one closes, and then NextSong runs, so
                // playback moves on whether the video ended or the user closed the popup.
                Close();

                MainContext.Visibility = Visibility.Visible;
                MainContext.Show();

                // play next song
                MainContext.AudioPlayer.NextSong();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnPurchase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var uri = MainContext.AudioPlayer.GetCurrentSongUri();
                // A null or empty address leaves the click with no effect.
                if (!string.IsNullOrEmpty(uri))
                {
                    // UseShellExecute lets the operating system open the address with its default
                    // handler, such as a browser for a web link.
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
    }
}
