/*
 * Holds the editable fields and UI state of one song in an upload form, raising PropertyChanged
 * whenever a value actually changes. Every property follows the same pattern: compare with the
 * stored value, return on a match, otherwise store and notify using a nameof literal. The
 * constructor fills in display defaults and builds the price choices from the shared lists in
 * ListUtils. It reads the currency symbol first, because each price label is composed from it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using DeepSoundClient.Classes.Common;
using DeepSoundDesktop.Helpers.Utils;
using GenresObject = DeepSoundClient.Classes.User.GenresObject;

namespace DeepSoundDesktop.Helpers.Model
{
    /// <summary>
    /// This is a standalone view model rather than a subclass of a data object, so every field it
    /// exposes is declared here.
    /// </summary>
    public class SongViewModel : INotifyPropertyChanged
    { 
        private string songId;

        public string SongId
        {
            get { return songId; }

            set
            {
                // For strings, == compares values and accepts null, so setting the same text or
                // null twice raises no event.
                if (value == songId) return;
                songId = value;
                // nameof fixes the event name at compile time, so renaming the property keeps the
                // event name in step.
                OnPropertyChanged(nameof(SongId));
            }
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }

            set
            {
                if (value == fileName) return;
                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        private string fileLocation;

        public string FileLocation
        {
            get { return fileLocation; }

            set
            {
                if (value == fileLocation) return;
                fileLocation = value;
                OnPropertyChanged(nameof(FileLocation));
            }
        }

        private string thumbnailPath;

        public string ThumbnailPath
        {
            get { return thumbnailPath; }

            set
            {
                if (value == thumbnailPath) return;
                thumbnailPath = value;
                OnPropertyChanged(nameof(ThumbnailPath));
            }
        }

        private string idGenres;

        public string IdGenres
        {
            get { return idGenres; }

            set
            {
                if (value == idGenres) return;
                idGenres = value;
                OnPropertyChanged(nameof(IdGenres));
            }
        }

        private string idPrice;

        public string IdPrice
        {
            get { return idPrice; }

            set
            {
                if (value == idPrice) return;
                idPrice = value;
                OnPropertyChanged(nameof(IdPrice));
            }
        }

        private string idAgeRestriction;

        public string IdAgeRestriction
        {
            get { return idAgeRestriction; }

            set
            {
                if (value == idAgeRestriction) return;
                idAgeRestriction = value;
                OnPropertyChanged(nameof(IdAgeRestriction));
            }
        }

        private string idAllowDownloads;

        public string IdAllowDownloads
        {
            get { return idAllowDownloads; }

            set
            {
                if (value == idAllowDownloads) return;
                idAllowDownloads = value;
                OnPropertyChanged(nameof(IdAllowDownloads));
            }
        }

        private string selectionType;

        public string SelectionType
        {
            get { return selectionType; }

            set
            {
                if (value == selectionType) return;
                selectionType = value;
                OnPropertyChanged(nameof(SelectionType));
            }
        }

        private string status;

        public string Status
        {
            get { return status; }

            set
            {
                if (value == status) return;
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private string songDescription;

        public string SongDescription
        {
            get { return songDescription; }

            set
            {
                if (value == songDescription) return;
                songDescription = value;
                OnPropertyChanged(nameof(SongDescription));
            }
        }

        private string songLyrics;

        public string SongLyrics
        {
            get { return songLyrics; }

            set
            {
                if (value == songLyrics) return;
                songLyrics = value;
                OnPropertyChanged(nameof(SongLyrics));
            }
        }

        private string songTags;

        public string SongTags
        {
            get { return songTags; }

            set
            {
                if (value == songTags) return;
                songTags = value;
                OnPropertyChanged(nameof(SongTags));
            }
        }

        private string pathImage;

        public string PathImage
        {
            get { return pathImage; }

            set
            {
                if (value == pathImage) return;
                pathImage = value;
                OnPropertyChanged(nameof(PathImage));
            }
        }

        private bool isUploaded;

        public bool IsUploaded
        {
            get { return isUploaded; }
            set
            {
                if (value == isUploaded) return;
                isUploaded = value;
                OnPropertyChanged(nameof(IsUploaded));
            }
        }

        private Visibility showError;

        public Visibility ShowError
        {
            get { return showError; }
            set
            {
                // Visibility is an enum, so this is a plain value comparison.
                if (showError == value) return;
                showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

        private Visibility showSuccess;

        public Visibility ShowSuccess
        {
            get { return showSuccess; }
            set
            {
                if (showSuccess == value) return;
                showSuccess = value;
                OnPropertyChanged(nameof(ShowSuccess));
            }
        }

        public string errorText;

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                // The ordinal comparison gives the same result as the == used by the other string
                // setters here.
                if (string.Equals(errorText, value, StringComparison.Ordinal)) return;
                errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private BitmapImage imageBitmap;

        public BitmapImage ImageBitmap
        {
            get { return imageBitmap; }
            set
            {
                // BitmapImage compares by reference, so only the same instance is treated as
                // unchanged.
                if (Equals(imageBitmap, value)) return;
                imageBitmap = value;
                OnPropertyChanged(nameof(ImageBitmap));
            }
        }

        private Visibility progressBarVisibility;

        public Visibility ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set
            {
                if (progressBarVisibility == value) return;
                progressBarVisibility = value;
                OnPropertyChanged(nameof(ProgressBarVisibility));
            }
        }

        private Visibility thumbnailVisibility;

        public Visibility ThumbnailVisibility
        {
            get { return thumbnailVisibility; }
            set
            {
                if (thumbnailVisibility == value) return;
                thumbnailVisibility = value;
                OnPropertyChanged(nameof(ThumbnailVisibility));
            }
        }

        private Visibility addSongImageVisibility;

        public Visibility AddSongImageVisibility
        {
            get { return addSongImageVisibility; }
            set
            {
                if (addSongImageVisibility == value) return;
                addSongImageVisibility = value;
                OnPropertyChanged(nameof(AddSongImageVisibility));
            }
        }

        private ObservableCollection<GenresObject.DataGenres> genresList;

        /// <summary>
        /// Assigned in the constructor from the shared list in ListUtils.
        /// </summary>
        public ObservableCollection<GenresObject.DataGenres> GenresList
        {
            get => genresList;
            set
            {
                if (Equals(genresList, value)) return;
                genresList = value;
                OnPropertyChanged(nameof(GenresList));
            }
        }

        /// <summary>
        /// Initialised here so the constructor can Add to it straight away without a null check.
        /// </summary>
        private ObservableCollection<string> priceList = new ObservableCollection<string>();

        public ObservableCollection<string> PriceList
        {
            get => priceList;
            set
            {
                if (Equals(priceList, value)) return;
                priceList = value;
                OnPropertyChanged(nameof(PriceList));
            }
        }

        /// <summary>
        /// Runs before any view subscribes, so the setters called here raise events that nobody
        /// receives. They only establish the starting values.
        /// </summary>
        public SongViewModel()
        {
            // Assigning the shared collection stores a reference to it, not a copy, so genres
            // added to or removed from it show up in every SongViewModel.
            GenresList = ListUtils.GenresList;

            // Hidden keeps the progress bar's layout space while Collapsed removes it, so the form
            // does not shift when the bar appears.
            ProgressBarVisibility = Visibility.Hidden;
            ThumbnailVisibility = Visibility.Collapsed;
            AddSongImageVisibility = Visibility.Visible;
            // These are set explicitly because the enum's zero value is Visible, which would
            // otherwise show both messages.
            ShowError = Visibility.Collapsed;
            ShowSuccess = Visibility.Collapsed;
            // Falls back to "$" when the settings object or its symbol is null. An empty symbol
            // does not trigger the fallback, because ?? only reacts to null.
            CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

            // Builds one label per entry in order, so an index in PriceList matches the same index
            // in ListUtils.PriceList. Only the exact strings "0.00", "0.0" and "0" become "Free".
            // For example, with symbol "€" the price "1.99" becomes "€1.99", while "0.000" becomes
            // "€0.000".
            foreach (var item in ListUtils.PriceList)
                if (item.Price == "0.00" || item.Price == "0.0" || item.Price == "0")
                    PriceList.Add("Free");
                else
                    PriceList.Add(CurrencySymbol + item.Price);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The initializer runs before the constructor body, which then overwrites the value with
        /// the site setting or its fallback.
        /// </summary>
        private string CurrencySymbol = "$";

        /// <summary>
        /// Callers pass the name explicitly through nameof, because this overload has no
        /// CallerMemberName default.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
