/*
 * Extends several data objects (playlists, users, activity feed items, songs, albums, genres) with
 * extra display state that a WPF view can bind to. Each class implements INotifyPropertyChanged
 * itself, with its own PropertyChanged event and OnPropertyChanged method, so each can be bound
 * without a shared base. Every added property follows the same setter pattern: compare the stored
 * value with the incoming one, return early if they match, otherwise store it and raise
 * PropertyChanged. Because nothing is raised for an equal value, re-assigning the same image, text
 * or icon causes no refresh in bound views.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using DeepSoundDesktop.Properties;
using MaterialDesignThemes.Wpf;
using GenresObject = DeepSoundClient.Classes.User.GenresObject;

namespace DeepSoundDesktop.Helpers.Model
{
    namespace FodyClasses
    {
        /// <summary>
        /// Adds a cover image, a song-count caption and a privacy icon to playlist data. These
        /// values are kept only for display and sit alongside the inherited fields.
        /// </summary>
        public class PlaylistDataClass : PlaylistDataObject, INotifyPropertyChanged
        {
            private ImageSource bitmapImage;
            private string songCounter;
            /// <summary>
            /// Holds the enum's zero value until a caller assigns a real icon.
            /// </summary>
            private PackIconKind privacyIcon;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName makes the compiler pass the calling property's name, so the setters
            /// call this with no argument. With no subscribers, the null-conditional call raises
            /// nothing.
            /// </summary>
            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImage
            {
                get => bitmapImage;
                set
                {
                    // The static Equals is null-safe on both sides, so clearing an already null
                    // image returns here. ImageSource is a DependencyObject, which compares by
                    // reference, so a new image object showing the same picture still raises the
                    // event.
                    if (Equals(bitmapImage, value)) return;
                    bitmapImage = value;
                    OnPropertyChanged();
                }
            }

            public string SongCounter
            {
                get => songCounter;
                set
                {
                    // An ordinal comparison is case-sensitive and null-safe: changing "12 songs"
                    // to "12 Songs" raises the event, but null to null does not.
                    if (string.Equals(songCounter, value, StringComparison.Ordinal)) return;
                    songCounter = value;
                    OnPropertyChanged();
                }
            }

            public PackIconKind PrivacyIcon
            {
                get => privacyIcon;
                set
                {
                    if (privacyIcon == value) return;
                    privacyIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Adds an avatar image to user data, using the same notify-on-change setter as the other
        /// classes.
        /// </summary>
        public class UserDataClass : UserDataObject, INotifyPropertyChanged
        {
            private ImageSource bitmapImageAvatar;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImageAvatar
            {
                get => bitmapImageAvatar;
                set
                {
                    if (Equals(bitmapImageAvatar, value)) return;
                    bitmapImageAvatar = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Adds song and user images, a visibility flag and a play/pause icon to an activity item
        /// for the news feed list.
        /// </summary>
        public class NewsFeed : ActivityDataObject, INotifyPropertyChanged
        {
            private ImageSource bitmapImageSong;
            private ImageSource bitmapImageUser;
            /// <summary>
            /// Visibility's zero value is Visible, so an element bound to this is shown until the
            /// field is set to Hidden or Collapsed.
            /// </summary>
            private Visibility visibilityIsPro;
            /// <summary>
            /// Starts as the Play icon, so a freshly created item shows Play before any playback
            /// state is applied.
            /// </summary>
            private PackIconKind playingIcon = PackIconKind.Play;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImageSong
            {
                get => bitmapImageSong;
                set
                {
                    if (Equals(bitmapImageSong, value)) return;
                    bitmapImageSong = value;
                    OnPropertyChanged();
                }
            }

            public ImageSource BitmapImageUser
            {
                get => bitmapImageUser;
                set
                {
                    if (Equals(bitmapImageUser, value)) return;
                    bitmapImageUser = value;
                    OnPropertyChanged();
                }
            }

            public Visibility VisibilityIsPro
            {
                get => visibilityIsPro;
                set
                {
                    if (visibilityIsPro == value) return;
                    visibilityIsPro = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Holds an icon kind rather than a bool. Because the event name comes from
            /// CallerMemberName, it is raised as "isPlaying", and bindings must use that exact
            /// casing.
            /// </summary>
            public PackIconKind isPlaying
            {
                get => playingIcon;
                set
                {
                    if (playingIcon == value) return;
                    playingIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Adds a cover image, play icon, favourite brush and numeric counter to song data for list
        /// rows.
        /// </summary>
        public class SongDataClass : SoundDataObject, INotifyPropertyChanged
        {
            private ImageSource bitmapImageSong;
            private PackIconKind playingIcon = PackIconKind.Play;
            private SolidColorBrush favoritedColor;
            private int songCounter;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImageSong
            {
                get => bitmapImageSong;
                set
                {
                    if (Equals(bitmapImageSong, value)) return;
                    bitmapImageSong = value;
                    OnPropertyChanged();
                }
            }

            public PackIconKind isPlaying
            {
                get => playingIcon;
                set
                {
                    if (playingIcon == value) return;
                    playingIcon = value;
                    OnPropertyChanged();
                }
            }

            public SolidColorBrush FavoritedColor
            {
                get => favoritedColor;
                set
                {
                    // Brushes are DependencyObjects and compare by reference, so assigning a new
                    // brush of the same colour still notifies. Re-assigning the same brush
                    // instance does not.
                    if (Equals(favoritedColor, value)) return;
                    favoritedColor = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// This counter is an int, unlike the string SongCounter on playlists and albums, so
            /// callers format it themselves.
            /// </summary>
            public int SongCounter
            {
                get => songCounter;
                set
                {
                    if (songCounter == value) return;
                    songCounter = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Adds a cover image and a song-count caption to album data. It mirrors the playlist
        /// class.
        /// </summary>
        public class AlbumDataClass : DataAlbumsObject, INotifyPropertyChanged
        {
            private ImageSource bitmapImageAlbum;
            private string songCounter;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImageAlbum
            {
                get => bitmapImageAlbum;
                set
                {
                    if (Equals(bitmapImageAlbum, value)) return;
                    bitmapImageAlbum = value;
                    OnPropertyChanged();
                }
            }

            public string SongCounter
            {
                get => songCounter;
                set
                {
                    if (string.Equals(songCounter, value, StringComparison.Ordinal)) return;
                    songCounter = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The using alias makes GenresObject refer to the User namespace's type. This class
        /// therefore extends that type's nested DataGenres and adds an image, a text colour and a
        /// row count.
        /// </summary>
        public class GenresDataClass : GenresObject.DataGenres, INotifyPropertyChanged
        {
            private ImageSource bitmapImageGenre;
            private System.Windows.Media.Color foregroundColor;
            private int rowCount;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImageSource BitmapImageGenre
            {
                get => bitmapImageGenre;
                set
                {
                    if (Equals(bitmapImageGenre, value)) return;
                    bitmapImageGenre = value;
                    OnPropertyChanged();
                }
            }

            public System.Windows.Media.Color ForegroundColor
            {
                get => foregroundColor;
                set
                {
                    // The static Color.Equals compares the two colour values, so assigning an
                    // equal colour raises nothing.
                    if (System.Windows.Media.Color.Equals(foregroundColor, value)) return;
                    foregroundColor = value;
                    OnPropertyChanged();
                }
            }

            public int RowCount
            {
                get => rowCount;
                set
                {
                    if (rowCount == value) return;
                    rowCount = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
