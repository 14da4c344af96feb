/*
 * Shows one album in a WPF view and lets the user play it through the main window's audio player.
 * The constructor takes album JSON, hides the list behind a progress bar and checks whether the
 * player is already on this album. It then starts the song download without awaiting it and fills
 * the header fields. LoadAlbumsSongs builds _songList, which both play handlers pass to the
 * player. A click before the download finishes therefore sends the initial empty collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_Album : UserControl
    {
        #region Variables


        //Properties
        private ObservableCollection<SongDataClass> _songList = new ObservableCollection<SongDataClass>();
        /// <summary>
        /// Set only in the constructor. It stays null when the JSON deserializes to null; then no
        /// songs load, and the play handlers end in their catch blocks.
        /// </summary>
        private readonly DataAlbumsObject albumData = null;

        #endregion

        private readonly MainWindow MainContext;
        /// <summary>
        /// Fixed once in the constructor, before LoadAlbumsSongs starts, so the loader can read it
        /// to decide which row gets the pause icon.
        /// </summary>
        private readonly bool isCurrentlyPlayingThisAlbum = false;

        //*** Constructor ***
        public UC_Album(MainWindow main, string data)
        {
            try
            {
                InitializeComponent();
                MainContext = main;

                // The list stays hidden until LoadAlbumsSongs finishes and shows it; on failure or
                // an empty album only the bar is hidden.
                ListSongs.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Visible;

                albumData = JsonConvert.DeserializeObject<DataAlbumsObject>(data);
                if (albumData != null)
                {
                    // PlayingAlbumId is a string, so the numeric id is compared as text: album 42
                    // matches "42". The button reads pause only if the player is also playing
                    // right now.
                    if (MainContext.AudioPlayer.PlayingAlbumId.Equals(albumData.Id.ToString()))
                    {
                        isCurrentlyPlayingThisAlbum = true;
                        if(MainContext.AudioPlayer.isPlaying)
                            btnPlay.Content = LocalResource.btn_Pause;
                    }

                    // Not awaited, so the constructor goes on to SetUp and returns while the
                    // request is still running. The method catches and reports its own exceptions.
                    LoadAlbumsSongs(albumData.Id).ConfigureAwait(false);
                    SetUp();
                    
                }
            }
            catch (Exception ex)
            {
                IMethods.DisplayReportResultTrack(ex);
            }
        }

        private void SetUp()
        {
            try
            {
                // Marshals the header updates onto the UI thread that owns these controls.
                Dispatcher?.Invoke(() =>
                {
                    Avatar.ImageSource = IMethods.GetImageFromCache("Albums", albumData.Thumbnail);
                    ListName.Text = IMethods.HtmlDecodestring(albumData.Title);
                    TimeAgo.Text = IMethods.Time.TimeAgo(albumData.Time);
                    if (albumData.Publisher != null)
                        PublisherName.Text = IMethods.HtmlDecodestring(albumData.Publisher.Name);
                });
                
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private async Task LoadAlbumsSongs(long id)
        {
            try
            {
                // With no connection no request is sent. Only the progress bar is hidden, and the
                // list stays hidden and empty.
                if (IMethods.CheckForInternetConnection())
                {
                    var (apiStatus, respond) = await RequestsAsync.Albums.GetAlbumSongsAsync(id.ToString());
                    if (apiStatus == 200)
                    {
                        // A 200 status with a payload of another type returns quietly; the finally
                        // block still hides the bar.
                        if (!(respond is GetAlbumSongsObject result))
                            return;

                        // If Songs is null, songsCount is null and the lifted comparison null > 0
                        // is false, so a missing list is handled like an empty album.
                        var songsCount = result.Songs?.Count;
                        if (songsCount > 0)
                        {
                            // Copies each server song into the bindable model field by field. Only
                            // Title and Description are HTML-decoded; every other value is copied
                            // as received.
                            var list = result.Songs.Select(t => new SongDataClass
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
                            }).ToList();

                            _songList = new ObservableCollection<SongDataClass>(list);

                            // Loops over a snapshot, because removing items from the collection
                            // during a foreach over it would throw InvalidOperationException.
                            // Songs whose AudioLocation is not a well-formed URI are dropped.
                            foreach (var song in _songList.ToList())
                            {
                                if (!Uri.IsWellFormedUriString(song.AudioLocation, UriKind.RelativeOrAbsolute))
                                {
                                    _songList.Remove(song);
                                    continue;
                                }

                                // The counter uses the position after earlier removals. For songs
                                // A, bad B and C: A gets 1, B is removed, and C, now at index 1,
                                // gets 2.
                                song.SongCounter = _songList.IndexOf(song) + 1;

                                // A row gets the pause icon only when this album is the player's
                                // album, the track's AudioId matches the current track and the
                                // player has audio loaded; every other row shows play.
                                if (isCurrentlyPlayingThisAlbum && MainContext.CurrentTrack.AudioId.Equals(song.AudioId) && MainContext.AudioPlayer.HasAudio)
                                {
                                    song.isPlaying = MaterialDesignThemes.Wpf.PackIconKind.Pause;
                                }
                                else
                                {
                                    song.isPlaying = MaterialDesignThemes.Wpf.PackIconKind.Play;
                                }
                            }

                            Dispatcher?.Invoke(() =>
                            {
                                // The count comes from the server list before filtering. If 3
                                // songs arrive and 1 has a bad location, the label says 3 while
                                // the list shows 2 rows.
                                SongCount.Text = result.Songs.Count + " " + LocalResource.label_Songs;
                                ListSongs.ItemsSource = _songList;
                                btnPlay.Visibility = Visibility.Visible;
                                ListSongs.Visibility = Visibility.Visible;
                                ProgressBar.Visibility = Visibility.Hidden;
                            });
                        }
                        else
                        {
                            Dispatcher?.Invoke(() =>
                            {
                                ProgressBar.Visibility = Visibility.Hidden;
                                ListSongs.Style = (Style)FindResource("StyleNoContent");
                            });
                            ListSongs.Style = (Style)FindResource("StyleNoContent");
                        }
                    }
                    else if (apiStatus.Equals(400))
                    {
                        // On status 400 the error text is shown through the main window after the
                        // HTML apostrophe entity is turned back into an apostrophe.
                        if (!(respond is ErrorObject error)) return;
                        var errorText = error.Error.Replace("&#039;", "'") ?? "";
                        IMethods.DisplayAndHudErrorResult(MainContext, errorText);
                    }
                    else if (apiStatus.Equals(404))
                    {
                        // On status 404 the raw response is reported as text and nothing is shown
                        // in the list.
                        var error = respond.ToString();
                        IMethods.DisplayReportResultTrack(error);
                    }
                }
                else
                {
                   Dispatcher?.Invoke(() => ProgressBar.Visibility = Visibility.Hidden);
                }
            }
            catch (Exception e)
            {
                // Any exception from the request or the mapping hides the bar and reports the
                // error; the list stays hidden.
                Dispatcher?.Invoke(() => ProgressBar.Visibility = Visibility.Hidden);
                IMethods.DisplayReportResultTrack(e);
            }
            finally
            {
                // Every other exit, such as an error status, hides the bar here.
                Dispatcher?.Invoke(() => ProgressBar.Visibility = Visibility.Hidden);
            }
        }

        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button) IMethods.SetPlayedButton(button);

                // Starts the filtered list from index 0. It then records this album as playing, so
                // a later UC_Album for the same id sees it in its constructor.
                MainContext.AudioPlayer.InitializeAlbum(_songList, albumData.Id.ToString(), 0);
                MainContext.AudioPlayer.PlayingAlbumId = albumData.Id.ToString();
            }
            catch (Exception exception)
            {
                // If starting the album fails after the button switched to pause, the label goes
                // back to play before the error is reported.
                if (btnPlay.Content.Equals(LocalResource.btn_Pause))
                    btnPlay.Content = LocalResource.btn_Play;
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnPlaySong_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    var dataContext = button.DataContext;

                    // The clicked button sits inside a list item template, so its DataContext is
                    // the song, and the row's container is looked up to select it.
                    // ContainerFromItem returns null for a row with no generated container, and
                    // then nothing plays.
                    if (ListSongs.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem item)
                    {
                        item.IsSelected = true;
                        if (item.DataContext is SongDataClass track)
                        {
                            // The song is mapped to the player's data type for display; if Mapper
                            // is null, null is passed on.
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(track));
                            // The index is the song's position in the filtered _songList, so
                            // playback starts at the clicked row. Unlike the album button, this
                            // does not update PlayingAlbumId.
                            MainContext.AudioPlayer.InitializeAlbum(_songList, albumData.Id.ToString(), _songList.IndexOf(track));
                        }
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
                // Asks the main window to take this control off its stack of appended views.
                MainContext.UC_RemoveAppended(this);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
