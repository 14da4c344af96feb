/*
 * Hosts a single content area that shows one page per navigation tab, plus a player bar wired to
 * an AudioPlayer, the signed-in user's profile strip and a rule that keeps a maximized window
 * inside the monitor's work area. Each tab button creates its root page on first use and keeps a
 * list that acts as a page stack, where the last entry is the page on screen. UC_Append pushes
 * onto that stack, UC_RemoveAppended pops it, and re-clicking the selected tab trims it back to
 * the root. selectedTabButton ties these together: append and pop act on whichever tab it names,
 * and GainFocus must run after each tab switch to keep it current. Most handlers pass any
 * exception to IMethods.DisplayReportResultTrack instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using DeepSoundClient;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using MaterialDesignThemes.Wpf;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Point = System.Windows.Point;

namespace DeepSoundDesktop.Forms;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>

public partial class MainWindow : Window
{
    /// <summary>
    /// Created at the end of the constructor, after SetUp has run. The transport, slider and mute
    /// handlers all call into it, and Btn_Close_OnClick disposes it before shutting down.
    /// </summary>
    public AudioPlayer AudioPlayer;
    /// <summary>
    /// Set by DisplaySongOnUi for any non-null track, even one without a thumbnail.
    /// BtnFavorite_OnClick does nothing while it is null.
    /// </summary>
    public SoundDataObject CurrentTrack;
    /// <summary>
    /// Only one of the two popout fields is used in a run: AppSettings.ShowNormalPurchaseDialog
    /// decides which kind ShowPaidSongPopOut creates and which one MainWindow_OnStateChanged
    /// updates. Each call replaces the field with a new window.
    /// </summary>
    private PaidSongPopOutWindow PopoutAnimating;
    private PurchasePaidSongPopoutWindow PopoutNormal;
    /// <summary>
    /// Names the tab whose page stack UC_Append, UC_RemoveAppended and UC_GoToFirstTab act on,
    /// matched by the button's Name. SetUp sets it to BtnHome and GainFocus moves it on each tab
    /// click. The settings view doesn't change it, so after settings opens, the tab selected before
    /// still counts as current.
    /// </summary>
    private Button selectedTabButton;

    #region Region UserControl

    /// <summary>
    /// Root page of each tab. It is built the first time its button is clicked (Home, Recently
    /// Played and My Playlists are built in SetUp) and then reused, so returning to a tab shows the
    /// same instance with its state.
    /// </summary>
    public UC_Home _ucHome;
    private UC_Discover _ucDiscover;
    private UC_Music _ucMusic;
    private UC_Genres _ucGenres;
    private UC_Upload _ucUpload;
    private UC_ImportMusic _ImportMusic;
    private UC_MyPlaylists _ucMyPlaylists;
    public UC_RecentlyPlayed _ucRecentlyPlayed;
    private UC_Favourites _ucFavourites;
    private UC_Search _ucSearch;

    #endregion

    /// <summary>
    /// One page stack per tab: index 0 holds the root page and the last entry is the page shown. A
    /// tab's list stays empty until its button is clicked, except Home, which SetUp seeds. Example:
    /// Home holds [home, detail]; switching to Discover and back shows detail, while clicking Home
    /// again while it is selected trims the list to [home].
    /// </summary>
    private readonly List<UserControl> UcHomeList = new List<UserControl>();
    private readonly List<UserControl> UcDiscoverList = new List<UserControl>();
    private readonly List<UserControl> UcMusicList = new List<UserControl>();
    private readonly List<UserControl> UcGenresList = new List<UserControl>();
    private readonly List<UserControl> UcMyPlaylistsList = new List<UserControl>();
    private readonly List<UserControl> UcRecentlyPlayedList = new List<UserControl>();
    public List<UserControl> UcFavouritesList = new List<UserControl>();
    private readonly List<UserControl> UcSearchList = new List<UserControl>();
    private readonly List<UserControl> UcUploadList = new List<UserControl>();
    private readonly List<UserControl> UcImportList = new List<UserControl>();
    /// <summary>
    /// Read once in the constructor from ApplicationSettings; MainWindow_OnLoaded uses it to decide
    /// whether the welcome walkthrough runs before the window is shown.
    /// </summary>
    private readonly bool StartWalkthrough;
    public MainWindow()
    {
        // InitializeComponent must run before SetUp, which uses named elements such as
        // TopUserPanel and Grid_MainContent. AudioPlayer is still null while SetUp and the pages
        // it builds are running. A failure at any step skips every later step, including the
        // import button check.
        try
        {
            InitializeComponent();
            InitializeDeepSound.Initialize(AppSettings.TripleDesAppServiceProvider, System.Reflection.Assembly.GetExecutingAssembly().GetName(true).Name, AppSettings.WebExceptionSecurity,
                AppSettings.SetApisReportMode);
            StartWalkthrough = ApplicationSettings.GetShowWalkthroughSlidesSettings();
            SetUp();
            AudioPlayer = new AudioPlayer(this);
            // With the import feature turned off in AppSettings, the button is collapsed, so
            // BtnImport_OnClick can't be reached through it.
            if (AppSettings.ShowButtonImportSong == false)
                btnImport.Visibility = Visibility.Collapsed;
        }
        catch (Exception exception)
        {
            // A failure is reported but the window still opens, possibly without AudioPlayer or
            // without its first page.
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            WindowState = WindowState.Normal;

            if (StartWalkthrough)
            {
                // The main window stays hidden while the walkthrough runs. ShowDialog blocks here
                // until the welcome page closes, and only then does Show run.
                Hide();

                var welcomePage = new WelcomePage(this);
                welcomePage.Activate();
                welcomePage.ShowDialog();
                // A walkthrough closed before its end shows the main window too; it shows again at
                // the next start, since it wasn't finished.
                Show();
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// Each tab button follows the same pattern. It creates the root page on first use and seeds
    /// the stack with it. It then trims back to the root when this tab is already selected, or
    /// shows the stack's top page otherwise. Finally it marks the button as selected. Nothing
    /// happens if sender isn't a Button.
    /// </summary>
    private void Btn_Home_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucHome == null)
                    _ucHome = new UC_Home(this);

                if (UcHomeList.Count == 0)
                    UcHomeList.Add(_ucHome);

                // selectedTabButton is set in SetUp; if SetUp failed before that point it is null
                // here, and the click ends in the catch.
                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    // Shows the last page reached in this tab, not its root, so navigation inside
                    // a tab survives switching away and back.
                    UC_Change(UcHomeList.Last()); 
                }

                // Must come after the Equals test above: updating selectedTabButton first would
                // make every click look like a re-click of the selected tab.
                GainFocus(button);
            }
            
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    /// <summary>
    /// Same flow as Btn_Home_OnClick, using the Discover root page and stack.
    /// </summary>
    private void Btn_Discover_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucDiscover == null)
                    _ucDiscover = new UC_Discover(this);

                if (UcDiscoverList.Count == 0)
                    UcDiscoverList.Add(_ucDiscover);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcDiscoverList.Last()); 
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Same flow as Btn_Home_OnClick, using the Music root page and stack.
    /// </summary>
    private void Btn_Music_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucMusic == null)
                    _ucMusic = new UC_Music(this);

                if (UcMusicList.Count == 0)
                    UcMusicList.Add(_ucMusic);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcMusicList.Last());
                }
                GainFocus(button); 
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    /// <summary>
    /// Same flow as Btn_Home_OnClick, using the Genres root page and stack.
    /// </summary>
    private void Btn_Genres_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucGenres == null)
                    _ucGenres = new UC_Genres(this);

                if (UcGenresList.Count == 0)
                    UcGenresList.Add(_ucGenres);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcGenresList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// _ucMyPlaylists is already built in SetUp, so the null check below only matters if SetUp
    /// failed. The stack itself is first seeded here.
    /// </summary>
    private void Btn_MyPlaylists_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucMyPlaylists == null)
                    _ucMyPlaylists = new UC_MyPlaylists(this);

                if (UcMyPlaylistsList.Count == 0)
                    UcMyPlaylistsList.Add(_ucMyPlaylists);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcMyPlaylistsList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// _ucRecentlyPlayed is also built in SetUp; as with My Playlists, its stack stays empty until
    /// this first click.
    /// </summary>
    private void Btn_RecentlyPlayed_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucRecentlyPlayed == null)
                    _ucRecentlyPlayed = new UC_RecentlyPlayed(this);

                if (UcRecentlyPlayedList.Count == 0)
                    UcRecentlyPlayedList.Add(_ucRecentlyPlayed);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcRecentlyPlayedList.Last());
                }
                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Same flow as Btn_Home_OnClick. UcFavouritesList is public, and anything pushed onto it from
    /// elsewhere follows the same rule: the root sits at index 0 and the top page is shown.
    /// </summary>
    private void Btn_Favorites_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucFavourites == null)
                    _ucFavourites = new UC_Favourites(this);

                if (UcFavouritesList.Count == 0)
                    UcFavouritesList.Add(_ucFavourites);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcFavouritesList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// Same flow as Btn_Home_OnClick, using the search page and stack.
    /// </summary>
    private void Btn_Search_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucSearch == null)
                    _ucSearch = new UC_Search(this);

                if (UcSearchList.Count == 0)
                    UcSearchList.Add(_ucSearch);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcSearchList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Pressing on the search box opens the search tab exactly as BtnSearch does, with BtnSearch
    /// used in place of the sender. PreviewMouseDown fires before the box takes focus.
    /// </summary>
    private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (_ucSearch == null)
                _ucSearch = new UC_Search(this);

            if (UcSearchList.Count == 0)
                UcSearchList.Add(_ucSearch);

            if (selectedTabButton.Equals(BtnSearch))
                UC_GoToFirstTab(BtnSearch.Name);
            else
            {
                UC_Change(UcSearchList.Last());
            }

            GainFocus(BtnSearch);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Only Enter starts a search. The search page is created if needed but isn't pushed onto
    /// UcSearchList here, and this handler switches no page. Clicking into the box, through
    /// SearchBox_OnPreviewMouseDown, is what brings the search tab up.
    /// </summary>
    private void SearchBox_OnKeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                if (_ucSearch == null)
                    _ucSearch = new UC_Search(this);

                SearchProgressBar.Visibility = Visibility.Visible;

                // The text is copied before the search starts because SearchBox_OnLostFocus clears
                // the box, and the lambda below reads this copy.
                var searchKey = SearchBox.Text;


                // When a connection is found, SearchAsync runs through
                // PollyController.RunRetryPolicyFunction with the two arguments 4 and 4. Offline,
                // no search runs and the progress bar is hidden again at once.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { () => _ucSearch.SearchAsync(searchKey) }, 4, 4);
                else
                    Dispatcher.Invoke(() =>
                    {
                        SearchProgressBar.Visibility = Visibility.Collapsed;
                    });

                // Marks Enter as handled so it doesn't bubble further up the element tree.
                e.Handled = true;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Builds the first pages and shows Home, fills the profile strip, then starts the options
    /// request. The profile block has its own try, so a failure there still lets GetOptions_Async
    /// start.
    /// </summary>
    public void SetUp()
    {
        try
        {
            // The strip stays hidden until every profile field below is filled, so a failure
            // part-way leaves it hidden rather than half-filled.
            TopUserPanel.Visibility = Visibility.Hidden;

            _ucHome = new UC_Home(this);
            UcHomeList.Add(_ucHome);

            _ucRecentlyPlayed = new UC_RecentlyPlayed(this);
            // Recently Played and My Playlists are constructed now, but their stacks stay empty
            // until their buttons are clicked.
            _ucMyPlaylists = new UC_MyPlaylists(this);
             
            // Must be set before any tab click, since every tab handler calls Equals on it.
            selectedTabButton = BtnHome;

            UC_Change(UcHomeList.Last());

            try
            {
                // Dispatcher.Invoke runs the block synchronously; when called from the constructor
                // this is already the UI thread.
                Dispatcher?.Invoke(() =>
                {
                    AvatarofUser.Source = IMethods.GetImageFromCache("Users", UserDetails.Avatar);

                    ProfileUserName.Content = UserDetails.Username;

                    // Either a pro flag equal to 1L or an artist flag of "1" shows the pro label.
                    // Only a user with neither flag gets the regular label.
                    if (UserDetails.IsPro.Equals(1L))
                        UserType.Content = LocalResource.label_ProUser;
                    else if (!string.IsNullOrEmpty(UserDetails.IsArtist) && UserDetails.IsArtist.Equals("1"))
                        UserType.Content = LocalResource.label_ProUser;
                    else
                        UserType.Content = LocalResource.label_RegularUser;

                    TopUserPanel.Visibility = Visibility.Visible;
                });
            }
            catch (Exception exception)
            { 
                IMethods.DisplayReportResultTrack(exception);
            }

            var apiHelper = new ApiHelper(this, Dispatcher);
            // Started without being awaited: SetUp returns while the options request runs, and
            // exceptions raised after its first await don't reach the catch below.
            apiHelper.GetOptions_Async().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// A new UC_Settings is built on each click and stored in no stack, so switching to any tab
    /// discards it.
    /// </summary>
    private void BtnSettings_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            try
            { 
                var settings = new UC_Settings();
                UC_Change(settings);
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
    
    /// <summary>
    /// Logs out on the server only when a connection is found, then restarts the application either
    /// way. If LogoutUserAsync throws, the restart is skipped and the error is reported instead.
    /// </summary>
    private async void BtnLogout_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var apiHelper = new ApiHelper(this, Dispatcher);
            try
            {
                if (IMethods.CheckForInternetConnection())
                {
                    await apiHelper.LogoutUserAsync(); 
                }

                // Restart comes from Windows Forms and starts the application again; the WPF
                // Shutdown that follows ends this application.
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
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
    
    /// <summary>
    /// A search already started isn't affected, because SearchBox_OnKeyUp copied the text before
    /// starting it.
    /// </summary>
    private void SearchBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            SearchBox.Text = "";
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
     
    /// <summary>
    /// Both branches leave exactly one child, the given control. The control taken off the grid is
    /// still held by its tab list, so it keeps its state when it is shown again.
    /// </summary>
    public void UC_Change(UserControl userControl)
    {
        if (Grid_MainContent.Children.Count > 0)
        {
            Grid_MainContent.Children.Clear();
            Grid_MainContent.Children.Add(userControl);
        }
        else
        {
            Grid_MainContent.Children.Add(userControl);
        }
    }
    
    /// <summary>
    /// Trims the named tab's stack to its root page and shows it. Example: [root, a, b] gives
    /// RemoveRange(1, 2), leaving [root]. Names must match the buttons' Name values exactly.
    /// btnUpload and btnImport have no case, so re-clicking those buttons leaves the current page
    /// on screen.
    /// </summary>
    public void UC_GoToFirstTab(string tabName)
    {
        try
        {
            switch (tabName)
            {
                case "BtnHome":
                    if (UcHomeList.Count > 1)
                        UcHomeList.RemoveRange(1, UcHomeList.Count - 1);

                    UC_Change(UcHomeList.First());
                    break;
                case "BtnDiscover":
                    if (UcDiscoverList.Count > 1)
                        UcDiscoverList.RemoveRange(1, UcDiscoverList.Count - 1);

                    UC_Change(UcDiscoverList.First());
                    break;
                case "BtnMusic":
                    if (UcMusicList.Count > 1)
                        UcMusicList.RemoveRange(1, UcMusicList.Count - 1);

                    UC_Change(UcMusicList.First());
                    break;
                case "BtnGenres":
                    if (UcGenresList.Count > 1)
                        UcGenresList.RemoveRange(1, UcGenresList.Count - 1);

                    UC_Change(UcGenresList.First());
                    break;
                case "BtnRecentlyPlayed":
                    if (UcRecentlyPlayedList.Count > 1)
                        UcRecentlyPlayedList.RemoveRange(1, UcRecentlyPlayedList.Count - 1);

                    UC_Change(UcRecentlyPlayedList.First());
                    break;
                case "BtnMyPlaylists":
                    if (UcMyPlaylistsList.Count > 1)
                        UcMyPlaylistsList.RemoveRange(1, UcMyPlaylistsList.Count - 1);

                    UC_Change(UcMyPlaylistsList.First());
                    break;
                case "BtnFavorites":
                    if (UcFavouritesList.Count > 1)
                        UcFavouritesList.RemoveRange(1, UcFavouritesList.Count - 1);

                    UC_Change(UcFavouritesList.First());
                    break;
                case "BtnSearch":
                    if (UcSearchList.Count > 1)
                        UcSearchList.RemoveRange(1, UcSearchList.Count - 1);

                    UC_Change(UcSearchList.First());
                    break;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// Pushes a page onto the stack of the tab that selectedTabButton names, then shows it;
    /// UC_RemoveAppended undoes this. Unlike UC_GoToFirstTab, this method covers Upload and Import.
    /// A name matching no case adds nothing and leaves the screen unchanged.
    /// </summary>
    public void UC_Append(UserControl control)
    {
        try
        {
            switch (selectedTabButton.Name)
            {
                case "BtnHome":
                    UcHomeList.Add(control);
                    UC_Change(UcHomeList.Last());
                    break;
                case "BtnDiscover":
                    UcDiscoverList.Add(control);
                    UC_Change(UcDiscoverList.Last());
                    break;
                case "BtnMusic":
                    UcMusicList.Add(control);
                    UC_Change(UcMusicList.Last());
                    break;
                case "BtnGenres":
                    UcGenresList.Add(control);
                    UC_Change(UcGenresList.Last());
                    break;
                case "BtnRecentlyPlayed":
                    UcRecentlyPlayedList.Add(control);
                    UC_Change(UcRecentlyPlayedList.Last());
                    break;
                case "BtnMyPlaylists":
                    UcMyPlaylistsList.Add(control);
                    UC_Change(UcMyPlaylistsList.Last());
                    break;
                case "BtnFavorites":
                    UcFavouritesList.Add(control);
                    UC_Change(UcFavouritesList.Last());
                    break;
                case "BtnSearch":
                    UcSearchList.Add(control);
                    UC_Change(UcSearchList.Last());
                    break;
                case "btnUpload":
                    UcUploadList.Add(control);
                    UC_Change(UcUploadList.Last());
                    break;
                case "btnImport":
                    UcImportList.Add(control);
                    UC_Change(UcImportList.Last());
                    break;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// Pops the top page of the current tab's stack, whichever page that is, and shows the one
    /// beneath it. Example: [root, a, b] becomes [root, a], and a is shown. With only the root
    /// left, the list empties, Last throws and the catch reports it.
    /// </summary>
    public void UC_RemoveAppended(UserControl control)
    {
        try
        {
            switch (selectedTabButton.Name)
            {
                case "BtnHome":
                    UcHomeList.RemoveAt(UcHomeList.Count - 1);
                    UC_Change(UcHomeList.Last());
                    break;
                case "BtnDiscover":
                    UcDiscoverList.RemoveAt(UcDiscoverList.Count - 1);
                    UC_Change(UcDiscoverList.Last());
                    break;
                case "BtnMusic":
                    UcMusicList.RemoveAt(UcMusicList.Count - 1);
                    UC_Change(UcMusicList.Last());
                    break;
                case "BtnGenres":
                    UcGenresList.RemoveAt(UcGenresList.Count - 1);
                    UC_Change(UcGenresList.Last());
                    break;
                case "BtnRecentlyPlayed":
                    UcRecentlyPlayedList.RemoveAt(UcRecentlyPlayedList.Count - 1);
                    UC_Change(UcRecentlyPlayedList.Last());
                    break;
                case "BtnMyPlaylists":
                    UcMyPlaylistsList.RemoveAt(UcMyPlaylistsList.Count - 1);
                    UC_Change(UcMyPlaylistsList.Last());
                    break;
                case "BtnFavorites":
                    UcFavouritesList.RemoveAt(UcFavouritesList.Count - 1);
                    UC_Change(UcFavouritesList.Last());
                    break;
                case "BtnSearch":
                    UcSearchList.RemoveAt(UcSearchList.Count - 1);
                    UC_Change(UcSearchList.Last());
                    break;
                case "btnUpload":
                    UcUploadList.RemoveAt(UcUploadList.Count - 1);
                    UC_Change(UcUploadList.Last());
                    break;
                case "btnImport":
                    UcImportList.RemoveAt(UcImportList.Count - 1);
                    UC_Change(UcImportList.Last());
                    break;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// Moves the "TabItemSelected" tag from the previous button, which is reset to "TabItem", onto
    /// the new one. If the old button's Tag is null, Equals throws before the assignment, so
    /// selectedTabButton keeps its old value.
    /// </summary>
    private void GainFocus(Button button)
    {
        try
        {
            if (selectedTabButton != null)
                if (selectedTabButton.Tag.Equals("TabItemSelected"))
                    selectedTabButton.Tag = "TabItem";

            selectedTabButton = button;
            selectedTabButton.Tag = "TabItemSelected";
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    /// <summary>
    /// The transport buttons forward straight to AudioPlayer; if the constructor failed before
    /// creating it, each click ends in the catch.
    /// </summary>
    private void Btn_Shuffle_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            AudioPlayer.ShuffleList();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_SkipPrevious_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            AudioPlayer.PreviousSong();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_PlaySong_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            AudioPlayer.TogglePlayPause();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_SkipNext_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            AudioPlayer.NextSong();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_RepeatSong_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                // The flag is flipped first; the icon then takes whatever kind
                // IMethods.SetPackIcon returns for the current icon.
                AudioPlayer.isRepeat = !AudioPlayer.isRepeat;
                if (button.Content is PackIcon packIcon)
                    packIcon.Kind = IMethods.SetPackIcon(packIcon);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);

        }
    }

    /// <summary>
    /// Seeking happens on both drag end and left mouse-up, so dragging the thumb and clicking the
    /// track both move playback. The slider value goes to SetPosition unchanged.
    /// </summary>
    private void Slider_SongProgress_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        try
        {
            var slider = (Slider)sender;
            AudioPlayer.SetPosition(slider.Value);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Slider_SongProgress_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var slider = (Slider)sender;
            AudioPlayer.SetPosition(slider.Value);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Slider_Volume_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        try
        {
            var slider = (Slider)sender;
            // Converts the slider's 0–100 scale to a 0–1 volume: 75 becomes 0.75f and 100 becomes
            // 1f.
            AudioPlayer.SetAudioVolume((float)slider.Value / 100);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Mouse-up is handled as well as drag end, so a click on the volume track also takes effect.
    /// </summary>
    private void Slider_Volume_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var slider = (Slider)sender;
            AudioPlayer.SetAudioVolume((float)slider.Value / 100);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_Mute_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // When HasAudio is true, the player is muted and the slider moves to 0. Otherwise the
            // volume is set to 0.5 with the slider at 50, matching the divide-by-100 rule above.
            // The icon changes only if the button's content is a PackIcon.
            if (AudioPlayer.HasAudio)
            {
                AudioPlayer.SetAudioMute();
                SliderVolume.Value = 0;
            }
            else
            {
                AudioPlayer.SetAudioVolume(0.5f);
                SliderVolume.Value = 50;
            }

            if (sender is Button button && button.Content is PackIcon packIcon)
            {
                packIcon.Kind = IMethods.SetPackIcon(packIcon);

            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Can be called from any thread: the UI work goes through Dispatcher.Invoke, which waits until
    /// it finishes. A null track changes nothing. A track without a thumbnail still becomes
    /// CurrentTrack, but every field on screen, including the favourite button, stays as it was.
    /// </summary>
    public void DisplaySongOnUi(SoundDataObject track)
    {
        try
        {
            if (track != null)
            {
                CurrentTrack = track;

                if (!string.IsNullOrEmpty(track.Thumbnail))
                {
                    Dispatcher.Invoke(() =>
                    {
                        var src = IMethods.GetImageFromCache("Songs", track.Thumbnail);
                        // A reference comparison: the assignment is skipped only when the cache
                        // returns the same object.
                        if (ThumbnailCurrentTrack.ImageSource != src)
                            ThumbnailCurrentTrack.ImageSource = src;

                        if (!string.IsNullOrEmpty(track.Title) && TitleCurrentTrack.Text != track.Title)
                            TitleCurrentTrack.Text = track.Title;

                        // Only the last line of the description is shown: "Recorded live\nEncore"
                        // displays "Encore". A description without line breaks is shown whole.
                        if (!string.IsNullOrEmpty(track.Description) && DescCurrentTrack.Text != track.Description)
                            DescCurrentTrack.Text = track.Description.Split(new[] { "\n" }, StringSplitOptions.None).Last();

                        //Set Favorite Icon
                        btnFavorite.Visibility = Visibility.Visible;

                        // The hex colour marks a favourite track and grey marks the rest;
                        // BtnFavorite_OnClick applies the same pair after a toggle.
                        iconFavorite.Foreground = track.IsFavoriated == true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray);
                    });
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void BtnFavorite_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (CurrentTrack == null)
                return;

            var apiHelper = new ApiHelper(this, Dispatcher);
            // The track is mapped to a separate SongDataClass object for the API, so its new state
            // must be copied back below. If ClassMapper.Mapper is null, data is null and the reads
            // below end in the catch.
            var data = ClassMapper.Mapper?.Map<SongDataClass>(CurrentTrack);
            // Not awaited: the state read next is whatever AddOrRemoveFavoriteTrack set on data
            // before handing back its task.
            apiHelper.AddOrRemoveFavoriteTrack(data).ConfigureAwait(false);
            // The click has flipped the copy's state; the current track and the heart's colour
            // follow it.
            CurrentTrack.IsFavoriated = data.IsFavoriated;
            iconFavorite.Foreground = data.IsFavoriated == true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void BtnAddToPlaylist_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens only when the static playlist list on UC_MyPlaylists has entries; with none,
            // the click does nothing. The form is modeless and owned by this window, so it stays
            // above it.
            if (UC_MyPlaylists._myPlaylists.Count > 0)
            {
                var form = new AddToPlaylistForm(this)
                {
                    ShowInTaskbar = false,
                    Owner = this
                };
                form.Show();
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_Minimize_OnClick(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized; 
    }

    private void Btn_Close_OnClick(object sender, RoutedEventArgs e)
    {
        AudioPlayer.Dispose();
        Application.Current.Shutdown();
    }

    private void Btn_Maximize_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Any state other than Normal, Minimized included, goes back to Normal.
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized; 
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
    
    private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // DragMove lets the window be moved by pressing anywhere on it that doesn't handle the
            // press itself. It throws if the left button is no longer down, and the catch reports
            // that.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            } 
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    #region Full Screen SetState

    /// <summary>
    /// Installs the min/max hook once the HWND exists (SourceInitialized in MainWindow.xaml).
    /// </summary>
    private void MainWindow_OnSourceInitialized(object sender, EventArgs e)
    {
        var handle = new WindowInteropHelper(this).Handle;
        // The hook is installed only when an HwndSource exists for the handle; otherwise the
        // null-conditional call skips it and maximizing keeps the default sizing.
        HwndSource.FromHwnd(handle)?.AddHook(WindowProc);
    }

    private static nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        switch (msg)
        {
            // 0x0024 is WM_GETMINMAXINFO, which Windows sends to ask for the maximized size and
            // position. Marking it handled keeps WPF from processing it further. For every other
            // message, handled stays false, so WPF processes them as usual.
            case 0x0024:
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
                break;
        }

        return 0;
    }

    /// <summary>
    ///     POINT aka POINTAPI
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        /// <summary>
        ///     x coordinate of point.
        /// </summary>
        public int x;

        /// <summary>
        ///     y coordinate of point.
        /// </summary>
        public int y;

        /// <summary>
        ///     Construct a point of coordinates (x,y).
        /// </summary>
        public POINT(int x,
            int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// GetMonitorInfo writes the monitor and work-area rectangles into this object, and
    /// WmGetMinMaxInfo reads rcWork and rcMonitor from it after the call. cbSize has to hold the
    /// structure's size beforehand, and the field initializer sets it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;
    }

    /// <summary>
    ///     The RECT structure defines the coordinates of the upper-left and lower-right corners of a rectangle.
    /// </summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/dd162897(VS.85).aspx" />
    /// <remarks>
    ///     By convention, the right and bottom edges of the rectangle are normally considered exclusive.
    ///     In other words, the pixel whose coordinates are ( right, bottom ) lies immediately outside of the the rectangle.
    ///     For example, when RECT is passed to the FillRect function, the rectangle is filled up to, but not including,
    ///     the right column and bottom row of pixels. This structure is identical to the RECTL structure.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        ///     Specifies the x-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int left;

        /// <summary>
        ///     Specifies the y-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int top;

        /// <summary>
        ///     Specifies the x-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int right;

        /// <summary>
        ///     Specifies the y-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int bottom;

        /// <summary>
        ///     Retrieves the width of the rectangle.
        /// </summary>
        public int Width => Math.Abs(right - left);

        /// <summary>
        ///     Retrieves the height of the rectangle.
        /// </summary>
        public int Height => bottom - top;

        /// <summary>
        ///     Used to store an empty rectangle
        /// </summary>
        public static readonly RECT Empty = new RECT();

        /// <summary>
        ///     x and y are the coordinates of the upper-left corner of the rectangle.
        ///     cx and cy are the width and the height of the rectangle.
        /// </summary>
        /// <param name="left">New value of the left field.</param>
        /// <param name="top">New value of the top field.</param>
        /// <param name="right">New value of the right field.</param>
        /// <param name="bottom">New value of the bottom field.</param>
        public RECT(int left,
            int top,
            int right,
            int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        ///     x and y are the coordinates of the upper-left corner of the rectangle.
        ///     cx and cy are the width and the height of the rectangle.
        /// </summary>
        /// <param name="rcSrc">The rectangle to copy; it's a RECT with integer coordinates.</param>
        public RECT(RECT rcSrc)
        {
            left = rcSrc.left;
            top = rcSrc.top;
            right = rcSrc.right;
            bottom = rcSrc.bottom;
        }

        /// <summary>
        ///     Returns a boolean indicating whether the rectangle has any area.
        /// </summary>
        public bool IsEmpty =>
            // Note semantics are different than Win32's IsRectEmpty() for the case when the rect is malformed (negative area).
            left >= right ||
            top >= bottom;

        public override string ToString()
        {
            // Empty is the default RECT, so any rectangle whose four fields are all zero prints as
            // empty.
            if (this == Empty)
                return "RECT {Empty}";

            return
                "RECT { left : " + left +
                " / top : " + top +
                " / right : " + right +
                " / bottom : " + bottom + " }";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RECT))
                return false;
            return this == (RECT)obj;
        }

        /// <summary>
        ///     Return the HashCode for this struct (not garanteed to be unique)
        /// </summary>
        public override int GetHashCode()
        {
            // Sums the four fields, so (0, 0, 10, 5) and (10, 5, 0, 0) share a hash code; the ==
            // operator still tells them apart.
            return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
        }

        public static bool operator ==(RECT rect1, RECT rect2)
        {
            return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
        }

        public static bool operator !=(RECT rect1, RECT rect2)
        {
            return !(rect1 == rect2);
        }
    }

    /// <summary>
    /// Field order follows the Win32 MINMAXINFO layout, so Marshal.PtrToStructure and
    /// StructureToPtr map it onto the buffer in lParam. Only ptMaxPosition and ptMaxSize are
    /// changed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    /// <summary>
    ///     Get Monitor
    /// </summary>
    /// <param name="hMonitor"></param>
    /// <param name="lpmi"></param>
    /// <returns></returns>
    [DllImport("user32")]
    internal static extern bool GetMonitorInfo(nint hMonitor,
        MONITORINFO lpmi);

    [DllImport("User32")]
    internal static extern nint MonitorFromWindow(nint handle,
        int flags);

    /// <summary>
    /// Restricts the maximized window to the work area of its nearest monitor, which is the monitor
    /// minus the taskbar. The position is the work area's offset from the monitor's corner, and the
    /// size is the work area's extent. Example: a monitor at (0, 0, 1920, 1080) with a 40-pixel
    /// bottom taskbar has work area (0, 0, 1920, 1040), giving position (0, 0) and size 1920 x
    /// 1040. With a 60-pixel left taskbar, work area (60, 0, 1920, 1080) gives position (60, 0) and
    /// size 1860 x 1080.
    /// </summary>
    private static void WmGetMinMaxInfo(nint hwnd,
        nint lParam)
    {
        MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
        // Flag value 2 makes MonitorFromWindow return the monitor nearest the window even when the
        // window lies on none.
        var MONITOR_DEFAULTTONEAREST = 2;
        var monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
        // Without a monitor handle, the structure is written back unchanged and the values Windows
        // supplied stay in effect.
        if (monitor != nint.Zero)
        {
            var monitorInfo = new MONITORINFO();
            GetMonitorInfo(monitor, monitorInfo);
            var rcWorkArea = monitorInfo.rcWork;
            var rcMonitorArea = monitorInfo.rcMonitor;
            mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
            mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
            mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
            mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
        }

        // The changes above exist only in the managed copy until StructureToPtr copies them into
        // the buffer that lParam points to.
        Marshal.StructureToPtr(mmi, lParam, true);
    } 
    #endregion

    /// <summary>
    /// The setting picks the plain dialog or the animated popout. The plain branch returns early,
    /// so each call opens only one window. For the animated kind, Play is called before Show.
    /// </summary>
    public void ShowPaidSongPopOut()
    {
        try
        {
            //normal
            if (AppSettings.ShowNormalPurchaseDialog)
            {
                PopoutNormal = new PurchasePaidSongPopoutWindow(this)
                {
                    Owner = this,
                    ShowInTaskbar = false
                };
                PopoutNormal.Show();
                return;
            }

            PopoutAnimating = new PaidSongPopOutWindow(this)
            {
                ShowInTaskbar = false,
                Owner = this
            };
            PopoutAnimating.Play();
            PopoutAnimating.Show();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Calls SetDynamic on the popout kind the setting selects, and only while that window is
    /// loaded, so it follows the main window's state changes.
    /// </summary>
    private void MainWindow_OnStateChanged(object sender, EventArgs e)
    {
        try
        {
            if (AppSettings.ShowNormalPurchaseDialog)
            { 
                if (PopoutNormal != null && PopoutNormal.IsLoaded)
                {
                    PopoutNormal.SetDynamic();
                }
            }
            else
            {
                if (PopoutAnimating != null && PopoutAnimating.IsLoaded)
                {
                    PopoutAnimating.SetDynamic();
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Follows the tab pattern, but UC_GoToFirstTab has no btnUpload case, so re-clicking the
    /// button while it is selected keeps the current page.
    /// </summary>
    private void BtnUpload_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ucUpload == null)
                    _ucUpload = new UC_Upload(this);

                if (UcUploadList.Count == 0)
                    UcUploadList.Add(_ucUpload);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcUploadList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Same flow as BtnUpload_OnClick, using the import page and UcImportList; re-clicking likewise
    /// keeps the current page.
    /// </summary>
    private void BtnImport_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            { 
                if (_ImportMusic == null)
                    _ImportMusic = new UC_ImportMusic(this);

                if (UcImportList.Count == 0)
                    UcImportList.Add(_ImportMusic);

                if (selectedTabButton.Equals(button))
                    UC_GoToFirstTab(button.Name);
                else
                {
                    UC_Change(UcImportList.Last());
                }

                GainFocus(button);
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
}
