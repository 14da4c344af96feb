/*
 * A WPF user control for editing an already imported track's details. The constructor fills the
 * genre and price lists, builds the XAML and then copies the track's values into the form. Each
 * combo box handler records which list changed in TypeDialog and passes the selection to
 * OnSelection, which updates the string fields sent on save. Picking an image shows it at once and
 * uploads it; only a successful upload sets PathImage. Save checks the text fields, posts
 * everything to EditTrackAsync and, on success, asks the main window to remove this control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using Microsoft.Win32;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_EditImportedTrack.xaml
    /// </summary>
    public partial class UC_EditImportedTrack : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of every prefilled value and, through AudioId, of the track the save request
        /// edits; when it is null SetData leaves the form empty.
        /// </summary>
        private readonly SoundDataObject ImportedTrack;

        private Visibility _thumbnailVisibility;
        /// <summary>
        /// Raises PropertyChanged only when the value really changes; ToggleAddImageOptions always
        /// sets it opposite to AddImageVisibility.
        /// </summary>
        public Visibility ThumbnailVisibility
        {
            get { return _thumbnailVisibility; }
            set
            {
                if (_thumbnailVisibility == value) return;
                _thumbnailVisibility = value;
                OnPropertyChanged("ThumbnailVisibility");
            }
        }

        private Visibility _addImageVisibility;
        public Visibility AddImageVisibility
        {
            get { return _addImageVisibility; }
            set
            {
                if (_addImageVisibility == value) return;
                _addImageVisibility = value;
                OnPropertyChanged("AddImageVisibility");
            }
        }

        public UserControl UcImportMusic { get; }

        private ObservableCollection<GenresObject.DataGenres> _genresList;
        public ObservableCollection<GenresObject.DataGenres> GenresList
        {
            get { return _genresList; }
            set
            {
                if (Equals(_genresList, value)) return;
                _genresList = value;
                OnPropertyChanged("GenresList");
            }
        }

        /// <summary>
        /// Created inline because Init adds to it before any setter runs.
        /// </summary>
        private ObservableCollection<string> _priceList = new ObservableCollection<string>();
        public ObservableCollection<string> PriceList
        {
            get { return _priceList; }
            set
            {
                if (Equals(_priceList, value)) return;
                _priceList = value;
                OnPropertyChanged("PriceList");
            }
        }


        private string CurrencySymbol = "$";
        /// <summary>
        /// Values sent on save: Status goes out as "privacy", the Id fields as category, price, age
        /// and download flags; IdPrice starts at "0".
        /// </summary>
        private string Status = "0", PathImage = "", TypeDialog = "", IdGenres = "", IdPrice = "0", IdAgeRestriction = "", IdAllowDownloads = "";
        private MainWindow MainContext;

        /// <summary>
        /// Init must run before SetData, because SetData writes into controls that only exist after
        /// InitializeComponent and reads GenresList.
        /// </summary>
        public UC_EditImportedTrack(MainWindow mainContext, SoundDataObject importedTrack, UserControl ucImportMusic)
        {
            UcImportMusic = ucImportMusic;
            Init(mainContext);

            ImportedTrack = importedTrack;
            SetData();
        }


        private void Init(MainWindow mainContext)
        {
            MainContext = mainContext;

            // OnSelection later indexes ListUtils.GenresList by the genre combo's selected index,
            // which relies on this being the same list.
            GenresList = ListUtils.GenresList;
            CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

            //Price
            foreach (var price in ListUtils.PriceList)
            {
                // Any zero form of the price is shown as "Free", and anything else gets the
                // currency symbol prepended; for example "0.00" becomes "Free" and "1.99" becomes
                // "$1.99". The entries keep ListUtils.PriceList's order, so combo indices match
                // that list.
                if (price.Price == "0.00" || price.Price == "0.0" || price.Price == "0")
                {
                    PriceList.Add("Free");
                }
                else
                {
                    PriceList.Add(CurrencySymbol + price.Price);
                }
            }

            // Runs after both lists are filled, so the bindings find them already populated.
            InitializeComponent();
            // Lets the XAML bind to this control's properties such as GenresList, PriceList and
            // the two visibilities.
            DataContext = this;

            ControlHelper.MakeMultiLineTextBox(DescriptionTextBox);
            ControlHelper.MakeMultiLineTextBox(LyricsTextBox);
        }

        /// <summary>
        /// Setting each SelectedIndex below fires that combo's selection handler, which writes the
        /// Id fields and Status; the direct assignments at the end then overwrite them with the
        /// track's own values.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (ImportedTrack != null)
                {
                    PathImage = "";

                    //Thumbnail: a track without one shows the "Add image" prompt instead
                    if (!string.IsNullOrWhiteSpace(ImportedTrack.Thumbnail))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        // Needs an absolute URI; any other form throws, and the catch then reports
                        // it, leaving the fields below unfilled.
                        image.UriSource = new Uri(ImportedTrack.Thumbnail);
                        image.EndInit();
                        ImageSongThumbnail.Source = image;
                    }
                    // With a thumbnail the image is shown and the add-image prompt hidden; without
                    // one the reverse.
                    ToggleAddImageOptions(!string.IsNullOrWhiteSpace(ImportedTrack.Thumbnail));


                    TitleTextBox.Text = ImportedTrack.Title;
                    // Description and lyrics are HTML-decoded before display, while title and tags
                    // are shown as stored.
                    DescriptionTextBox.Text = IMethods.HtmlDecodestring(ImportedTrack.Description);
                    LyricsTextBox.Text = IMethods.HtmlDecodestring(ImportedTrack.Lyrics);
                    TagsTextBox.Text = ImportedTrack.Tags;


                    //Genres
                    var categoryName = IMethods.HtmlDecodestring(ImportedTrack.CategoryName);
                    var genre = GenresList.Where(d => d.CateogryName == categoryName).FirstOrDefault();
                    // When no genre matches, genre is null, IndexOf returns -1 and the combo box
                    // shows no selection.
                    GenreComboBox.SelectedIndex = GenresList.IndexOf(genre);

                    // Price
                    if (ImportedTrack.Price == 0)
                    {
                        // A zero price selects the first list entry.
                        PriceComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        // The price's string form must equal a list entry's text exactly; when
                        // nothing matches, price is null, IndexOf returns -1 and nothing is
                        // selected.
                        var price = ListUtils.PriceList.Where(d => d.Price == ImportedTrack.Price.ToString()).FirstOrDefault();
                        PriceComboBox.SelectedIndex = ListUtils.PriceList.ToList().IndexOf(price);
                    }


                    //AgeRestrictionComboBox
                    AgeRestrictionComboBox.SelectedIndex = ImportedTrack.AgeRestriction == 0 ? 0 : 1;

                    //AllowDownloadsComboBox: "Yes" is index 0, "No" index 1
                    AllowDownloadsComboBox.SelectedIndex = ImportedTrack.AllowDownloads == 0 ? 1 : 0;

                    //AvailabilityComboBox
                    AvailabilityComboBox.SelectedIndex = ImportedTrack.Availability == 0 ? 0 : 1;

                    // Status takes the raw availability value, not the 0/1 index the combo shows.
                    Status = ImportedTrack.Availability.ToString();

                    IdGenres = ImportedTrack.CategoryId.ToString();
                    IdPrice = ImportedTrack.Price.ToString();
                    IdAgeRestriction = ImportedTrack.AgeRestriction.ToString();
                    IdAllowDownloads = ImportedTrack.AllowDownloads.ToString();
                }
            }
            catch (Exception e)
            {
                // Failures go to the shared reporting helper, and any field not yet set keeps its
                // default.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Switches between the thumbnail preview and the add-image prompt, so exactly one of them
        /// is visible.
        /// </summary>
        private void ToggleAddImageOptions(bool isImageSelected)
        {
            ThumbnailVisibility = isImageSelected ? Visibility.Visible : Visibility.Collapsed;
            AddImageVisibility = isImageSelected ? Visibility.Collapsed : Visibility.Visible;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Leaves without saving; any edits made and any thumbnail already uploaded are not sent.
        /// </summary>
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

        private void GoBack()
        {
            // Asks the main window to take this control off its appended stack.
            MainContext.UC_RemoveAppended(this);
        }

        /// <summary>
        /// Closes this screen, back to the import screen that opened it (the Import tab's root).
        /// </summary>
        private void GoBackAndFinish()
        {
            GoBack();
        }


        #region Upload Image

        /// <summary>
        /// The local file is previewed before the upload starts, so a failed upload still leaves
        /// the preview shown while PathImage stays empty and save sends no thumbnail.
        /// </summary>
        private async void UploadImage_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog lists JPEG files first, with an "All Files" option as the
                // alternative.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    InitialDirectory = "c:\\",
                    Filter = "Image files (*.jpg)|*.jpg|All Files (*.*)|*.*",
                    RestoreDirectory = true
                };
                if (dlg.ShowDialog() == true)
                {
                    var selectedFileName = dlg.FileName;
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(selectedFileName);
                    bitmap.EndInit();
                    ImageSongThumbnail.Source = bitmap;
                    ToggleAddImageOptions(true);

                    // Awaited inside the try, so exceptions thrown during the upload reach this
                    // handler's catch instead of escaping the async void method.
                    await UploadSongImage(dlg.FileName);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
        #endregion


        #region API

        /// <summary>
        /// Only a 200 status whose response is an UploadThumbnailObject stores the returned
        /// thumbnail path; any other status is shown as an error, and a 200 with another response
        /// type changes nothing.
        /// </summary>
        private async Task UploadSongImage(string path)
        {
            var (apiStatus, respond) = await RequestsAsync.Tracks.UploadThumbnailAsync(path);
            if (apiStatus.Equals(200))
            {
                if (respond is UploadThumbnailObject resultUpload)
                    PathImage = resultUpload.Thumbnail;
            }
            else
            {
                IMethods.DisplayAndHudErrorResult(MainContext, respond);
            }
        }

        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// The button is disabled with a "please wait" label at the start, and the finally block
        /// restores it even when validation returns early.
        /// </summary>
        private async void BtnSaveOnClick(object sender, RoutedEventArgs e)
        {
            var rm = new ResourceManager("DeepSoundDesktop.Language.LocalResource", System.Reflection.Assembly.GetExecutingAssembly());
            try
            {
                var pleaseWait = rm.GetString("lblPleaseWait");
                ControlHelper.SetEnabled(btnSave, false, pleaseWait);


                // IsNullOrEmpty lets whitespace-only text pass, so only truly empty fields are
                // rejected.
                if (string.IsNullOrEmpty(TitleTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongTitle"));
                    return;
                }

                if (string.IsNullOrEmpty(DescriptionTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongDesc"));
                    return;
                }
                if (string.IsNullOrEmpty(TagsTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongTags"));
                    return;
                }


                // Text comes straight from the text boxes, and the other values come from the
                // fields that the selection handlers and SetData maintain.
                var dictionary = new Dictionary<string, string>
                {
                    {"title", TitleTextBox.Text},
                    {"description", DescriptionTextBox.Text},
                    {"tags", TagsTextBox.Text},
                    {"category_id", IdGenres},
                    {"privacy", Status},
                    {"age_restriction", IdAgeRestriction},
                    {"song-price", IdPrice},
                    {"lyrics", LyricsTextBox.Text},
                    {"allow_downloads", IdAllowDownloads},
                };

                // The thumbnail key is added only after a successful upload; otherwise it is left
                // out of the request.
                if (!string.IsNullOrEmpty(PathImage)) // Upload Custom image
                {
                    dictionary.Add("song-thumbnail", PathImage);
                }
                //Api
                var (apiStatus, respond) = await RequestsAsync.Tracks.EditTrackAsync(ImportedTrack.AudioId, false, dictionary);
                // The screen closes only when the status is 200 and the response is an
                // EditTrackObject; any other status shows the error and keeps the form open.
                if (apiStatus.Equals(200))
                {
                    if (respond is EditTrackObject)
                    {
                        GoBackAndFinish();
                    }
                }
                else
                {
                    IMethods.DisplayAndHudErrorResult(MainContext, respond);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
            finally
            {
                // Restores the localized "Save" label in every outcome.
                var save = rm.GetString("lblSave");
                ControlHelper.SetEnabled(btnSave, true, save);
            }
        }
        #endregion


        /// <summary>
        /// Branches on TypeDialog, which the calling handler sets first. "Availability" and
        /// "DisplayEmbedCode" have no branch, so for them nothing changes here.
        /// </summary>
        public void OnSelection(int itemId, string itemString)
        {
            try
            {
                if (TypeDialog == "Genres")
                {
                    // Uses the combo index as a position in the shared genre list and stores that
                    // genre's Id.
                    IdGenres = ListUtils.GenresList[itemId]?.Id.ToString();
                }
                else if (TypeDialog == "Price")
                {
                    // Stores the list's raw price text, for example "0.00" when "Free" is chosen,
                    // rather than the displayed string.
                    IdPrice = ListUtils.PriceList[itemId]?.Price;
                }
                else if (TypeDialog == "AgeRestriction")
                {
                    // The selected index itself becomes the age restriction value: 0 for the first
                    // item, 1 for the second.
                    IdAgeRestriction = itemId.ToString();
                }
                else if (TypeDialog == "AllowDownloads")
                {
                    // "Yes" maps to "1" and "No" to "0"; any other text leaves IdAllowDownloads
                    // unchanged.
                    if (itemString == "Yes")
                    {
                        IdAllowDownloads = "1";
                    }
                    else if (itemString == "No")
                    {
                        IdAllowDownloads = "0";
                    }
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Sets TypeDialog before calling OnSelection, because OnSelection branches on it; the
        /// value passed is the genre's name.
        /// </summary>
        private void GenreComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Genres";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((GenresObject.DataGenres)comboBox.SelectedValue).CateogryName;
            OnSelection(index, value);
        }

        /// <summary>
        /// The item's content text, "Yes" or "No", is what decides the stored flag.
        /// </summary>
        private void AllowDownloadsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AllowDownloads";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();
            OnSelection(index, value);
        }

        /// <summary>
        /// Only the index matters here; OnSelection ignores the content text for age restriction.
        /// </summary>
        private void AgeRestrictionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AgeRestriction";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();
            OnSelection(index, value);



        }

        /// <summary>
        /// Status is set in this handler because OnSelection has no branch for availability.
        /// </summary>
        private void AvailabilityComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Availability";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();
            // The first item ("Public") maps to "0" and the second ("Private") maps to "1".
            Status = index == 0 ? "0" : "1";
            OnSelection(index, value);
        }

        /// <summary>
        /// Updates no field, because OnSelection has no matching branch.
        /// </summary>
        private void DisplayEmbedCodeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "DisplayEmbedCode";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();
            OnSelection(index, value);
        }

        private void PriceComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Price";
            var comboBox = sender as ComboBox;
            var index = comboBox.SelectedIndex;
            // The value is the displayed string, such as "Free" or "$1.99", but OnSelection uses
            // only the index for prices.
            var value = comboBox.SelectedValue.ToString();
            OnSelection(index, value);
        }
    }
}
