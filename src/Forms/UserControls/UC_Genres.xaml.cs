/*
 * Shows a strip of music genres and, for the chosen genre, a list of its songs, filled first from
 * a local SQLite cache and then from the server. The constructor binds the genre strip and starts
 * GetGenresAndGenresSongs. That method reads cached genres on a worker thread, then hands the
 * genre and song requests to PollyController. Their answers go to LoadGenresCategoriesList and
 * LoadGenreSongsList, which merge into the static _genres and _genresMusicList, so these
 * collections outlive any one instance. Selecting a genre sets _selectedGenreId and fetches again,
 * and the play and favorite buttons act on the clicked row's SongDataClass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using UserControl = System.Windows.Controls.UserControl;

// ReSharper disable EventExceptionNotDocumented
// ReSharper disable AsyncVoidLambda

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Genres
{
    /// <summary>
    /// Main window that receives the played song through DisplaySongOnUi and AudioPlayer, and is
    /// passed to ApiHelper for favorites.
    /// </summary>
    private readonly MainWindow MainContext;
    /// <summary>
    /// Static and shared by every instance. It is replaced outright on a first load or a cache
    /// read, so ListGenres.ItemsSource is set again after each replacement.
    /// </summary>
    public static ObservableCollection<GenresDataClass> _genres = new();
    /// <summary>
    /// Keyed by genre id. Each value is the same collection instance that is bound to
    /// ListGenreSongs while that genre is shown, so edits made here appear on screen.
    /// </summary>
    public static Dictionary<int, ObservableCollection<SongDataClass>> _genresMusicList = new();
    /// <summary>
    /// After any play click it holds exactly one entry, mapping a genre id to the row's index in
    /// that genre's collection.
    /// </summary>
    private static readonly Dictionary<int, int> _previousPlayed = new();

    public UC_Genres(MainWindow main)
    {
        InitializeComponent();
        // The spinner stays visible until one of the load paths collapses it.
        ProgressBar.Visibility = Visibility.Visible;
        ListGenres.ItemsSource = _genres;
        MainContext = main;
        // The method is async void and is not awaited, so the constructor returns before any data
        // arrives.
        GetGenresAndGenresSongs();
    }

    /// <summary>
    /// Zero means no genre has been chosen yet. LoadGenreSongsList then binds the first song list
    /// it receives and stores that genre's id here.
    /// </summary>
    public int _selectedGenreId;

    private async void GetGenresAndGenresSongs()
    {
        try
        {
            // The SQLite read runs off the UI thread. The code after the await continues on the UI
            // thread, so it can read _genres as the cache filled it.
            await Task.Run(GetGenresCategories_Async); // await this task

            var firstGenre = _genres.FirstOrDefault();
            if (firstGenre != null)
            {
                // With cached genres, the title is set at once to the first cached genre, before
                // any network answer arrives.
                Dispatcher.Invoke(() => { ListGenreMusic_Title.Text = firstGenre.CateogryName; });

                // The genre refresh and the first cached genre's songs are handed over together as
                // a list of task factories, genres first.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetGenresCategories_API, () => GetGenresSongs_API(firstGenre.Id)
                    });
                else
                {
                    // Without a connection both lists take the no-connection style, and any cached
                    // genres stay bound underneath.
                    ListGenreSongs.Style = (Style)FindResource("StyleNoConnection");
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With no cached genres there is no id to load songs for until the genre list is
                // fetched; the first fetched genre's songs are loaded then.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        async () =>
                        {
                            // The genre list must be fetched before a first id exists, so the two
                            // calls here are awaited in order inside one task.
                            await GetGenresCategories_API();
                            if (_genres.FirstOrDefault() is { } genre)
                            {
                                ListGenreMusic_Title.Text = genre.CateogryName;
                                await GetGenresSongs_API(genre.Id);
                            }
                            else
                                ProgressBar.Visibility = Visibility.Collapsed;
                        }
                    });
                else
                {
                    ListGenreSongs.Style = (Style)FindResource("StyleNoConnection");
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Turns a server answer into GenresDataClass items, saves their thumbnails, merges them into
    /// _genres, and writes them to SQLite in the background.
    /// </summary>
    private void LoadGenresCategoriesList(GenresObject genres)
    {
        try
        {
            // An empty answer only changes the style and returns, leaving _genres and the database
            // as they were.
            if (!(genres.Data.Count > 0))
            {
                ListGenres.Style = (Style)FindResource("StyleNoContent");
                return;
            }

            // ForegroundColor comes from the HTML color string. For example, "#FF0000" gives
            // A=255, R=255, G=0, B=0. An unparsable string throws, and the catch below then ends
            // the whole load.
            var list = genres.Data.Select(genre => new GenresDataClass()
            {
                Id = genre.Id,
                CateogryName = IMethods.HtmlDecodestring(genre.CateogryName),
                Time = genre.Time,
                Color = genre.Color,
                BackgroundThumb = genre.BackgroundThumb,
                Tracks = genre.Tracks,
                ForegroundColor = ToMediaColor(ColorTranslator.FromHtml(genre.Color)),
                BitmapImageGenre = IMethods.GetImageFromCache("Genres",genre.BackgroundThumb)
            }).ToList();

            // Thumbnails are saved under "Genres", the same folder name that GetImageFromCache
            // reads from.
            var urls = new List<string>();
            list.ForEach(a => urls.Add(a.BackgroundThumb));
            IMethods.SaveToLocal("Genres", urls);

            // Existing genres are matched by Id, and only their thumbnail and name are refreshed.
            // Unknown ids are inserted at index 0 one by one, so new genres A then B end up as B,
            // A at the top.
            if (_genres.Count != 0)
            {
                if (list.Count > 0)
                {
                    // Update genres List
                    foreach (var item in list)
                    {
                        var existing = _genres.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // refresh image
                            if (existing.BackgroundThumb != item.BackgroundThumb)
                            {
                                existing.BackgroundThumb = item.BackgroundThumb;
                                existing.BitmapImageGenre = IMethods.GetImageFromCache("Genres",item.BackgroundThumb);
                            }

                            // refresh title, decoded when the list was built
                            if (existing.CateogryName != item.CateogryName) existing.CateogryName = item.CateogryName;
                        }
                        else
                        {
                            _genres.Insert(0, item);
                        }
                    }

                    // Genres missing from the answer are dropped, so only the answer's ids remain.
                    _genres.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
            }
            else
            {
                // On a first load the collection is replaced, and the control must be pointed at
                // the new instance.
                _genres = new ObservableCollection<GenresDataClass>(list);
                ListGenres.ItemsSource = _genres;
            }


            // The write is not awaited, so this method returns before the rows are stored. An
            // exception inside it does not reach the catch below.
            Task.Run(() =>
            {
                if (list.Count > 0)
                {
                    var sqlEntity = new SqLiteDatabase();
                    var rows = list.Select(genre => new GenresCategoriesTb
                    {
                        Id = genre.Id,
                        CateogryName = IMethods.HtmlDecodestring(genre.CateogryName),
                        Time = genre.Time,
                        Color = genre.Color,
                        BackgroundThumb = genre.BackgroundThumb,
                        Tracks = genre.Tracks
                    }).ToList();
                    sqlEntity.Insert_ToGenresCategoriesTable(new ObservableCollection<GenresCategoriesTb>(rows));
                }
            });
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Only a 200 status with a GenresObject body is applied. Any other answer leaves the list
    /// unchanged.
    /// </summary>
    private async Task GetGenresCategories_API()
    {
        var (apiStatus, respond) = await RequestsAsync.User.GenresAsync();
        if (apiStatus == 200 && respond is GenresObject genres)
            LoadGenresCategoriesList(genres);
    }

    /// <summary>
    /// Runs on a worker thread and reads only when the image caching setting is on. A null read
    /// keeps whatever _genres already held.
    /// </summary>
    private void GetGenresCategories_Async()
    {
        try
        {
            if (AppSettings.ImageOptimizerCachingSystem)
            {
                var sqlEntity = new SqLiteDatabase();
                var sqlData = sqlEntity.Get_From_GenresCategoriesTable();
                if (sqlData != null) _genres = sqlData;

                if (_genres.Count > 0)
                {
                    // Stored rows carry no image or brush, so both are rebuilt on the UI thread,
                    // and the list is rebound to the collection the read returned.
                    Dispatcher.Invoke(() =>
                    {
                        foreach (var genre in _genres)
                        {
                            genre.BitmapImageGenre = IMethods.GetImageFromCache("Genres",genre.BackgroundThumb);
                            genre.ForegroundColor = ToMediaColor(ColorTranslator.FromHtml(genre.Color));
                        }

                        ListGenres.ItemsSource = _genres;
                    });
                }
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Walks the items from last to first and scrolls to the first one whose left edge lies left of
    /// the strip's left edge. For example, with the strip at X=100 and items at 20, 60, 100 and
    /// 140, index 1 is chosen.
    /// </summary>
    private void Btn_ScrollLeft_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            var listPosition = ListGenres.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
            for (var i = ListGenres.Items.Count - 1; i >= 0; i--)
            {
                var container = ListGenres.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                var topLeft = container.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                if (!(topLeft.X < listPosition.X)) continue;

                ListGenres.ScrollIntoView(ListGenres.Items[i]);
                break;
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Scrolls to the first item whose right edge passes the strip's right edge. For example, with
    /// the strip at X=0 and width 300, and items 120 wide at 0, 120 and 240, index 2 is chosen
    /// because 240+120 &gt; 300.
    /// </summary>
    private void Btn_ScrollRight_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            var listTransform = ListGenres.TransformToAncestor(this);
            var listPosition = listTransform.Transform(new System.Windows.Point(0, 0));

            for (var i = 0; i < ListGenres.Items.Count; i++)
            {
                var container = ListGenres.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                var topLeft = container.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                if (topLeft.X + container.ActualWidth <= listPosition.X + ListGenres.ActualWidth) continue;

                ListGenres.ScrollIntoView(ListGenres.Items[i]);
                break;
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }


    /// <summary>
    /// Builds SongDataClass rows from a song answer for genre id and merges them into that genre's
    /// entry in _genresMusicList.
    /// </summary>
    private void LoadGenreSongsList(GetTracksByGenresObject tracks, int id)
    {
        try
        {
            var musicList = new List<SoundDataObject>();
            // AnythingArray is used when it has items. Otherwise the values of the SoundList
            // dictionary are used, and if neither has items the list stays empty.
            if (tracks.Tracks.Data.AnythingArray?.Count > 0)
            {
                musicList = tracks.Tracks.Data.AnythingArray;
            }
            else if (tracks.Tracks?.Data.SoundList?.Count > 0)
            {
                musicList = tracks.Tracks.Data.SoundList.Values.ToList();
            }

            if (!(musicList.Count > 0))
            {
                // An empty genre shows the no-content message, not the last genre's songs.
                ListGenreSongs.Style = (Style)FindResource("StyleNoContent");
                // The shown list is cleared only when the answer is for the selected genre, so a
                // late empty answer for another genre changes nothing on screen.
                if (id == _selectedGenreId) ListGenreSongs.ItemsSource = null;
                ProgressBar.Visibility = Visibility.Collapsed;
                return;
            }

            // Title and Description are HTML-decoded. Every row starts with the Play icon, and the
            // favorite brush is red only when IsFavoriated is true, so false and null both give
            // gray.
            var list = musicList.Select(t => new SongDataClass
            {
                ItunesAffiliateUrl = t.ItunesAffiliateUrl,
                ThumbnailOriginal = t.ThumbnailOriginal,
                AudioLocationOriginal = t.AudioLocationOriginal,
                Publisher = t.Publisher,
                OrgDescription = t.OrgDescription,
                TimeFormatted = t.TimeFormatted,
                TagsDefault = t.TagsDefault,
                TagsArray = t.TagsArray,
                TagsFiltered = t.TagsFiltered,
                Url = t.Url,
                CategoryName = t.CategoryName,
                SecureUrl = t.SecureUrl,
                SongArray = t.SongArray,
                ItunesToken = t.ItunesToken,
                CountLikes = t.CountLikes,
                CountViews = t.CountViews,
                CountShares = t.CountShares,
                CountComment = t.CountComment,
                CountFavorite = t.CountFavorite,
                IsDisLiked = t.IsDisLiked,
                IsOwner = t.IsOwner,
                IsLiked = t.IsLiked,
                IsFavoriated = t.IsFavoriated,
                CanListen = t.CanListen,
                AlbumName = t.AlbumName,
                ItunesTokenUrl = t.ItunesTokenUrl,
                DeezerUrl = t.DeezerUrl,
                Comments = t.Comments,
                CountDislikes = t.CountDislikes,
                IsPurchased = t.IsPurchased,
                Src = t.Src,
                DisplayEmbed = t.DisplayEmbed,
                Id = t.Id,
                UserId = t.UserId,
                AudioId = t.AudioId,
                Title = IMethods.HtmlDecodestring(t.Title),
                Description = IMethods.HtmlDecodestring(t.Description),
                Tags = t.Tags,
                Thumbnail = t.Thumbnail,
                Availability = t.Availability,
                AgeRestriction = t.AgeRestriction,
                Time = t.Time,
                Views = t.Views,
                ArtistId = t.ArtistId,
                AlbumId = t.AlbumId,
                SortOrder = t.SortOrder,
                Price = t.Price,
                DemoDuration = t.DemoDuration,
                AudioLocation = t.AudioLocation,
                DemoTrack = t.DemoTrack,
                CategoryId = t.CategoryId,
                Registered = t.Registered,
                Size = t.Size,
                DarkWave = t.DarkWave,
                LightWave = t.LightWave,
                Shares = t.Shares,
                Spotlight = t.Spotlight,
                Ffmpeg = t.Ffmpeg,
                Lyrics = t.Lyrics,
                AllowDownloads = t.AllowDownloads,
                Duration = t.Duration,
                IsPlay = false,
                IsReported = t.IsReported,
                YoutubeUrl = t.YoutubeUrl,
                FavoritedColor = t.IsFavoriated is true ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636")) : new SolidColorBrush(Colors.Gray),
                isPlaying = MaterialDesignThemes.Wpf.PackIconKind.Play
            }).ToList();

            // Song thumbnails are saved under "Songs", the same folder name that GetImageFromCache
            // reads from.
            var urls = new List<string>();
            list.ForEach(a => urls.Add(a.Thumbnail));
            IMethods.SaveToLocal("Songs", urls);

            // For a genre already loaded, rows with a malformed AudioLocation are skipped. The
            // removal below compares against the full list, which still includes those skipped
            // rows, so an existing row whose new location is malformed is kept as it was.
            if (_genresMusicList.ContainsKey(id))
            {
                if (list.Count > 0)
                {
                    //Update Genres Songs List
                    foreach (var item in list)
                    {
                        //check empty AudioLocation
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;

                        // Matching is by Id. Only the thumbnail, title and category name of an
                        // existing row are refreshed, and new rows go to the top.
                        var existing = _genresMusicList[id].FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // refresh image
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImageSong = IMethods.GetImageFromCache("Songs",item.Thumbnail);
                            }

                            // refresh title, decoded when the list was built
                            if (existing.Title != item.Title) existing.Title = item.Title;

                            // refresh CategoryName
                            if (existing.CategoryName != item.CategoryName) existing.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            _genresMusicList[id].Insert(0, item);
                        }
                    }

                    _genresMusicList[id].RemoveAll(x => list.All(y => y.Id != x.Id));
                }
            }
            else
            {
                // On a genre's first load, rows with a malformed AudioLocation are left out before
                // the collection is stored.
                list.RemoveAll(soundData => !Uri.IsWellFormedUriString(soundData.AudioLocation, UriKind.RelativeOrAbsolute));

                _genresMusicList.Add(id, new ObservableCollection<SongDataClass>(list));

                // The list is shown only for the genre now selected (or the first one, before any
                // is selected), so a late answer for another genre changes nothing on screen. On
                // later refreshes ItemsSource is not changed here.
                if (id == _selectedGenreId || _selectedGenreId == 0)
                {
                    ListGenreSongs.ItemsSource = _genresMusicList[id];
                    _selectedGenreId = id;
                }
            }

            // Both the merge path and the first-load path end with the spinner hidden.
            ProgressBar.Visibility = Visibility.Collapsed;
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Shows any stored songs for id at once, or shows the spinner when none are stored, then
    /// requests the genre's tracks. LoadGenreSongsList applies only a 200 answer whose body is a
    /// GetTracksByGenresObject.
    /// </summary>
    private async Task GetGenresSongs_API(int id)
    {
        try
        {
            if (_genresMusicList.ContainsKey(id))
                if (_genresMusicList[id].Count > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Binding the stored instance means the later merge updates these rows in
                        // place, without a rebind.
                        ListGenreSongs.ItemsSource = _genresMusicList[id];
                        ProgressBar.Visibility = Visibility.Collapsed;
                    });
                }
                else
                {
                    Dispatcher.Invoke(() => { ProgressBar.Visibility = Visibility.Visible; });
                }
            else
                Dispatcher.Invoke(() => { ProgressBar.Visibility = Visibility.Visible; });

            var (apiStatus, respond) = await RequestsAsync.Tracks
                .GetTracksByGenresAsync(id.ToString(), "15", "0");
            if (apiStatus.Equals(200))
            {
                if (respond is GetTracksByGenresObject tracks)
                {
                    LoadGenreSongsList(tracks, id);
                }
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Sets the title and _selectedGenreId from the clicked genre, then fetches the genre list and
    /// that genre's songs again.
    /// </summary>
    private void ListGenres_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (ListGenres.SelectedItem is GenresDataClass selectedItem)
            {
                Dispatcher.Invoke(() => { ListGenreMusic_Title.Text = selectedItem.CateogryName; });

                _selectedGenreId = selectedItem.Id;

                // The lambda reads _selectedGenreId when it runs, not when it is queued, so if the
                // selection changes again in the meantime it loads the newer genre.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetGenresCategories_API, () => GetGenresSongs_API(_selectedGenreId)
                    });
                else
                {
                    // Here only the genre strip takes the no-connection style, and the songs list
                    // keeps what it showed.
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Selects the clicked row, resets the previously playing row's icon, records this row, flips
    /// its icon, then shows the song and starts the player on that genre's list.
    /// </summary>
    private void BtnPlay_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (sender is not Button senderButton) return;

            var item = senderButton.DataContext;
            if (ListGenreSongs.ItemContainerGenerator.ContainerFromItem(item) is not ListBoxItem row) return;
            {
                row.IsSelected = true;

                if (row.DataContext is not SongDataClass genreMusic)
                    return;

                // The row's own genre is the one whose list holds it, which the list shown may
                // still be while another genre's songs load.
                var genreId = _genresMusicList.First(g => g.Value.Contains(genreMusic)).Key;
                // This position is both the value stored in _previousPlayed and the start index
                // handed to the player.
                var index = _genresMusicList[genreId].IndexOf(genreMusic);

                // Genre ids are used as dictionary keys, and the code treats 0 as "nothing played
                // yet": LastOrDefault on an empty dictionary gives key 0. The last entry in
                // insertion order is taken as the row that was playing. Its icon is set back to
                // Play before the new row is marked.
                if (!_previousPlayed.Keys.LastOrDefault().Equals(0))
                {
                    // Looks up the earlier row by its stored index into that genre's list. A refresh
                    // may have shifted or shortened that list since, so a row no longer there is
                    // passed over, and the row found is only ever set back to Play.
                    var previousPlayed = _genresMusicList[_previousPlayed.LastOrDefault().Key].ElementAtOrDefault(_previousPlayed.LastOrDefault().Value);
                    if (previousPlayed != null)
                        previousPlayed.isPlaying = MaterialDesignThemes.Wpf.PackIconKind.Play;
                }

                // Keeps only the row played last, so the "last" entry is always the genre played
                // most recently (a removed key may come back in its old place, not at the end).
                _previousPlayed.Clear();
                _previousPlayed.Add(genreId, index);

                // The icon flips on every click, so clicking the same row twice leaves it showing
                // Pause, then Play. The earlier-row reset above also runs for the same row, so a
                // playing row shows Pause again after it.
                genreMusic.isPlaying = (genreMusic.isPlaying.Equals(MaterialDesignThemes.Wpf.PackIconKind.Play)) ? MaterialDesignThemes.Wpf.PackIconKind.Pause : MaterialDesignThemes.Wpf.PackIconKind.Play;

                // The song is shown on a worker thread, and the player starts in the continuation.
                // That continuation runs even if the first task faulted, and it receives a queue
                // name such as "_genresMusicList?id7" for genre 7.
                Task.Run(() => { MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(genreMusic)); }).ContinueWith((i) =>
                {
                    MainContext.AudioPlayer.InitializeTracks(_genresMusicList[genreId], $"_genresMusicList?id{genreId}",index, true);
                });
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Copies the alpha, red, green and blue channels unchanged from a System.Drawing color into a
    /// WPF color.
    /// </summary>
    private static Color ToMediaColor(System.Drawing.Color color)
    {
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Flips the row's favorite brush at once, based on its current IsFavoriated value, then starts
    /// the server call without awaiting it.
    /// </summary>
    private void BtnFavorite_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (sender is not Button senderButton) return;

            var item = senderButton.DataContext;
            if (ListGenreSongs.ItemContainerGenerator.ContainerFromItem(item) is not ListBoxItem row) return;

            if (row.DataContext is not SongDataClass genreSong)
                return;

            var apiHelper = new ApiHelper(MainContext, Dispatcher);

            Dispatcher.Invoke(() =>
            {
                // A value that is not true (false or null) turns the brush red, and true turns it
                // gray. IsFavoriated itself is not changed in this method.
                genreSong.FavoritedColor = genreSong.IsFavoriated != true
                    ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                    : new SolidColorBrush(Colors.Gray);
            });

            apiHelper.AddOrRemoveFavoriteTrack(genreSong).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }
}
