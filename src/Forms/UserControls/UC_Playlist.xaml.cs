/*
 * Shows one playlist as a WPF user control: the constructor parses the playlist from JSON,
 * GetPlaylist fills the header and then loads the track list from the server, and the button
 * handlers pass that list to the main window's audio player. Header setup runs through Task.Run
 * but marshals onto the UI thread with the Dispatcher. Song loading goes through a retry wrapper
 * and only runs when an internet connection is detected. The list bound to the ListBox, _songList,
 * is the same collection later given to the player, so the start indexes used in playback refer to
 * the filtered list.
 */
using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Playlist.xaml
    /// </summary>
    public partial class UC_Playlist : UserControl
    {
        /// <summary>
        /// Main window that owns the audio player and the current track; the control reads playback
        /// state from it and removes itself through it.
        /// </summary>
        private readonly MainWindow MainContext;

        //Local Data
        private ObservableCollection<SongDataClass> _songList = new ObservableCollection<SongDataClass>();
        /// <summary>
        /// Set once in the constructor; LoadSongs uses it so that only tracks of the playlist
        /// already playing can get a pause icon.
        /// </summary>
        private bool isCurrentlyPlayingThisPlaylist = false;
        /// <summary>
        /// Parsed from the constructor's JSON; stays null if parsing yields nothing, and then no
        /// loading is started.
        /// </summary>
        private readonly PlaylistDataObject playlistData = null;

        /// <summary>
        /// The data argument is the playlist serialized as JSON; the list stays hidden behind the
        /// progress bar until LoadSongs or GetPlaylist changes their visibility.
        /// </summary>
        public UC_Playlist(MainWindow main, string data)
        {
            try
            {
                InitializeComponent();
                MainContext = main;

                ListSongs.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Visible;

                playlistData = JsonConvert.DeserializeObject<PlaylistDataObject>(data);
                // With no parsed playlist nothing is fetched, so the progress bar stays visible.
                if (playlistData != null)
                {
                    //check if it is currently playing
                    if (MainContext.AudioPlayer.PlayingPlaylistId.Equals(playlistData.Id.ToString()))
                    {
                        isCurrentlyPlayingThisPlaylist = true;
                        // The button shows Pause only when this playlist is the active one and
                        // audio is actually playing, not merely loaded.
                        if (MainContext.AudioPlayer.isPlaying) btnPlay.Content = LocalResource.btn_Pause;
                    }

                    GetPlaylist();
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        #region Functions

        /// <summary>
        /// async void, so exceptions cannot reach the constructor; the try block reports them here
        /// instead.
        /// </summary>
        private async void GetPlaylist()
        {
            try
            {
                // After the await, the WPF synchronization context resumes on the UI thread, which
                // the style and visibility changes below need.
                await Task.Run(SetUp);

                //Check If we have a good working connection
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(
                        new List<Func<Task>> { () => LoadPlaylistSongs(playlistData.Id) }, 4, 4);
                else
                {
                    // When offline the request is never made, and the list shows the no-connection
                    // style instead.
                    ListSongs.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Any status other than 200 throws, so the retry wrapper in GetPlaylist sees the call as a
        /// failure; a 200 whose body is not PlaylistSongsObject is ignored silently.
        /// </summary>
        private async Task LoadPlaylistSongs(int id)
        {
            var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistSongsAsync(id.ToString());
            switch (apiStatus)
            {
                case 200:
                    {
                        if (respond is PlaylistSongsObject result)
                        {
                            LoadSongs(result);
                        }

                        break;
                    }
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Maps the server songs to bindable SongDataClass items, drops those without a usable
        /// audio location, and binds the rest.
        /// </summary>
        private void LoadSongs(PlaylistSongsObject songs)
        {
            try
            {
                // A null Songs list gives null for Count, the comparison is false, and the
                // no-content branch runs.
                if (songs.Songs?.Count > 0)
                {
                    // The icon is Pause only when this playlist is playing, the player's current
                    // track has the same AudioId, and the player has audio; otherwise Play.
                    // SongCounter is the 1-based position in the server list taken before
                    // filtering, so if the second of three songs is removed the shown numbers are
                    // 1 and 3.
                    var songsList = songs.Songs.Select(t => new SongDataClass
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
                        Description = IMethods.HtmlDecodestring(t.Description),
                        Duration = t.Duration,
                        Size = t.Size,
                        Shares = t.Shares,
                        IsFavoriated = t.IsFavoriated,
                        Spotlight = t.Spotlight,
                        Registered = t.Registered,
                        Tags = t.Tags,
                        Title = IMethods.HtmlDecodestring(t.Title),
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
                        isPlaying = isCurrentlyPlayingThisPlaylist && MainContext.CurrentTrack.AudioId.Equals(t.AudioId) && MainContext.AudioPlayer.HasAudio ? PackIconKind.Pause : PackIconKind.Play,
                        SongCounter = songs.Songs.IndexOf(t) + 1
                    }).ToList();

                    //remove the tracks that can't be played
                    songsList.RemoveAll(track => !Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute));

                    // A new collection replaces the field, so earlier bindings to the old one are
                    // not updated; setting ItemsSource below rebinds.
                    _songList = new ObservableCollection<SongDataClass>(songsList);
                    SongCount.Text = _songList.Count + " " + LocalResource.label_Songs;
                    ListSongs.ItemsSource = _songList;

                    btnPlay.Visibility = Visibility.Visible;
                    ListSongs.Visibility = Visibility.Visible;
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ProgressBar.Visibility = Visibility.Collapsed;
                    ListSongs.Style = (Style)FindResource("StyleNoContent");
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Called from a thread-pool thread, hence Dispatcher.Invoke around every UI element
        /// access.
        /// </summary>
        private void SetUp()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    Avatar.ImageSource = IMethods.GetImageFromCache("Playlists", playlistData.ThumbnailReady);
                    ListName.Text = playlistData.Name;
                    TimeAgo.Text = IMethods.Time.TimeAgo(playlistData.Time);
                    // The publisher name is set only when a publisher value is present; otherwise
                    // the text keeps its XAML value.
                    if (playlistData.Publisher != null)
                        PublisherName.Text = playlistData.Publisher.Value.PublisherClass.Name;
                });
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Plays the whole filtered list from the start and records this playlist as the one
        /// playing.
        /// </summary>
        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                //Change the content of the button
                if (sender is Button button) IMethods.SetPlayedButton(button);

                MainContext.AudioPlayer.InitializePlaylist(_songList, playlistData.Id.ToString());
                MainContext.AudioPlayer.PlayingPlaylistId = playlistData.Id.ToString();
            }
            catch (Exception exception)
            {
                // On failure the button is put back to Play if it was already switched to Pause.
                if (btnPlay.Content.Equals(LocalResource.btn_Pause))
                    btnPlay.Content = LocalResource.btn_Play;
                exception.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Closes this view by asking the main window to remove the appended control.
        /// </summary>
        private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContext.UC_RemoveAppended(this);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Plays the list starting at the clicked song and selects that song's row.
        /// </summary>
        private void BtnPlaySong_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    // ContainerFromItem returns null when no container exists for the item, and
                    // then the click does nothing.
                    if (ListSongs.ItemContainerGenerator.ContainerFromItem(button.DataContext) is ListBoxItem item)
                    {
                        item.IsSelected = true;
                        if (item.DataContext is SongDataClass track)
                        {
                            // Showing the song runs off the UI thread; the continuation runs
                            // whether or not that step failed, so playback still starts after an
                            // error is reported.
                            Task.Run(() =>
                            {
                                //Get & Show Song
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(track));
                            }).ContinueWith((i) =>
                            {
                                i.Exception?.DisplayReportResultTrack();
                                // The start index is the track's position in the filtered
                                // _songList, for example 0 for the first playable song.
                                MainContext.AudioPlayer.InitializePlaylist(_songList, playlistData.Id.ToString(), _songList.IndexOf(track));
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        #endregion
    }
}
