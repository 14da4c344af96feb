/*
 * Lets the user fill in a song's details, pick a thumbnail and publish a track whose audio path
 * the caller supplies. The constructor fills the genre and price lists from ListUtils and binds
 * the view to this object, whose properties raise PropertyChanged. Each combo box handler sets
 * TypeDialog and then calls OnSelection, which turns the chosen index or text into an id field.
 * Picking a thumbnail uploads it at once and keeps the returned path in PathImage. PublishOnClick
 * checks the fields and submits them with those ids. On success it removes this control and the
 * file-selection control from MainContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AutoMapper;
using DeepSoundClient;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using static DeepSoundClient.Classes.User.GenresObject;

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_UploadSong : INotifyPropertyChanged
{
    /// <summary>
    /// Set from ListUtils.GenresList in the constructor; OnSelection looks genres up by index in
    /// ListUtils.GenresList, so both must list genres in the same order.
    /// </summary>
    public ObservableCollection<DataGenres> GenresList
    {
        get => _GenresList;
        set
        {
            // Skips the notification when the same collection is assigned again, so bindings
            // refresh only on a real change; the other setters follow the same rule.
            if (Equals(_GenresList, value)) return;
            _GenresList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Display strings for prices, built in the constructor in the order of ListUtils.PriceList;
    /// OnSelection maps a chosen index back to that list, so the two orders must stay aligned.
    /// </summary>
    public ObservableCollection<string> PriceList
    {
        get => _PriceList;
        set
        {
            if (Equals(_PriceList, value)) return;
            _PriceList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Visible only after an image is picked, and always the opposite of AddImageVisibility,
    /// because ToggleAddImageOptions sets both together.
    /// </summary>
    public Visibility ThumbnailVisibility
    {
        get => _thumbnailVisibility;
        set
        {
            if(_thumbnailVisibility == value) return;
            _thumbnailVisibility = value;
            OnPropertyChanged();
        }
    }

    public Visibility AddImageVisibility
    {
        get => _addImageVisibility;
        set
        {
            if (_addImageVisibility == value) return;
            _addImageVisibility = value;
            OnPropertyChanged();
        }
    }

    private readonly MainWindow MainContext;
    public UserControl UcSelectFileToUpload { get; }
    private ObservableCollection<string> _PriceList = new ObservableCollection<string>();
    /// <summary>
    /// Fallback used when the site settings or their currency symbol are missing; the constructor
    /// overwrites it.
    /// </summary>
    private readonly string CurrencySymbol = "$";
    /// <summary>
    /// Sent as-is if Availability is never chosen. Index 0 (Public) sets "0" and any other index
    /// sets "1".
    /// </summary>
    private string Status = "0";
    /// <summary>
    /// Server-side thumbnail path returned by the upload; it stays empty until an upload succeeds,
    /// and Publish refuses to submit while it is empty.
    /// </summary>
    private string PathImage = "";
    private readonly string SongLocation = "";
    /// <summary>
    /// Names the combo box whose selection is being handled; each selection handler sets it just
    /// before calling OnSelection, which switches on it.
    /// </summary>
    private string TypeDialog = "";
    private string IdGenres = "";
    /// <summary>
    /// Submitted as "0" when no price is chosen; otherwise it holds the raw Price string of the
    /// chosen ListUtils.PriceList entry.
    /// </summary>
    private string IdPrice = "0";
    /// <summary>
    /// This field and IdAllowDownloads stay empty, and are submitted empty, when the user never
    /// picks a value.
    /// </summary>
    private string IdAgeRestriction = "";
    private string IdAllowDownloads = "";
    private ObservableCollection<DataGenres> _GenresList;
    private Visibility _addImageVisibility;
    private Visibility _thumbnailVisibility;

    #region Event 

    public UC_UploadSong(MainWindow mainContext, string title, string songLocation, UserControl ucSelectFileToUpload)
    {
        // Runs before InitializeComponent and before DataContext is set, so when the bindings
        // attach they find the thumbnail hidden and the add-image option shown.
        ToggleAddImageOptions(false);

        UcSelectFileToUpload = ucSelectFileToUpload;

        GenresList = ListUtils.GenresList;
        CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

        foreach (var price in ListUtils.PriceList)
        {
            // Three spellings of zero are shown as Free; any other price gets the currency prefix,
            // so "4.99" with "$" becomes "$4.99".
            if (price.Price == "0.00" || price.Price == "0.0" || price.Price == "0")
            {
                PriceList.Add("Free");
            }
            else
            {
                PriceList.Add(CurrencySymbol + price.Price);
            }
        }
      
        InitializeComponent();
        // Set after the lists and visibilities are filled, so the bindings attach to values that
        // are already populated.
        DataContext = this;

        ControlHelper.MakeMultiLineTextBox(DescriptionTextBox);
        ControlHelper.MakeMultiLineTextBox(LyricsTextBox);

        SongLocation = songLocation;
        MainContext = mainContext;

        TitleTextBox.Text = title;
    }

    private void ToggleAddImageOptions(bool isImageSelected)
    {
        // Show/hide the thumbnail and AddImageLabel
        ThumbnailVisibility = isImageSelected ? Visibility.Visible : Visibility.Collapsed;
        AddImageVisibility = isImageSelected ? Visibility.Collapsed : Visibility.Visible;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            GoBack();
        }
        catch (Exception ex)
        {
            IMethods.DisplayReportResultTrack(ex);
        }
    }

    private void GoBack()
    {
        // Removes only this control from MainContext and leaves UcSelectFileToUpload in place.
        MainContext.UC_RemoveAppended(this);
    }

    private void GoBackAndFinish()
    {
        GoBack();
        // Runs after a successful publish: this control is removed first, then the file-selection
        // control.
        MainContext.UC_RemoveAppended(UcSelectFileToUpload);
    }

    private async void UploadImage_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = @"c:\";
            // The first entry limits the list to .jpg files; the second lets any file be chosen.
            dlg.Filter = "Image files (*.jpg)|*.jpg|All Files (*.*)|*.*";
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == true)
            {
                string selectedFileName = dlg.FileName;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(selectedFileName);
                bitmap.EndInit();
                // The preview is shown before the upload finishes, so if the upload fails the
                // thumbnail is visible while PathImage keeps its previous value.
                ImageSongThumbnail.Source = bitmap;
                ToggleAddImageOptions(true);
                await UploadSongImage(dlg.FileName);
            }
        }
        catch (Exception ex)
        {
            IMethods.DisplayReportResultTrack(ex);
        }
    }

    private async Task UploadSongImage(string path)
    {
        var (apiStatus, respond) = await RequestsAsync.Tracks.UploadThumbnailAsync(path);
        // Only a 200 status with an UploadThumbnailObject response updates PathImage. Any other
        // status shows the error, and a 200 with another response type changes nothing.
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

    private async void PublishOnClick(object sender, RoutedEventArgs e)
    {
        // Created outside the try so that the finally block can use it to restore the button
        // label.
        var rm = new ResourceManager("DeepSoundDesktop.Language.LocalResource", Assembly.GetExecutingAssembly());

        try
        {
            var pleaseWait = rm.GetString("lblPleaseWait");
            // Disables the button and shows a waiting label; every early return below still runs
            // the finally block, which re-enables it.
            ControlHelper.SetEnabled(btnPublish, false, pleaseWait); //Please wait

            // Checks run in this order and stop at the first empty field: title, description,
            // tags, then the uploaded thumbnail path. Lyrics may be empty.
            if (string.IsNullOrEmpty(TitleTextBox.Text))
            {
                ShowMessage(rm.GetString("lblEmptySongTitle"));//Title Not Empty
                return;
            }
            if (string.IsNullOrEmpty(DescriptionTextBox.Text))
            {
                ShowMessage(rm.GetString("lblEmptySongDesc"));//Description Not Empty
                return;
            }
            if (string.IsNullOrEmpty(TagsTextBox.Text))
            {
                ShowMessage(rm.GetString("lblEmptySongTags"));//Tags Not Empty
                return;
            }
            if (string.IsNullOrEmpty(PathImage))
            {
                ShowMessage(rm.GetString("lblEmptySongThumbnail"));//Thumbnail Not Empty
                return;
            }

            // Choices the user never made are sent with their defaults: empty genre, age
            // restriction and download values, price "0" and status "0".
            var (apiStatus, respond) = await RequestsAsync.Tracks.SubmitTrackAsync(TitleTextBox.Text, DescriptionTextBox.Text, LyricsTextBox.Text, TagsTextBox.Text, PathImage, SongLocation, IdGenres, Status, IdAgeRestriction, IdAllowDownloads, IdPrice);
            if (apiStatus.Equals(200))
            {
                if (respond is SubmitTrackObject result)
                {
                    // A missing setting counts as "on". The conversion request goes to the retry
                    // helper and is not awaited here, so the control closes without waiting for
                    // it.
                    var ffmpegSystem = ListUtils.SettingsSiteList?.FfmpegSystem ?? "on";
                    if (ffmpegSystem == "on")
                        PollyController.RunRetryPolicyFunction(
                            new List<Func<Task>> { () => RequestsAsync.Tracks.ConvertTrackAsync(result.AudioId, result.SongLocation) },
                            retryCount: 4, everySecond: 4);

                    // Prefixes the site URL when the returned location lacks it, so "upload/a.mp3"
                    // becomes WebsiteUrl + "/upload/a.mp3". A location that already contains the
                    // URL is kept as it is.
                    result.TrackData.AudioLocation = !result.SongLocation.Contains(InitializeDeepSound.WebsiteUrl) ? InitializeDeepSound.WebsiteUrl + "/" + result.SongLocation : result.SongLocation;
                     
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
            var publish = rm.GetString("btn_Publish");
            ControlHelper.SetEnabled(btnPublish, true, publish);
        }
    }

    public void OnSelection(int itemId, string itemString)
    {
        try
        {
            // TypeDialog selects the field to update; Availability and DisplayEmbedCode have no
            // case, so those selections change nothing here.
            switch (TypeDialog)
            {
                case "Genres":
                    // An index outside the list throws, and the catch below reports the exception.
                    IdGenres = ListUtils.GenresList[itemId]?.Id.ToString();
                    break;
                case "Price":
                    IdPrice = ListUtils.PriceList[itemId]?.Price;
                    break;
                case "AgeRestriction":
                    // Stores the combo box position itself, so the order of the age restriction
                    // items decides the submitted values.
                    IdAgeRestriction = itemId.ToString();
                    break;
                case "AllowDownloads":
                    {
                        // Only the exact texts Yes and No are matched; any other text leaves the
                        // previous value.
                        switch (itemString)
                        {
                            case "Yes":
                                IdAllowDownloads = "1";
                                break;
                            case "No":
                                IdAllowDownloads = "0";
                                break;
                        }

                        break;
                    }
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }
    #endregion

    #region ConstraintSelectionComboBox

    private void GenreComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        TypeDialog = "Genres";
        var comboBox = sender as ComboBox;
        var index = comboBox.SelectedIndex;
        // The genre's display name is passed on, but OnSelection uses only the index for genres.
        var value = ((DataGenres)comboBox.SelectedValue).CateogryName;

        OnSelection(index, value);
    }

    private void AllowDownloadsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        TypeDialog = "AllowDownloads";
        var comboBox = sender as ComboBox;
        var index = comboBox.SelectedIndex;
        var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

        OnSelection(index, value);
    }

    private void AgeRestrictionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        TypeDialog = "AgeRestriction";
        var comboBox = sender as ComboBox;
        var index = comboBox.SelectedIndex;
        var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

        OnSelection(index, value);
    }

    private void AvailabilityComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        TypeDialog = "Availability";
        var comboBox = sender as ComboBox;
        var index = comboBox.SelectedIndex;
        var value = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

        // Public is index 0 and maps to "0". Private maps to "1".
        Status = index == 0 ? "0" : "1";

        // Status is set above because OnSelection has no Availability case.
        OnSelection(index, value);
    }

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
        // SelectedValue is the display string, such as Free or "$4.99"; OnSelection uses only the
        // index to fetch the raw price.
        var value = comboBox.SelectedValue.ToString();

        OnSelection(index, value);
    }
    #endregion
}
