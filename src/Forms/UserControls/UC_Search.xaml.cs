/*
 * Runs a catalogue search and shows the songs, albums and artists it returns in three list boxes,
 * each bound to an ObservableCollection field. SearchAsync sends the request, maps each result set
 * into display classes, queues their images for the local cache and replaces each field together
 * with its list's ItemsSource. The play-button handler reads the song field to queue playback from
 * the clicked song onward, or opens an album page, and selecting an artist opens an artist page.
 * The host window supplies the progress bar, the audio player and page navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls;

/// <summary>
///     Interaction logic for UC_Search.xaml
/// </summary>
public partial class UC_Search : UserControl
{
    /// <summary>
    /// Host window used for the search progress bar, the audio player and UC_Append page
    /// navigation.
    /// </summary>
    private readonly MainWindow MainContext;

    /// <summary>
    /// Each search swaps in new collections instead of clearing these, so a field and its list's
    /// ItemsSource must always be reassigned together.
    /// </summary>
    private ObservableCollection<UserDataClass> _searchedArtists = new();
    private ObservableCollection<SongDataClass> _searchedSongs = new();
    private ObservableCollection<AlbumDataClass> _searchedAlbums = new();

    public UC_Search(MainWindow main)
    {
        InitializeComponent();
        MainContext = main;

        // Binds the empty collections so all three lists show nothing before the first search.
        ListSearchedSongs.ItemsSource = _searchedSongs;
        ListSearchedAlbums.ItemsSource = _searchedAlbums;
        ListSearchedArtists.ItemsSource = _searchedArtists;
    }

    //On Song Play Button
    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only a Button sender carries the row's item in its DataContext; anything else is
            // ignored.
            if (sender is not System.Windows.Controls.Button playButton)
                return;

            var item = playButton.DataContext;

            //>> Songs Tracks
            if (ListSearchedSongs.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem songContainer)
            {
                // Selecting the row highlights the song that was clicked.
                songContainer.IsSelected = true;

                var dataContext = songContainer.DataContext;
                if (dataContext is SongDataClass song)
                {
                    // Position of the clicked song in the collection the list currently shows,
                    // used as the start of the play queue.
                    var index = _searchedSongs.IndexOf(song);

                    // DisplaySongOnUi runs on a thread-pool task, and the queue is built in its
                    // continuation, only after the display call has finished.
                    Task.Run(() => { MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(song)); })
                        .ContinueWith((i) =>
                        {
                            // GetRange(index, Count - index) keeps the clicked song and every song
                            // after it, with the clicked song at queue position 0; with 10 songs
                            // and a click on index 3, the queue holds items 3 to 9, seven songs.
                            MainContext.AudioPlayer.InitializeTracks(new ObservableCollection<SongDataClass>(_searchedSongs.ToList().GetRange(index, _searchedSongs.Count - index)), "_searchedSongs", 0);
                        });
                }
            }


            //>> Albums Tracks
            if (ListSearchedAlbums.ItemContainerGenerator.ContainerFromItem(item) is not ListBoxItem albumContainer)
                return;

            // The same handler serves album rows; a song item has no container in the album list,
            // so the song path ends at the check above.
            albumContainer.IsSelected = true;

            // An album page opens only when the button's content is a PackIcon.
            if (playButton.Content is not PackIcon)
                return;

            if (albumContainer.DataContext is not AlbumDataClass album)
                return;

            // UC_Album takes the album as a JSON string, not as the object itself.
            var albumJson = JsonConvert.SerializeObject(album);

            var albumPage = new UC_Album(MainContext, albumJson);
            MainContext.UC_Append(albumPage);
        }
        catch (Exception ex)
        {
            // Exceptions are reported here and not passed on, because nothing handles them above a
            // WPF event handler.
            IMethods.DisplayReportResultTrack(ex);
        }
    }

    //Search
    public async Task SearchAsync(string key)
    {
        // Dispatcher.Invoke runs synchronously on the UI thread, so the bar is shown before the
        // request starts, whatever thread the caller is on.
        Dispatcher.Invoke(() =>
        {
            MainContext.SearchProgressBar.Visibility = Visibility.Visible;
        });

        // The last argument asks for six sections, but only songs, albums and artists are read
        // from the response below.
        var (apiStatus, respond) = await RequestsAsync.Common.SearchAsync(key, "1,2,3,4,5", "1,2,3,4,5,6", "50", "0", "50", "0", "0", "0", "0", "songs,albums,artist,playlist,events,products");

        // A non-200 status throws a plain Exception that the caller must handle; the lists are
        // left as they were.
        if (apiStatus != 200)
            throw new Exception();

        // An unexpected response type hides the bar and returns, leaving the previous results on
        // screen.
        if (respond is not SearchObject result)
        {
            MainContext.SearchProgressBar.Visibility = Visibility.Collapsed;
            return;
        }

        // Each part shows this search's results only: a part with none is left empty.
        ListSearchedSongs.ItemsSource = _searchedSongs = new();
        ListSearchedAlbums.ItemsSource = _searchedAlbums = new();
        ListSearchedArtists.ItemsSource = _searchedArtists = new();

        //>> Songs
        var songObjList = new List<SoundDataObject>();
        // A null anywhere in the chain makes the lifted Count > 0 false, so NewReleasesDataList is
        // used only when AnythingArray is null or empty.
        if (result.Data?.Songs?.AnythingArray?.Count > 0)
        {
            // get songs from api
            songObjList = new List<SoundDataObject>(result.Data?.Songs?.AnythingArray);
        }
        else if (result.Data?.Songs?.NewReleasesDataList?.Count > 0)
        {
            // get songs from api when no songs in "AnythingArray"
            songObjList = new List<SoundDataObject>(result.Data?.Songs?.NewReleasesDataList?.Values);
        }

        // With no songs, the list keeps the empty collection assigned above.
        if (songObjList.Count > 0)
        {
            //convert Api to List AnythingClass
            var listSongs = songObjList.Select(t => new SongDataClass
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
                BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
            }).ToList();

            //Save image to cache
            var urls = new List<string>();
            // Thumbnails are saved under the same "Songs" key that GetImageFromCache read above.
            listSongs.ForEach(a => urls.Add(a.Thumbnail));
            IMethods.SaveToLocal("Songs", urls);

            //Remove All not Http Link 
            foreach (var song in listSongs.ToList().Where(song => !Uri.IsWellFormedUriString(song.AudioLocation, UriKind.RelativeOrAbsolute)))
            {
                // Songs whose AudioLocation is null or not a well-formed URI are dropped; the loop
                // walks a ToList copy so removing from listSongs doesn't break its enumeration.
                listSongs.Remove(song);
            }

            //set song list
            _searchedSongs = new ObservableCollection<SongDataClass>(listSongs);
            // Field and ItemsSource are set together so that the play handler's IndexOf and
            // GetRange run on the list the user sees.
            ListSearchedSongs.ItemsSource = _searchedSongs;
        }

        //>> Albums
        if (result.Data.Albums.Count > 0)
        {
            //convert Api to List AnythingClass
            var listAlbums = result.Data.Albums.Select(t => new AlbumDataClass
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
                SongCounter = t.CountSongs + " " + DeepSoundDesktop.Language.LocalResource.label_Songs,
                BitmapImageAlbum = IMethods.GetImageFromCache("Albums", t.Thumbnail),
            }).ToList();

            //Save image to cache
            var urls = new List<string>();
            // Album covers are saved under "Albums"; SongCounter above joins the count and a
            // localized label, so CountSongs 12 gives "12 " followed by the label text.
            listAlbums.ForEach(a => urls.Add(a.Thumbnail));
            IMethods.SaveToLocal("Albums", urls);

            //set album list
            _searchedAlbums = new ObservableCollection<AlbumDataClass>(listAlbums);
            // Replaces the empty album collection assigned at the start of the search.
            ListSearchedAlbums.ItemsSource = _searchedAlbums;
        }

        //>> Artist
        if (result.Data.Artist.Count > 0)
        {
            //convert Api to List AnythingClass
            var listArtist = result.Data.Artist.Select(user => new UserDataClass
            {
                Name = user.Name.HtmlDecodestring(),
                Username = user.Username,
                CountryName = user.CountryName,
                Email = user.Email,
                Google = user.Google,
                Language = user.Language,
                About = user.About,
                AboutDecoded = user.AboutDecoded,
                Active = user.Active,
                Admin = user.Admin,
                Age = user.Age,
                Artist = user.Artist,
                Avatar = user.Avatar,
                Cover = user.Cover,
                Balance = user.Balance,
                CountryId = user.CountryId,
                EmailCode = user.EmailCode,
                Facebook = user.Facebook,
                Gender = user.Gender,
                Website = user.Website,
                Verified = user.Verified,
                GenderText = user.GenderText,
                Id = user.Id,
                Instagram = user.Instagram,
                IpAddress = user.IpAddress,
                IsPro = user.IsPro,
                LastActive = user.LastActive,
                NameV = user.NameV,
                OrAvatar = user.OrAvatar,
                OrCover = user.OrCover,
                ProTime = user.ProTime,
                Registered = user.Registered,
                Src = user.Src,
                Twitter = user.Twitter,
                Url = user.Url,
                Wallet = user.Wallet,
                Uploads = user.Uploads,
                IsFollowing = user.IsFollowing,
                BitmapImageAvatar = IMethods.GetImageFromCache("Users", user.Avatar),
            }).ToList();

            //Save image to cache
            var urls = new List<string>();
            // Artists are cached by Avatar under "Users", the same key that BitmapImageAvatar read
            // from.
            listArtist.ForEach(a => urls.Add(a.Avatar));
            IMethods.SaveToLocal("Users", urls);

            //set artist list
            _searchedArtists = new ObservableCollection<UserDataClass>(listArtist);
            // Replaces the empty artist collection assigned at the start of the search.
            ListSearchedArtists.ItemsSource = _searchedArtists;
        }

        // The bar is hidden only after all three lists have been assigned.
        MainContext.SearchProgressBar.Visibility = Visibility.Collapsed;
    }

    //Click On Artist
    private void ListSearchedArtists_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // A null or non-artist selection returns here, including the one raised when the
            // selection is cleared below.
            if (ListSearchedArtists.SelectedItem is not UserDataClass artist)
                return;
            // The artist is serialized before the selection is cleared, while the reference is
            // still at hand.
            var artistJson = JsonConvert.SerializeObject(artist);

            // Clearing the selection lets a later click on the same artist raise SelectionChanged
            // again; the nested call this triggers returns at the check above.
            ListSearchedArtists.SelectedItem = null;

            // UC_Artist takes the artist as a JSON string and is shown through the host's
            // UC_Append.
            var artistPage = new UC_Artist(MainContext, artistJson);
            MainContext.UC_Append(artistPage);
        }
        catch (Exception ex)
        {
            // Exceptions from serializing or building the page are reported, not rethrown.
            IMethods.DisplayReportResultTrack(ex);
        }
    }
}
