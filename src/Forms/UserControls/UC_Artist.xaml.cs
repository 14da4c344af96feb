/*
 * Shows an artist's page: a header built from a serialized user record passed to the constructor,
 * and three horizontal lists of albums, latest songs and playlists filled from a profile request.
 * The constructor deserializes the user and starts SetUpArtistPage. That method fills the header
 * on a worker thread through the dispatcher, then runs LoadProfile_API under a retry policy when a
 * connection exists. Each of the three loaders maps the first group of the response into display
 * objects, then either binds a new collection or merges into the one already bound. Item buttons
 * open playlist or album pages or start playback, and other buttons scroll the albums, follow or
 * unfollow, and close the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Artist 
{
    /// <summary>
    /// Host window used to append and remove pages, show the current song and reach the audio
    /// player.
    /// </summary>
    private readonly MainWindow MainContext;
    /// <summary>
    /// The artist shown; its Id keys the profile request, the playback queue name and the follow
    /// request.
    /// </summary>
    private readonly UserDataObject _userData;

    /// <summary>
    /// Each collection is bound as ItemsSource on its first load, and later loads change it in
    /// place so the bound list updates without rebinding.
    /// </summary>
    private ObservableCollection<SongDataClass> _latestSongs = new ObservableCollection<SongDataClass>();
    private ObservableCollection<PlaylistDataClass> _playlists = new ObservableCollection<PlaylistDataClass>();
    private ObservableCollection<AlbumDataClass> _albums = new ObservableCollection<AlbumDataClass>();

    public UC_Artist(MainWindow main, string user)
    {
        try
        {
            // Must run before SetUpArtistPage, because SetUp and the loaders touch named XAML
            // elements.
            InitializeComponent();

            MainContext = main;
            // A null user leaves _userData null. SetUp then skips the header, the profile is not
            // loaded and BtnFollow skips the request.
            if (user != null) _userData = JsonConvert.DeserializeObject<UserDataObject>(user);

            // Not awaited: the async void method returns at its first await, so the constructor
            // finishes before the header or profile is loaded.
            SetUpArtistPage();
        }
        catch (Exception e)
        {
            // Constructor errors are reported rather than thrown, so the page can still be created
            // with some parts unset.
            e.DisplayReportResultTrack();
        }
    }

    #region LayOut

    private async void SetUpArtistPage()
    {
        try
        {
            // SetUp runs on a thread-pool thread, which is why its control access goes through
            // Dispatcher.Invoke; awaiting it means the header is set before the profile request
            // starts.
            await Task.Run(() => { SetUp(); });

            if (IMethods.CheckForInternetConnection())
                PollyController.RunRetryPolicyFunction(new List<Func<Task>> { LoadProfile_API });
            else
                ListLatestMusic.Style = (Style)FindResource("StyleNoConnection");
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private async Task LoadProfile_API()
    {
        // Returns normally with no user, so nothing is requested and no failure reaches the retry
        // policy.
        if (_userData == null) return;

        var (apiStatus, respond) = await RequestsAsync.User.ProfileAsync(_userData.Id.ToString(), "all");
        if (apiStatus == 200)
        {
            // A 200 response of any other type is ignored and the lists stay as they were.
            if (respond is ProfileObject result)
            {
                // Each loader catches its own errors, so a failure in one hides only that section
                // and the others still load.
                LoadAlbumsList(result);
                LoadLatestSongsList(result);
                LoadPlaylists(result);
            }
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Only the first element of profile.Data.Albums is used. Unlike the other two loaders, the
    /// empty case does not return early but falls through to the final item-count check.
    /// </summary>
    private void LoadAlbumsList(ProfileObject profile)
    {
        try
        {
            // A missing or empty first group takes this branch.
            if (!(profile.Data.Albums?.FirstOrDefault()?.Count > 0))
            {
                AlbumsArrows.Visibility = Visibility.Collapsed;
                lblAlbums.Visibility = Visibility.Collapsed;
                ListAlbums.Style = (Style)FindResource("StyleNoContent");
            }
            else
            {
                // Title and description are HTML-decoded before any comparison, and SongCounter
                // joins the count with the localized label, e.g. CountSongs 12 gives "12 " plus
                // that label.
                var albumsList = profile.Data.Albums?.FirstOrDefault()?.Select(t => new AlbumDataClass
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.Url,
                    Time = t.Time,
                    CategoryName = t.CategoryName,
                    Price = t.Price,
                    AlbumId = t.AlbumId,
                    CategoryId = t.CategoryId,
                    Description = t.Description.HtmlDecodestring(),
                    Registered = t.Registered,
                    Title = t.Title.HtmlDecodestring(),
                    UserId = t.UserId,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    Publisher = t.Publisher,
                    CountSongs = t.CountSongs,
                    SongCounter = t.CountSongs + " " + LocalResource.label_Songs,
                    BitmapImageAlbum = IMethods.GetImageFromCache("Albums", t.Thumbnail)
                }).ToList();

                // A non-empty collection means an earlier load already bound it, so this path
                // merges instead of replacing.
                if (_albums.Count != 0)
                {
                    foreach (var item in albumsList)
                    {
                        // Matched by Id; only the thumbnail, image, title and counter text are
                        // refreshed, and every other field keeps its earlier value.
                        var existing = _albums.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                // The image is fetched from the cache again only when the
                                // thumbnail string has changed.
                                existing.BitmapImageAlbum = IMethods.GetImageFromCache("Albums", item.Thumbnail);
                            }

                            if (existing.Title != item.Title)
                                existing.Title = item.Title;

                            // Only the displayed counter text changes here; existing.CountSongs
                            // itself is not assigned.
                            if (existing.CountSongs != item.CountSongs)
                                existing.SongCounter = item.CountSongs + " " + LocalResource.label_Songs;
                        }
                        else
                        {
                            // New albums go to index 0, so new items A then B in response order
                            // end up as B, A at the top.
                            _albums.Insert(0, item);
                        }
                    }

                    // Drops every album whose Id no longer appears in the response.
                    ListUtils.RemoveAll(_albums, x => albumsList.All(y => y.Id != x.Id));
                }
                else
                {
                    // Replaces the field and binds it, so later loads take the merge path above.
                    _albums = new ObservableCollection<AlbumDataClass>(albumsList);
                    ListAlbums.ItemsSource = _albums;
                }
            }

            // Covers a list left empty after the merge or the first load; the heading and arrows
            // are hidden while the list keeps its style.
            if (ListAlbums.Items.Count <= 0)
            {
                AlbumsArrows.Visibility = Visibility.Collapsed;
                lblAlbums.Visibility = Visibility.Collapsed;
            }
        }
        catch (Exception e)
        {
            // On failure the heading and arrows are hidden, but the list keeps whatever items it
            // already had.
            AlbumsArrows.Visibility = Visibility.Collapsed;
            lblAlbums.Visibility = Visibility.Collapsed;
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Same shape as the album loader, but an empty group hides the whole panel (Hidden keeps its
    /// layout space) and returns at once.
    /// </summary>
    private void LoadLatestSongsList(ProfileObject profile)
    {
        try
        {
            // As with albums, a missing or empty first group hides the panel early.
            if (!(profile.Data.Latestsongs?.FirstOrDefault()?.Count > 0))
            {
                LatestSongsPanel.Visibility = Visibility.Hidden;
                return;
            }

            // Copies every field of each response song, decoding title and description and loading
            // the thumbnail image from the "Songs" cache.
            var listLatestUserSongs = profile.Data.Latestsongs?.FirstOrDefault()?.Select(t => new SongDataClass
            {
                Id = t.Id,
                Thumbnail = t.Thumbnail,
                Url = t.Url,
                Time = t.Time,
                AudioId = t.AudioId,
                CategoryName = t.CategoryName,
                Price = t.Price,
                IsOwner = t.IsOwner,
                IsPurchased = t.IsPurchased,
                AgeRestriction = t.AgeRestriction,
                AlbumId = t.AlbumId,
                ArtistId = t.ArtistId,
                AudioLocation = t.AudioLocation,
                AudioLocationOriginal = t.AudioLocationOriginal,
                Availability = t.Availability,
                CategoryId = t.CategoryId,
                CountComment = t.CountComment,
                CountFavorite = t.CountFavorite,
                CountLikes = t.CountLikes,
                Views = t.Views,
                CountShares = t.CountShares,
                DarkWave = t.DarkWave,
                CountViews = t.CountViews,
                Description = t.Description.HtmlDecodestring(),
                Duration = t.Duration,
                Size = t.Size,
                Shares = t.Shares,
                IsFavoriated = t.IsFavoriated,
                Spotlight = t.Spotlight,
                Registered = t.Registered,
                Tags = t.Tags,
                Title = t.Title.HtmlDecodestring(),
                UserId = t.UserId,
                ThumbnailOriginal = t.ThumbnailOriginal,
                TimeFormatted = t.TimeFormatted,
                LightWave = t.LightWave,
                SecureUrl = t.SecureUrl,
                TagsDefault = t.TagsDefault,
                Publisher = t.Publisher,
                Comments = t.Comments,
                SongArray = t.SongArray,
                TagsArray = t.TagsArray,
                TagsFiltered = t.TagsFiltered,
                CanListen = t.CanListen,
                BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
            }).ToList();

            if (_latestSongs.Count > 0)
            {
                foreach (var item in listLatestUserSongs)
                {
                    // In the merge path, songs whose AudioLocation is not a well-formed URI are
                    // neither updated nor added.
                    if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        continue;

                    // Matched by Id; only thumbnail, image, title and category are refreshed.
                    var existing = _latestSongs.FirstOrDefault(x => x.Id == item.Id);
                    if (existing != null)
                    {
                        if (existing.Thumbnail != item.Thumbnail)
                        {
                            existing.Thumbnail = item.Thumbnail;
                            existing.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                        }

                        if (existing.Title != item.Title)
                            existing.Title = item.Title;

                        if (existing.CategoryName != item.CategoryName)
                            existing.CategoryName = item.CategoryName;
                    }
                    else
                    {
                        // New songs go to the front, as with albums.
                        _latestSongs.Insert(0, item);
                    }
                }

                // The removal test uses the full response, ill-formed locations included, so an
                // existing song whose Id still appears is kept.
                ListUtils.RemoveAll(_latestSongs, x => listLatestUserSongs.All(y => y.Id != x.Id));
            }
            else
            {
                // On the first load ill-formed audio locations are dropped before binding, so the
                // bound list holds only well-formed ones.
                listLatestUserSongs.RemoveAll(c => !Uri.IsWellFormedUriString(c.AudioLocation, UriKind.RelativeOrAbsolute));

                _latestSongs = new ObservableCollection<SongDataClass>(listLatestUserSongs);
                ListLatestMusic.ItemsSource = _latestSongs;
            }

            // Hides the panel when nothing is left to show, for example when every song had an
            // ill-formed location.
            if (ListLatestMusic.Items.Count <= 0) LatestSongsPanel.Visibility = Visibility.Hidden;
        }
        catch (Exception e)
        {
            LatestSongsPanel.Visibility = Visibility.Hidden;
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Same shape as the song loader, but names are decoded and the image is keyed on
    /// ThumbnailReady instead of Thumbnail.
    /// </summary>
    private void LoadPlaylists(ProfileObject profile)
    {
        try
        {
            if (!(profile.Data.Playlists?.FirstOrDefault()?.Count > 0))
            {
                PlaylistPanel.Visibility = Visibility.Hidden;
                return;
            }

            var playlistItems = profile.Data.Playlists?.FirstOrDefault()?.Select(playlist => new PlaylistDataClass
            {
                Thumbnail = playlist.Thumbnail,
                Id = playlist.Id,
                Name = playlist.Name.HtmlDecodestring(),
                Privacy = playlist.Privacy,
                Time = playlist.Time,
                Uid = playlist.Uid,
                UserId = playlist.UserId,
                Url = playlist.Url,
                PrivacyText = playlist.PrivacyText,
                Songs = playlist.Songs,
                ThumbnailReady = playlist.ThumbnailReady,
                Publisher = playlist.Publisher,
                BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
            }).ToList();

            if (_playlists.Count != 0)
            {
                foreach (var item in playlistItems)
                {
                    var existing = _playlists.FirstOrDefault(x => x.Id == item.Id);
                    if (existing != null)
                    {
                        // Change detection uses ThumbnailReady because the image is built from it.
                        if (existing.ThumbnailReady != item.ThumbnailReady)
                        {
                            existing.ThumbnailReady = item.ThumbnailReady;
                            existing.BitmapImage = IMethods.GetImageFromCache("Playlists", item.ThumbnailReady);
                        }

                        if (existing.Name != item.Name)
                            existing.Name = item.Name;
                    }
                    else
                    {
                        _playlists.Insert(0, item);
                    }

                    ListUtils.RemoveAll(_playlists, x => playlistItems.All(y => y.Id != x.Id));
                }
            }
            else
            {
                // Replaces the field and binds it, so later loads take the merge path.
                _playlists = new ObservableCollection<PlaylistDataClass>(playlistItems);
                ListPlaylists.ItemsSource = _playlists;
            }

            // Hides the panel when the bound list ends up empty.
            if (ListPlaylists.Items.Count <= 0) PlaylistPanel.Visibility = Visibility.Hidden;
        }
        catch (Exception e)
        {
            PlaylistPanel.Visibility = Visibility.Hidden;
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Called on a thread-pool thread; Dispatcher.Invoke blocks until the UI thread has applied the
    /// header.
    /// </summary>
    private void SetUp()
    {
        try
        {
            if (_userData != null)
            {
                Dispatcher.Invoke(() =>
                {
                    // Artist Avatar
                    if (!string.IsNullOrEmpty(_userData.Avatar))
                        AvatarImage.ImageSource = IMethods.GetImageFromCache("Users", _userData.Avatar);

                    // Artist name
                    if (!string.IsNullOrEmpty(_userData.Name)) UserFullName.Text = _userData.Name;

                    // Artist Description
                    if (!string.IsNullOrEmpty(_userData.About)) UserDescription.Text = _userData.About;

                    // Any other IsFollowing value leaves the button with its XAML content;
                    // BtnFollow decides its action by comparing that content with the localized
                    // Follow label.
                    if (_userData.IsFollowing == "1" || _userData.IsFollowing == "true")
                        btnFollow.Content = LocalResource.btn_Following;
                });
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    #endregion

    #region ScrollRight / ScrollLeft

    /// <summary>
    /// Scans items left to right, in coordinates relative to this control, for the first one whose
    /// right edge lies past the list's right edge. For example, with the list at X=100 and width
    /// 600 (right edge 700), an item at X=650 with width 150 ends at 800 and is chosen.
    /// </summary>
    private void Btn_ScrollRightAlbum_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var position = ListAlbums.TransformToAncestor(this).Transform(new Point(0, 0));
            for (var i = 0; i < ListAlbums.Items.Count; i++)
                if (ListAlbums.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                {
                    var itemPos = item.TransformToAncestor(this).Transform(new Point(0, 0));
                    if (itemPos.X + item.ActualWidth > position.X + ListAlbums.ActualWidth)
                    {
                        // Scrolling is done by selecting the item, so the album selection changes
                        // as a side effect.
                        ListAlbums.SelectedIndex = i;
                        ListAlbums.ScrollIntoView(ListAlbums.SelectedItem);
                        break;
                    }
                }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// Scans from the last item back and picks the first whose left edge lies left of the list's
    /// left edge, i.e. the nearest item cut off on the left. With the list at X=100 and items at
    /// X=-200, -50 and 100, the scan reaches -50 first.
    /// </summary>
    private void Btn_ScrollLeftAlbum_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var position = ListAlbums.TransformToAncestor(this).Transform(new Point(0, 0));
            for (var i = ListAlbums.Items.Count - 1; i >= 0; i--)
                if (ListAlbums.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                {
                    var itemPos = item.TransformToAncestor(this).Transform(new Point(0, 0));
                    if (itemPos.X < position.X)
                    {
                        ListAlbums.SelectedIndex = i;
                        ListAlbums.ScrollIntoView(ListAlbums.SelectedItem);
                        break;
                    }
                }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// One handler serves the buttons in all three lists; the Tag must be "Play/Stop". The owning
    /// list is found by asking each list's generator for a container for the button's DataContext,
    /// and the first match wins, in the order playlists, songs, albums.
    /// </summary>
    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not Button button) return;
            if (!button.Tag.Equals("Play/Stop")) return;

            var dataContext = button.DataContext;

            var playlistItem = ListPlaylists.ItemContainerGenerator.ContainerFromItem(dataContext) as ListBoxItem;
            if (playlistItem != null)
            {
                playlistItem.IsSelected = true;
                // The item is selected for any matching button, but opening or playing happens
                // only when the content is a PackIcon.
                if (button.Content is not PackIcon) return;

                if (playlistItem.DataContext is PlaylistDataClass playlist)
                {
                    // The new page receives the item serialized as JSON, the same way this page
                    // receives its user.
                    var playlistJson = JsonConvert.SerializeObject(playlist);
                    var playlistPage = new UC_Playlist(MainContext, playlistJson);
                    MainContext.UC_Append(playlistPage);
                }

                return;
            }

            var songItem = ListLatestMusic.ItemContainerGenerator.ContainerFromItem(dataContext) as ListBoxItem;
            if (songItem != null)
            {
                songItem.IsSelected = true;
                if (button.Content is not PackIcon) return;

                if (songItem.DataContext is SongDataClass latestSong)
                    Task.Run(() =>
                    {
                        // The mapper converts the list item to the SoundDataObject type that
                        // DisplaySongOnUi takes.
                        MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(latestSong));
                    }).ContinueWith(i =>
                    {
                        MainContext.AudioPlayer.InitializeTracks(_latestSongs, "_latestSongs?UserId=" + _userData.Id,
                            _latestSongs.IndexOf(latestSong), true);
                    });

                return;
            }

            // Latest Album and find page
            var albumItem = ListAlbums.ItemContainerGenerator.ContainerFromItem(dataContext) as ListBoxItem;
            if (albumItem != null)
            {
                albumItem.IsSelected = true;
                // As with the other lists, only a PackIcon button opens the album page.
                if (button.Content is not PackIcon) return;

                if (albumItem.DataContext is AlbumDataClass album)
                {
                    var albumJson = JsonConvert.SerializeObject(album);
                    var albumPage = new UC_Album(MainContext, albumJson);
                    MainContext.UC_Append(albumPage);
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Closes this page by removing it from the host window's appended pages.
            MainContext.UC_RemoveAppended(this);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    /// <summary>
    /// The label is switched before the request is sent, and the request is not awaited, so the
    /// handler returns at once.
    /// </summary>
    private void BtnFollow_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Built with the host window and this control's dispatcher.
            var apiHelper = new ApiHelper(MainContext, Dispatcher);

            if (_userData != null)
                if (btnFollow.Content.Equals(LocalResource.btn_Follow))
                {
                    btnFollow.Content = LocalResource.btn_Following;
                    apiHelper.FollowUnfollowUser(_userData.Id.ToString(), true).ConfigureAwait(false);
                }
                else
                {
                    btnFollow.Content = LocalResource.btn_Follow;
                    apiHelper.FollowUnfollowUser(_userData.Id.ToString(), false).ConfigureAwait(false);
                }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    #endregion
}
