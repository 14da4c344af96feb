/*
 * Steps through a three-page walkthrough shown in a frame. The static Numberpage records which
 * page was last loaded, and the right button's icon marks the final step. Forward clicks load
 * Page1, Page2 and Page3 in turn, and on Page3 the icon becomes a check. The next forward click
 * saves the setting that turns the walkthrough off, closes this window and shows the main window.
 * Losing focus makes the window topmost.
 */
using System;
using System.Threading;
using System.Windows;
using DeepSoundDesktop.Forms.Pages;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;

namespace DeepSoundDesktop.Forms
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Window
    {
        private readonly MainWindow MainContext;
        /// <summary>
        /// Static, so the value outlives this window and is shared by every WelcomePage instance;
        /// it starts at 0 and goes up to 3.
        /// </summary>
        public static int Numberpage;
        public WelcomePage(MainWindow main)
        {
            try
            {
                InitializeComponent();
                MainContext = main;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void LeftButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Going back lowers the counter and restores the arrow icon, so the finish step is
                // no longer armed.
                if (FrameNavigator.CanGoBack)
                {
                    Numberpage = Numberpage - 1;
                    FrameNavigator.GoBack();
                    RightButtonIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.ArrowRight;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void RightButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RightButtonIcon.Kind == MaterialDesignThemes.Wpf.PackIconKind.Check)
                {
                    ApplicationSettings.SaveShowWalkthroughSlidesSettings(false);
                    Close();
                    // Blocks the calling thread for two seconds between closing this window and
                    // showing the main one.
                    Thread.Sleep(2000);
                    MainContext.Show();
                }

                // From 0, the first click loads Page1 and sets 1, the second loads Page2 and sets
                // 2, and the third loads Page3 and sets 3. After that, none of these branches
                // match, so the finishing click loads no page.
                if (Numberpage == 0)
                {
                    FrameNavigator.Content = new Page1();
                    Numberpage = 1;
                }
                else if (Numberpage == 1)
                {
                    FrameNavigator.Content = new Page2();
                    Numberpage = 2;
                }
                else if (Numberpage == 2)
                {
                    FrameNavigator.Content = new Page3();
                    Numberpage = 3;
                    RightButtonIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Check;
                }
            }

            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // Setting Topmost when focus is lost keeps the walkthrough above other windows
                // while it is open.
                var window = (Window)sender;
                window.Topmost = true;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
        private void WelcomePage_OnDeactivated(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    var window = (Window)sender;
                    window.Topmost = true;
                }
                catch (Exception exception)
                {
                    IMethods.DisplayReportResultTrack(exception);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
