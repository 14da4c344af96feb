/*
 * A WPF control that builds an album from uploaded audio files and publishes it together with its
 * tracks. Audio files are uploaded one at a time, picked in a dialog or dropped on the drop box,
 * and each successful upload adds a SongViewModel row to Songs, which ItemsControlSongs displays.
 * Album and song images are uploaded separately, and the server's thumbnail paths are stored.
 * Combo box handlers route album genre and price, and each row's settings, through the two
 * OnSelection overloads. Publish validates the album fields, creates the album once and keeps
 * AlbumId, then submits every row not yet uploaded with that id, and closes the control only when
 * all rows are uploaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DeepSoundClient;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model;
using DeepSoundDesktop.Helpers.Utils;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_UploadAlbum.xaml
    /// </summary>

    public partial class UC_UploadAlbum : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four Visibility properties below. They start at the enum's
        /// default value, Visible, until the constructor or a handler sets them.
        /// </summary>
        private Visibility thumbnailVisibility;
        private Visibility addImageVisibility;
        private Visibility selectFilesViewVisibility;
        private Visibility uploadSongViewVisibility;

        /// <summary>
        /// The host window. It is used to show API errors and to remove this control when the user
        /// returns or when every song is published.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Each setter returns early when the value is unchanged, so PropertyChanged is raised only
        /// on a real change.
        /// </summary>
        public Visibility ThumbnailVisibility { get => thumbnailVisibility; set { if (thumbnailVisibility == value) return; thumbnailVisibility = value; OnPropertyChanged(); } }
        public Visibility AddImageVisibility { get => addImageVisibility; set { if (addImageVisibility == value) return; addImageVisibility = value; OnPropertyChanged(); } }
        public Visibility SelectFilesViewVisibility { get => selectFilesViewVisibility; set { if (selectFilesViewVisibility == value) return; selectFilesViewVisibility = value; OnPropertyChanged(); } }
        public Visibility UploadSongViewVisibility { get => uploadSongViewVisibility; set { if (uploadSongViewVisibility == value) return; uploadSongViewVisibility = value; OnPropertyChanged(); } }
        private ObservableCollection<GenresObject.DataGenres> genresList;
        public ObservableCollection<GenresObject.DataGenres> GenresList { get => genresList; set { if (Equals(genresList, value)) return; genresList = value; OnPropertyChanged(); } }
        /// <summary>
        /// Display strings for the album price combo box. The constructor adds one entry per
        /// ListUtils.PriceList item in the same order, so a selected index also points at the
        /// matching raw price.
        /// </summary>
        private ObservableCollection<string> priceList = new();

        public ObservableCollection<string> PriceList { get => priceList; set { if (Equals(priceList, value)) return; priceList = value; OnPropertyChanged(); } }
        /// <summary>
        /// Rows for the uploaded audio files. The constructor sets this as
        /// ItemsControlSongs.ItemsSource, so adding or removing items updates the list on screen.
        /// </summary>
        public ObservableCollection<SongViewModel> Songs = new();

        /// <summary>
        /// Replaced in the constructor by the site setting when there is one; "$" is the fallback.
        /// </summary>
        private readonly string CurrencySymbol = "$";
        /// <summary>
        /// Server ids chosen in the album genre and price combo boxes. They stay empty until a
        /// selection is made, and BtnPublishOnClick treats an empty id as a missing field.
        /// </summary>
        private string IdGenres = "";
        private string IdPrice = "";

        /// <summary>
        /// Set by the two mode buttons. DropBox_Drop reads it when a drop happens, to decide
        /// whether the dropped paths are folders to expand or a single file.
        /// </summary>
        private bool IsUploadFolder;
        /// <summary>
        /// Set once the server has accepted the album. Together with a non-blank AlbumId, it makes
        /// a later Publish click skip album creation and upload only the remaining tracks.
        /// </summary>
        private bool IsAlbumCreated;
        private string AlbumId;
        /// <summary>
        /// The thumbnail path the server returned for the album image, not the local file path.
        /// Publishing is refused while it is empty.
        /// </summary>
        private string PathImage;
        /// <summary>
        /// Looks up localized strings by key for validation messages and button captions.
        /// </summary>
        private readonly ResourceManager ResourceMngr = new("DeepSoundDesktop.Language.LocalResource", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Bound lists and visibility values are prepared first. DataContext is set only after
        /// InitializeComponent, so the bindings read those values once they attach.
        /// </summary>
        public UC_UploadAlbum(MainWindow mainContext)
        {
            GenresList = ListUtils.GenresList;
            CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

            // No album image is chosen yet, so the thumbnail is hidden and the add-image prompt is
            // shown.
            ToggleAddImageOptions(false);

            foreach (var price in ListUtils.PriceList)
            {
                // A zero price in any of these three text forms becomes "Free". Any other price
                // gets the currency symbol in front: "4.99" with "$" gives "$4.99". Exactly one
                // entry is added per source price, which keeps the indexes aligned.
                if (price.Price == "0.00" || price.Price == "0.0" || price.Price == "0")
                {
                    PriceList.Add("Free");
                }
                else
                {
                    PriceList.Add(CurrencySymbol + price.Price);
                }
            }

            MainContext = mainContext;
            InitializeComponent();

            ControlHelper.MakeMultiLineTextBox(DescriptionTextBox);
            DataContext = this;

            // Both upload views start collapsed. A mode button shows the file selector, and the
            // first successful upload swaps it for the song list.
            UploadSongViewVisibility = Visibility.Collapsed;
            SelectFilesViewVisibility = Visibility.Collapsed;

            ItemsControlSongs.ItemsSource = Songs;
        }
        /// <summary>
        /// True shows the album thumbnail and hides the add-image prompt; false does the reverse.
        /// The two visibilities are always opposite.
        /// </summary>
        private void ToggleAddImageOptions(bool isImageSelected)
        {
            ThumbnailVisibility = isImageSelected ? Visibility.Visible : Visibility.Collapsed;
            AddImageVisibility = isImageSelected ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Clicking the drop area always uploads a single chosen file, whatever folder mode is set.
        /// </summary>
        private async void DropBox_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            await OpenMusicFiles();
        }

        private async Task OpenMusicFiles()
        {
            // Multiselect is not set, so only one file can be picked. Cancelling the dialog
            // uploads nothing.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "MP3 files (*.mp3)|*.mp3|All files (*.*)|*.*" };

            //show dialog
            if (openFileDialog.ShowDialog() == true)
            {
                await UploadSongAndNavigateToSongDetailPage(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Uploads one audio file. On status 200 with an UploadTrackObject, it appends a row
        /// holding the server's file name and path; the user fills in the row's other fields later.
        /// Any other status goes to the error display and exceptions are reported. Either way,
        /// execution continues to the lines that stop the progress bar.
        /// </summary>
        private async Task UploadSongAndNavigateToSongDetailPage(string fileName)
        {
            ProgressBarSongUpload.Visibility = Visibility.Visible;
            ProgressBarSongUpload.IsIndeterminate = true;
            try
            {
                var (apiStatus, respond) = await RequestsAsync.Tracks.UploadTrackAsync(fileName);
                if (apiStatus.Equals(200))
                {
                     var resultUpload = respond as UploadTrackObject;
                     if (resultUpload != null)
                     {
                         Songs.Add(new SongViewModel
                         {
                             FileName = resultUpload.FileName,
                             FileLocation = resultUpload.FilePath,
                         });
                         // Hides the file selector and shows the song list. Later uploads call it
                         // again with no visible effect, because the setters ignore unchanged
                         // values.
                         ShowUploadSongView();
                    }
                }
                else IMethods.DisplayAndHudErrorResult(MainContext, respond);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }

            // Reached after every outcome, so the bar never stays spinning after a failed upload.
            ProgressBarSongUpload.IsIndeterminate = false;
            ProgressBarSongUpload.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only drags that carry files are accepted: they get the Copy effect, and the border takes
        /// the hover color. The resource value is turned into a Color through its string form, so
        /// it must produce text that ColorConverter can parse.
        /// </summary>
        private void DropBox_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;

                var border = sender as Border;
                var color = Application.Current.FindResource("DefaultHoverColor");
                border.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color.ToString()));
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Restores the normal border color when a drag leaves without dropping.
        /// </summary>
        private void DropBox_DragLeave(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            var color = Application.Current.FindResource("DarkBrushType1");
            border.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color.ToString()));
        }

        private async void DropBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                    var border = sender as Border;
                    var color = Application.Current.FindResource("DarkBrushType1");
                    // The drop handler resets the border color itself before starting any upload.
                    border.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color.ToString()));

                    // In folder mode, Directory.GetFiles lists only the files directly inside each
                    // dropped path, with no extension filter, and every file is uploaded in turn.
                    // A dropped path that is not a directory makes GetFiles throw, which ends the
                    // whole handler in the catch below, so later paths are not processed.
                    if (IsUploadFolder)
                    {
                        foreach (var folderPath in files)
                        {
                            string[] allFiles = Directory.GetFiles(folderPath);
                            foreach (var file in allFiles)
                            {
                                await UploadSongAndNavigateToSongDetailPage(file);
                            }
                        }
                    }
                    else
                    {
                        // In single-file mode only the first dropped path is uploaded; the rest
                        // are ignored.
                        await UploadSongAndNavigateToSongDetailPage(files.FirstOrDefault());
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
                GoBack();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
        /// <summary>
        /// Finds the row that owns the clicked button by taking the button's ItemsControl container
        /// and reading its DataContext. That row is then removed from Songs. No request is sent;
        /// only the local row is dropped.
        /// </summary>
        private void BtnDeleteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = (Button)sender;
                var container = ItemsControlSongs.ContainerFromElement(button);
                var contentPresenter = (ContentPresenter)container;
                var selectedSong = (SongViewModel)contentPresenter.DataContext;

                Songs.Remove(selectedSong);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Removes this control from the host window. The return button uses it, and so does
        /// UploadAllTracks once every row is uploaded.
        /// </summary>
        private void GoBack()
        {
            MainContext.UC_RemoveAppended(this);
        }

        private void UploadImage_OnClick(object sender, RoutedEventArgs e)
        {
            OpenImageUploader(true);
        }

        private void UploadSongImage_OnClick(object sender, RoutedEventArgs e)
        {
            OpenImageUploader(false, sender);
        }

        /// <summary>
        /// Shared by the album image button and the per-song image buttons. sender is needed only
        /// for a song, to find its row. The chosen file is previewed from its local path straight
        /// away, then uploaded so the server's thumbnail path can be stored.
        /// </summary>
        private async void OpenImageUploader(bool isForAlbum, object sender = null)
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();

                // Configure open file dialog box
                dlg.InitialDirectory = "c:\\"; // Default directory
                dlg.Filter = "Image files (*.jpg)|*.jpg|All Files (*.*)|*.*"; // Filter files by extension
                dlg.RestoreDirectory = true;

                // Show open file dialog box
                bool? result = dlg.ShowDialog();
                // Process open file dialog box results
                if (result == true)
                {
                    // Open document
                    var selectedFileName = dlg.FileName;

                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(selectedFileName);
                    bitmap.EndInit();

                    if (isForAlbum)
                    {
                        ImageAlbumThumbnail.Source = bitmap;
                        await UploadSongImage(dlg.FileName, isForAlbum);
                        // The prompt is swapped for the thumbnail after the upload call returns
                        // without throwing. A non-200 upload still shows the thumbnail but leaves
                        // PathImage empty, so Publish then asks for a thumbnail.
                        ToggleAddImageOptions(true);
                    }
                    else
                    {
                        // Uses the same row lookup as BtnDeleteClick. The preview and visibility
                        // flags are set on the row before the upload, so the song shows its image
                        // even if the upload fails; only the row's PathImage records a successful
                        // upload.
                        var button = (Button)sender;
                        var container = ItemsControlSongs.ContainerFromElement(button);
                        var contentPresenter = (ContentPresenter)container;

                        var selectedSong = (SongViewModel)contentPresenter.DataContext;
                        selectedSong.ImageBitmap = bitmap;
                        selectedSong.ThumbnailVisibility = Visibility.Visible;
                        selectedSong.AddSongImageVisibility = Visibility.Collapsed;

                        await UploadSongImage(dlg.FileName, isForAlbum, selectedSong);
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Copies a System.Drawing bitmap into a WPF BitmapSource through a temporary GDI bitmap
        /// handle.
        /// </summary>
        public static BitmapSource BitmapToBitmapSource(System.Drawing.Bitmap source)
        {
            // Int32Rect.Empty converts the whole bitmap. The GDI handle is freed once it is copied.
            var hBitmap = source.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Win32 import that releases the handle created by GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Uploads a chosen image and stores the returned thumbnail path, on the album when
        /// isForAlbum is true and on the given row otherwise. songViewModel must be non-null in the
        /// row case. Exceptions are not caught here and reach the handler in OpenImageUploader.
        /// </summary>
        private async Task UploadSongImage(string path, bool isForAlbum, SongViewModel songViewModel = null)
        {
            var (apiStatus, respond) = await RequestsAsync.Tracks.UploadThumbnailAsync(path);
            if (apiStatus.Equals(200))
            {
                var resultUpload = respond as UploadThumbnailObject;
                if (resultUpload != null)
                {
                    if (isForAlbum)
                    {
                        PathImage = resultUpload.Thumbnail;
                    }
                    else
                    {
                        songViewModel.PathImage = resultUpload.Thumbnail;
                    }
                }
            }
            else IMethods.DisplayAndHudErrorResult(MainContext, respond);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters above call this
        /// with no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Selects folder mode and shows the file selector. The flag has to be set before the user
        /// drops, because DropBox_Drop reads it at drop time.
        /// </summary>
        private void BtnUploadFolderOnClick(object sender, RoutedEventArgs e)
        {
            ControlHelper.ShowClicked(btnUploadFolder, false);
            IsUploadFolder = true;
            ShowSelectFileOption();
            ControlHelper.ShowClicked(btnUploadFolder, true);
        }

        /// <summary>
        /// Selects single-file mode in the same way. Switching modes changes only how the next drop
        /// is handled, not files already uploaded.
        /// </summary>
        private void BtnAddSongsOnClick(object sender, RoutedEventArgs e)
        {
            ControlHelper.ShowClicked(btnAddSongs, false);
            IsUploadFolder = false;
            ShowSelectFileOption();
            ControlHelper.ShowClicked(btnAddSongs, true);
        }

        private void ShowSelectFileOption()
        {
            SelectFilesViewVisibility = Visibility.Visible;
        }

        private void ShowUploadSongView()
        {
            SelectFilesViewVisibility = Visibility.Collapsed;
            UploadSongViewVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Used by publish validation, which shows one message for the first missing field and
        /// stops there.
        /// </summary>
        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Disables the button while it works. Every path, including the validation returns, passes
        /// through finally, which restores the caption and re-enables the button. Fields are
        /// checked in this order: title, description, genre, price, thumbnail.
        /// </summary>
        private async void BtnPublishOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var pleaseWait = ResourceMngr.GetString("lblPleaseWait");
                ControlHelper.SetEnabled(btnPublish, false, pleaseWait);

                if (string.IsNullOrEmpty(TitleTextBox.Text))
                {
                    ShowMessage(ResourceMngr.GetString("lblEmptyAlbumTitle"));
                    return;
                }
                if (string.IsNullOrEmpty(DescriptionTextBox.Text))
                {
                    ShowMessage(ResourceMngr.GetString("lblEmptyAlbumDesc"));
                    return;
                }
                if (string.IsNullOrEmpty(IdGenres))
                {
                    ShowMessage(ResourceMngr.GetString("lblEmptyAlbumGenre"));
                    return;
                }
                if (string.IsNullOrEmpty(IdPrice))
                {
                    ShowMessage(ResourceMngr.GetString("lblEmptyPrice"));
                    return;
                }
                if(string.IsNullOrEmpty(PathImage))
                {
                    ShowMessage(ResourceMngr.GetString("lblEmptySongThumbnail"));
                    return;
                }

                //if any error or the Album creation fails, dont create a new Album on 2nd clicking of the button.
                if (IsAlbumCreated && !string.IsNullOrWhiteSpace(AlbumId))
                {
                    await UploadAllTracks();
                }
                else
                {

                    // On the first successful attempt, the album is created from the title and
                    // description text, the uploaded thumbnail path and the selected genre and
                    // price ids.
                    var (apiStatus, respond) = await RequestsAsync.Albums.SubmitAlbumAsync(TitleTextBox.Text, DescriptionTextBox.Text, PathImage, IdGenres, IdPrice);
                    if (apiStatus.Equals(200))
                    {
                        // The album is marked created as soon as the status is 200. If the
                        // response is not a SubmitAlbumObject, AlbumId stays unset, and the next
                        // click takes the creation path again because the check above also
                        // requires AlbumId.
                        IsAlbumCreated = true;

                        var result = respond as SubmitAlbumObject;
                        if (result != null)
                        {
                            AlbumId = result.AlbumId;
                            await UploadAllTracks();
                        }
                    }
                    else IMethods.DisplayAndHudErrorResult(MainContext, respond);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
            finally
            {
                var publish = ResourceMngr.GetString("btn_Publish");
                ControlHelper.SetEnabled(btnPublish, true, publish);
            }
        }

        /// <summary>
        /// Submits each row whose IsUploaded is false, one at a time with the album id, then closes
        /// the control only if every row is now uploaded. Rows that fail validation or the request
        /// keep IsUploaded false and show their own error, so the user can correct them and press
        /// Publish again. With an empty Songs both counts are 0, so the control closes at once.
        /// </summary>
        private async Task UploadAllTracks()
        {
            // This is a deferred query, evaluated as the loop runs. UploadSong changes only the
            // current row's IsUploaded, which the query has already moved past.
            var notUploadedSongs = Songs.Where(x => x.IsUploaded == false);
            foreach (var song in notUploadedSongs)
            {
                await UploadSong(song, AlbumId);
            }

            // With three rows of which two are uploaded, 2 != 3, so the control stays open.
            var isAllSongsUploaded = Songs.Where(x => x.IsUploaded).ToList().Count == Songs.Count;
            if (isAllSongsUploaded)
            {
                GoBack();
            }
        }

        /// <summary>
        /// Clears the row's previous error and success marks first, so a retry starts clean. Name,
        /// description, tags and thumbnail are checked in that order; the first missing one is
        /// shown on the row and no request is sent. Lyrics and the genre, status, age, download and
        /// price ids are passed as they are and may still be null.
        /// </summary>
        private async Task UploadSong(SongViewModel songViewModel, string albumId)
        {
            //error handle
            songViewModel.ShowError = Visibility.Collapsed;
            songViewModel.ErrorText = string.Empty;

            //success handle
            songViewModel.ShowSuccess = Visibility.Collapsed;

            try
            {
                if (string.IsNullOrEmpty(songViewModel.FileName))
                {
                    songViewModel.ShowError = Visibility.Visible;
                    songViewModel.ErrorText = ResourceMngr.GetString("lblEmptySongTitle");
                    return;
                }
                if (string.IsNullOrEmpty(songViewModel.SongDescription))
                {
                    songViewModel.ShowError = Visibility.Visible;
                    songViewModel.ErrorText = ResourceMngr.GetString("lblEmptySongDesc");
                    return;
                }
                if (string.IsNullOrEmpty(songViewModel.SongTags))
                {
                    songViewModel.ShowError = Visibility.Visible;
                    songViewModel.ErrorText = ResourceMngr.GetString("lblEmptySongTags");
                    return;
                }
                if (string.IsNullOrEmpty(songViewModel.PathImage))
                {
                    songViewModel.ShowError = Visibility.Visible;
                    songViewModel.ErrorText = ResourceMngr.GetString("lblEmptySongThumbnail");
                    return;
                }

                // The row's progress bar stays visible during the request and is hidden on each
                // path after it.
                songViewModel.ProgressBarVisibility = Visibility.Visible;
                var (apiStatus, respond) = await RequestsAsync.Tracks.SubmitTrackAsync(songViewModel.FileName, songViewModel.SongDescription, songViewModel.SongLyrics, songViewModel.SongTags, songViewModel.PathImage, songViewModel.FileLocation, songViewModel.IdGenres, songViewModel.Status, songViewModel.IdAgeRestriction, songViewModel.IdAllowDownloads, songViewModel.IdPrice, albumId);
                if (apiStatus.Equals(200))
                {
                    songViewModel.ProgressBarVisibility = Visibility.Hidden;

                    var result = respond as SubmitTrackObject;
                    if (result != null)
                    {
                        songViewModel.ShowSuccess = Visibility.Visible;

                        // Missing site settings count as "on".
                        string ffmpegSystem = ListUtils.SettingsSiteList?.FfmpegSystem ?? "on";

                        // The conversion request is handed to PollyController's retry function and
                        // is not awaited here, so the row is marked uploaded without waiting for
                        // it.
                        if (ffmpegSystem == "on")
                            PollyController.RunRetryPolicyFunction(new List<Func<Task>> { () => RequestsAsync.Tracks.ConvertTrackAsync(result.AudioId, result.SongLocation) });

                        // AudioLocation is made absolute. If SongLocation lacks WebsiteUrl, the
                        // result is WebsiteUrl + "/" + SongLocation; otherwise SongLocation is used
                        // unchanged. For example, "upload/a.mp3" becomes WebsiteUrl +
                        // "/upload/a.mp3".
                        result.TrackData.AudioLocation = !result.SongLocation.Contains(InitializeDeepSound.WebsiteUrl) ? InitializeDeepSound.WebsiteUrl + "/" + result.SongLocation : result.SongLocation;

                        // Reached only after a typed SubmitTrackObject response, so later Publish
                        // clicks skip this row.
                        songViewModel.IsUploaded = true;
                    }
                }
                else
                {
                    songViewModel.ProgressBarVisibility = Visibility.Hidden;
                    IMethods.DisplayAndHudErrorResult(MainContext, respond);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
                songViewModel.ProgressBarVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores a selection for one row; the SelectionType set by the calling handler decides
        /// which field is written. Genre and price look up the ListUtils lists by index, so the row
        /// combo boxes must list their items in the same order.
        /// </summary>
        public void OnSelection(SongViewModel viewModel, int itemId, string itemString)
        {
            try
            {
                if (viewModel.SelectionType == "Genres")
                {
                    viewModel.IdGenres = ListUtils.GenresList[itemId]?.Id.ToString();
                }
                else if (viewModel.SelectionType == "Price")
                {
                    viewModel.IdPrice = ListUtils.PriceList[itemId]?.Price;
                }
                else if (viewModel.SelectionType == "AgeRestriction")
                {
                    // The age restriction id is the item's position in the combo box: the third
                    // item gives "2".
                    viewModel.IdAgeRestriction = itemId.ToString();
                }
                else if (viewModel.SelectionType == "AllowDownloads")
                {
                    // The item text must match exactly. Any other text leaves IdAllowDownloads
                    // unchanged.
                    if (itemString == "Yes")
                    {
                        viewModel.IdAllowDownloads = "1";
                    }
                    else if (itemString == "No")
                    {
                        viewModel.IdAllowDownloads = "0";
                    }
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Album-level counterpart that writes IdGenres or IdPrice. For source prices "0.00" and
        /// "4.99", the box shows "Free" and "$4.99", and picking index 1 stores the raw "4.99". An
        /// index of -1, as when the selection is cleared, makes the list indexer throw; the catch
        /// reports it and the id keeps its old value.
        /// </summary>
        public void OnSelection(string type, int index)
        {
            try
            {
                if (type == "Genres")
                {
                    IdGenres = ListUtils.GenresList[index]?.Id.ToString();
                }
                else if (type == "Price")
                {
                    IdPrice = ListUtils.PriceList[index]?.Price;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }
        /// <summary>
        /// Same container lookup as BtnDeleteClick, written for combo boxes inside a row.
        /// </summary>
        private SongViewModel GetSelectedSong(object sender)
        {
            var comboBox = (ComboBox)sender;
            var container = ItemsControlSongs.ContainerFromElement(comboBox);
            // Null when the sender is not inside a generated row of ItemsControlSongs; the handlers
            // then ignore the event.
            if (container == null) return null;
            var contentPresenter = (ContentPresenter)container;
            var selectedSong = (SongViewModel)contentPresenter.DataContext;
            return selectedSong;
        }

        /// <summary>
        /// The row handlers share one pattern: find the row, set SelectionType, then pass the index
        /// and item text to OnSelection. Here the text is the genre's category name, which
        /// OnSelection does not use for genres.
        /// </summary>
        private void GenreComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "Genres";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((GenresObject.DataGenres)comboBox.SelectedValue).CateogryName;

            OnSelection(selectedSong, index, value);
        }

        /// <summary>
        /// The album combo boxes sit outside the row template, so they skip GetSelectedSong and
        /// pass only the index to the two-argument OnSelection.
        /// </summary>
        private void AlbumGenreComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;

            OnSelection("Genres", index);
        }

        private void AllowDownloadsComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "AllowDownloads";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            // The item's Content text, such as "Yes" or "No", is what OnSelection compares.
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

            OnSelection(selectedSong, index, value);
        }

        private void AgeRestrictionComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "AgeRestriction";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            // OnSelection stores the index itself as the row's age restriction id.
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

            OnSelection(selectedSong, index, value);
        }
        private void AvailabilityComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "Availability";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

            // Availability is stored here and not in OnSelection, which has no branch for it.
            // Index 0 ("Public") maps to "0"; "Private" maps to "1".
            selectedSong.Status = index == 0 ? "0" : "1";

            OnSelection(selectedSong, index, value);
        }
        /// <summary>
        /// OnSelection has no branch for "DisplayEmbedCode", so only SelectionType changes on the
        /// row.
        /// </summary>
        private void DisplayEmbedCodeComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "DisplayEmbedCode";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

            OnSelection(selectedSong, index, value);
        }

        private void PriceComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSong = GetSelectedSong(sender);
            if (selectedSong == null) return;

            selectedSong.SelectionType = "Price";

            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            // The value is the display string, such as "Free" or "$4.99"; OnSelection uses only
            // the index to pick the raw price.
            var value = comboBox.SelectedValue.ToString();

            OnSelection(selectedSong, index, value);
        }

        /// <summary>
        /// Same index-to-price lookup as the row handler, but the result goes to the album's
        /// IdPrice field.
        /// </summary>
        private void AlbumPriceComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;

            OnSelection("Price", index);
        }
    }
}
