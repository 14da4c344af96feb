/*
 * Backs a WPF discover page with four horizontal lists: recommended, recently played and
 * new-release songs, plus artists. The constructor binds each list to an observable collection.
 * When a connection check passes, it hands two fetch methods to
 * PollyController.RunRetryPolicyFunction: the discover fetch feeds three song loaders and the
 * artist fetch feeds one artist loader. Each loader maps server records to display objects and
 * saves their images locally. It then merges them by Id into the shown collection, or builds a new
 * collection and rebinds the list when the shown one is empty. Scroll buttons pick a list by their
 * Tag and step it sideways, a play button starts playback with its list as the queue, and choosing
 * an artist opens an artist page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AutoMapper;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_Discover
    {
        /// <summary>
        /// Main window this page lives in; the play handler uses it to show the song and start the
        /// audio player, and the artist handler uses it to append the artist page.
        /// </summary>
        private readonly MainWindow MainContext;

        /// <summary>
        /// Shown recommended songs. The constructor binds it to ListRecommended, and
        /// LoadRecommendedList either merges into this instance or swaps in a new one and rebinds.
        /// Any code holding the old instance then no longer sees what is displayed.
        /// </summary>
        private ObservableCollection<SongDataClass> _recommended = new ObservableCollection<SongDataClass>();
        /// <summary>
        /// Shown recently played songs, bound to ListRecentlyPlayed. It follows the same
        /// merge-or-replace rule as the recommended collection, and the play handler copies it to
        /// build the playback queue.
        /// </summary>
        private ObservableCollection<SongDataClass> _recentlyPlayed = new ObservableCollection<SongDataClass>();
        /// <summary>
        /// Shown new-release songs, bound to ListNewReleases and replaced or merged by
        /// LoadNewReleasesList.
        /// </summary>
        private ObservableCollection<SongDataClass> _newReleases = new ObservableCollection<SongDataClass>();
        /// <summary>
        /// Shown artists, bound to ListArtists and replaced or merged by LoadArtistsList; its items
        /// are what the selection handler serializes for the artist page.
        /// </summary>
        private ObservableCollection<UserDataClass> _artists = new ObservableCollection<UserDataClass>();

        /// <summary>
        /// Builds the page, binds the empty collections so the lists exist before any data arrives,
        /// and starts both fetches. Any exception, including one from InitializeComponent, is
        /// passed to IMethods.DisplayReportResultTrack rather than escaping the constructor.
        /// </summary>
        public UC_Discover(MainWindow main)
        {
            try
            {
                this.MainContext = main;
                // Must run before the ItemsSource assignments below, because the named ListBox
                // fields are only set when the XAML is loaded here.
                InitializeComponent();

                ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                ListNewReleases.ItemsSource = _newReleases;
                ListArtists.ItemsSource = _artists;

                // Recommended is bound last, but all four bindings are in place before either
                // fetch starts, so a loader that merges always targets a bound collection.
                ListRecommended.ItemsSource = _recommended;

                // The connection is checked separately for each fetch. Each fetch is wrapped in
                // its own list so the two requests are handed to the runner one at a time.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { GetDiscover_API });

                // The artist fetch is independent of the discover fetch; a failing discover
                // request does not stop this one from being started.
                if (IMethods.CheckForInternetConnection())
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>> { GetArtists_API });
            }
            catch (Exception e)
            {
                // Reports the failure instead of rethrowing, so the page can still be shown with
                // whatever lists were bound.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Maps the recommended songs of a discover response into the shown collection. An empty
        /// response returns early and leaves the current list untouched rather than clearing it.
        /// </summary>
        private void LoadRecommendedList(DiscoverObject discover)
        {
            try
            {
                // A null Randoms or Recommended throws here and is reported by the catch below, so
                // the shown list is left unchanged in that case too.
                if (discover.Randoms.Recommended.Count <= 0) 
                    return;

                // Titles and descriptions are HTML-decoded once here, so the merge below compares
                // decoded text. Url takes SecureUrl and Shares takes CountShares.
                var items = discover.Randoms.Recommended.Select(t => new SongDataClass
                {
                    Id = t.Id,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                    Thumbnail = t.Thumbnail,
                    Url = t.SecureUrl,
                    Registered = t.Registered,
                    Time = t.Time,
                    Size = t.Size,
                    UserId = t.UserId,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    SecureUrl = t.SecureUrl,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    AgeRestriction = t.AgeRestriction,
                    AlbumId = t.AlbumId,
                    ArtistId = t.ArtistId,
                    Views = t.Views,
                    AudioId = t.AudioId,
                    AudioLocation = t.AudioLocation,
                    Publisher = t.Publisher,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    Availability = t.Availability,
                    CategoryId = t.CategoryId,
                    CategoryName = t.CategoryName,
                    Comments = t.Comments,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    CountLikes = t.CountLikes,
                    CountShares = t.CountShares,
                    CountViews = t.CountViews,
                    DarkWave = t.DarkWave,
                    Duration = t.Duration,
                    IsFavoriated = t.IsFavoriated,
                    IsPlay = t.IsPlay,
                    LightWave = t.LightWave,
                    Price = t.Price,
                    IsOwner = t.IsOwner,
                    IsPurchased = t.IsPurchased,
                    Shares = t.CountShares,
                    SongArray = t.SongArray,
                    Spotlight = t.Spotlight,
                    Tags = t.Tags,
                    TagsArray = t.TagsArray,
                    TagsDefault = t.TagsDefault,
                    TagsFiltered = t.TagsFiltered,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    CanListen = t.CanListen

                }).ToList();

                // Every thumbnail is handed to SaveToLocal, including those of songs dropped below
                // for a malformed AudioLocation. "Songs" is the same key GetImageFromCache reads
                // from above.
                var listImages = new List<string>();
                items.ForEach(a => listImages.Add(a.Thumbnail));
                IMethods.SaveToLocal("Songs", listImages);

                // Merges when something is already shown. When the shown list is empty, the else
                // branch rebuilds it instead.
                if (_recommended.Count > 0 && items.Count > 0)
                {
                    //If the list has already been created before, then update it
                    foreach (var item in items)
                    {
                        // Only songs with a well-formed AudioLocation are merged; a malformed one
                        // is neither updated nor inserted.
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            continue;

                        // Matching is by Id only. Other fields on an existing entry, such as
                        // counts or URLs, are not refreshed by this merge.
                        var existing = _recommended.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // The bitmap is reloaded only when the thumbnail path actually
                            // changed, which avoids a cache lookup for every unchanged song.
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
                            // New songs go to the front in arrival order, so each later one lands
                            // before the earlier. For example, new songs A then B end up shown as
                            // B, A, followed by the older entries.
                            _recommended.Insert(0, item);
                        }
                    }

                    //----------------------- Clear All Not Exited >> .RemoveAll  ------------------ >>
                    _recommended.RemoveAll(x => items.All(y => y.Id != x.Id));
                }
                else
                {
                    // Iterates over a copy so that removing from items inside the loop does not
                    // invalidate the enumerator.
                    foreach (var item in items.ToList())
                    {
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            items.Remove(item);
                    }

                    // A new collection is created rather than filling the bound one. That is why
                    // the next line must rebind; otherwise the list would keep showing the old
                    // instance.
                    _recommended = new ObservableCollection<SongDataClass>(items);

                    ListRecommended.ItemsSource = _recommended;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }
          
        /// <summary>
        /// Same mapping, image saving and merge-or-rebuild as the recommended loader, applied to
        /// the recently played songs of the discover response.
        /// </summary>
        private void LoadRecentlyPlayedList(DiscoverObject discover)
        {
            try
            {
                // RecentlyPlayed is a nullable value, so it is compared with null before .Value is
                // read. Nulls deeper in the chain throw and are reported by the catch.
                if (discover.RecentlyPlayed!=null && discover.RecentlyPlayed.Value.RecentlyPlayedClass.Data.Count > 0)
                {
                    var items = discover.RecentlyPlayed.Value.RecentlyPlayedClass.Data.Select(t => new SongDataClass
                    {
                        Id = t.Id,
                        BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                        Thumbnail = t.Thumbnail,
                        Url = t.SecureUrl,
                        Registered = t.Registered,
                        Time = t.Time,
                        Size = t.Size,
                        UserId = t.UserId,
                        Title = IMethods.HtmlDecodestring(t.Title),
                        SecureUrl = t.SecureUrl,
                        Description = IMethods.HtmlDecodestring(t.Description),
                        AgeRestriction = t.AgeRestriction,
                        AlbumId = t.AlbumId,
                        ArtistId = t.ArtistId,
                        Views = t.Views,
                        AudioId = t.AudioId,
                        AudioLocation = t.AudioLocation,
                        Publisher = t.Publisher,
                        AudioLocationOriginal = t.AudioLocationOriginal,
                        Availability = t.Availability,
                        CategoryId = t.CategoryId,
                        CategoryName = t.CategoryName,
                        Comments = t.Comments,
                        CountComment = t.CountComment,
                        CountFavorite = t.CountFavorite,
                        CountLikes = t.CountLikes,
                        CountShares = t.CountShares,
                        CountViews = t.CountViews,
                        DarkWave = t.DarkWave,
                        Duration = t.Duration,
                        IsFavoriated = t.IsFavoriated,
                        IsPlay = t.IsPlay,
                        LightWave = t.LightWave,
                        Price = t.Price,
                        IsOwner = t.IsOwner,
                        IsPurchased = t.IsPurchased,
                        Shares = t.CountShares,
                        SongArray = t.SongArray,
                        Spotlight = t.Spotlight,
                        Tags = t.Tags,
                        TagsArray = t.TagsArray,
                        TagsDefault = t.TagsDefault,
                        TagsFiltered = t.TagsFiltered,
                        ThumbnailOriginal = t.ThumbnailOriginal,
                        TimeFormatted = t.TimeFormatted,
                        CanListen = t.CanListen

                    }).ToList();

                    var listImages = new List<string>();
                    items.ForEach(a => listImages.Add(a.Thumbnail));
                    IMethods.SaveToLocal("Songs", listImages);

                    // When both lists hold songs, the new ones are merged into the bound
                    // collection and it is not rebound.
                    if (_recentlyPlayed.Count > 0 && items.Count > 0)
                    {
                        //If the list has already been created before, then update it
                        foreach (var item in items)
                        {
                            if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                                continue;

                            // The first shown song with the same Id is updated in place, so the
                            // player queue copies taken later see the new title and thumbnail.
                            var existing = _recentlyPlayed.FirstOrDefault(x => x.Id == item.Id);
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
                                // Inserted at the front, so newly played songs appear leftmost.
                                _recentlyPlayed.Insert(0, item);
                            }
                        }

                        //----------------------- Clear All Not Exited >> .RemoveAll  ------------------ >>
                        _recentlyPlayed.RemoveAll(x => items.All(y => y.Id != x.Id));
                    }
                    else
                    {
                        // Copying with ToList lets malformed entries be removed from items during
                        // the loop.
                        foreach (var item in items.ToList())
                        {
                            if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                                items.Remove(item);
                        }

                        // Replacing the field means the recently played play queue, which is
                        // copied from this field, uses the new songs from now on.
                        _recentlyPlayed = new ObservableCollection<SongDataClass>(items);

                        ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                    }
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Maps the new-release songs of a discover response into the shown collection. A null or
        /// empty array returns early and leaves what is shown unchanged.
        /// </summary>
        private void LoadNewReleasesList(DiscoverObject discover)
        {
            try
            {
                // The first half catches any null along the chain. The second half only matters
                // when the array exists, and returns for a count of zero.
                if (discover.NewReleases?.NewReleasesClass.Data?.AnythingArray == null || discover.NewReleases?.NewReleasesClass.Data?.AnythingArray.Count <= 0)
                    return;

                // The null existing above guarantees this chain is non-null here. The conditional
                // operators only repeat that existing.
                var items = discover.NewReleases?.NewReleasesClass.Data?.AnythingArray.Select(t => new SongDataClass
                {
                    Id = t.Id,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                    Thumbnail = t.Thumbnail,
                    Url = t.SecureUrl,
                    Registered = t.Registered,
                    Time = t.Time,
                    Size = t.Size,
                    UserId = t.UserId,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    SecureUrl = t.SecureUrl,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    AgeRestriction = t.AgeRestriction,
                    AlbumId = t.AlbumId,
                    ArtistId = t.ArtistId,
                    Views = t.Views,
                    AudioId = t.AudioId,
                    AudioLocation = t.AudioLocation,
                    Publisher = t.Publisher,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    Availability = t.Availability,
                    CategoryId = t.CategoryId,
                    CategoryName = t.CategoryName,
                    Comments = t.Comments,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    CountLikes = t.CountLikes,
                    CountShares = t.CountShares,
                    CountViews = t.CountViews,
                    DarkWave = t.DarkWave,
                    Duration = t.Duration,
                    IsFavoriated = t.IsFavoriated,
                    IsPlay = t.IsPlay,
                    LightWave = t.LightWave,
                    Price = t.Price,
                    IsOwner = t.IsOwner,
                    IsPurchased = t.IsPurchased,
                    Shares = t.CountShares,
                    SongArray = t.SongArray,
                    Spotlight = t.Spotlight,
                    Tags = t.Tags,
                    TagsArray = t.TagsArray,
                    TagsDefault = t.TagsDefault,
                    TagsFiltered = t.TagsFiltered,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    CanListen = t.CanListen

                }).ToList();

                // Saves every new-release thumbnail before filtering, under the same "Songs" key
                // used for the other song lists.
                var listImages = new List<string>();
                items.ForEach(a => listImages.Add(a.Thumbnail));
                IMethods.SaveToLocal("Songs", listImages);

                // Merge path: unlike the two other song loaders, CategoryName is not copied onto
                // existing entries here, only thumbnail and title.
                if (_newReleases.Count > 0 && items.Count > 0)
                {
                    //If the list has already been created before, then update it
                    foreach (var item in items)
                    {
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            continue;
                        
                        // Finds the shown entry with the same Id; a song appearing twice in the
                        // shown list would only have its first copy updated.
                        var existing = _newReleases.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            if (existing.Thumbnail != item.Thumbnail)
                            {
                                existing.Thumbnail = item.Thumbnail;
                                existing.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }

                            if (existing.Title != item.Title)
                                existing.Title = item.Title;
                        }
                        else
                        {
                            // Inserted at index zero, ahead of the entries that were already
                            // shown.
                            _newReleases.Insert(0, item);
                        }
                    }

                    //----------------------- Clear All Not Exited >> .RemoveAll  ------------------ >>
                    _newReleases.RemoveAll(x => items.All(y => y.Id != x.Id));
                }
                else
                {
                    // Filters out songs whose AudioLocation is not a well-formed URI before
                    // building the new collection.
                    foreach (var item in items.ToList())
                    {
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            items.Remove(item);
                    }

                    _newReleases = new ObservableCollection<SongDataClass>(items);

                    // Rebinding is needed because the field now points at a new collection object.
                    ListNewReleases.ItemsSource = _newReleases;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Maps an artist list response into the shown artists. Unlike the song loaders, there is
        /// no URI filter, so every returned user is kept.
        /// </summary>
        private void LoadArtistsList(DeepSoundClient.Classes.User.GetUserObject artists)
        {
            try
            {
                // An empty user list returns early, leaving the current artists on screen.
                if (artists.Data.UserList.Count <= 0) 
                    return;

                // A name that is exactly one space is replaced by Lbl_User followed by the Id. For
                // example, Id 42 shows as that label text with "42" appended. Any other name,
                // including an empty one, is only HTML-decoded.
                var items = artists.Data.UserList.Select(user => new UserDataClass
                    {
                        Name = user.Name == " " ?  LocalResource.Lbl_User + user.Id : IMethods.HtmlDecodestring(user.Name),
                        Username = user.Username,
                        CountryName = user.CountryName,
                        Email = user.Email,
                        Google = user.Google,
                        Language = user.Language,
                        About = IMethods.HtmlDecodestring(user.About),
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
                        BitmapImageAvatar = IMethods.GetImageFromCache("Users", user.Avatar),
                        IsBloked = user.IsBloked,
                        IsFollowing = user.IsFollowing,
                        LastFollowId = user.LastFollowId,
                    }
                ).ToList();

                // Collects every avatar and saves it under the "Users" key, which is the key
                // BitmapImageAvatar is read from above.
                var listImages = new List<string>();
                items.ForEach(a => listImages.Add(a.Avatar));
                IMethods.SaveToLocal("Users", listImages);

                // Merge path, used when artists are already shown and the response has at least
                // one.
                if (_artists.Count > 0 && items.Count > 0)
                {
                    //If the list has already been created before, then update it
                    foreach (var item in items)
                    {
                        var existing = _artists.FirstOrDefault(x => x.Id == item.Id);
                        if (existing != null)
                        {
                            // Only the bitmap is reloaded; the Avatar string on the existing entry
                            // keeps its earlier value. The same difference is therefore seen again
                            // on each later refresh.
                            if (existing.Avatar != item.Avatar)
                                existing.BitmapImageAvatar = IMethods.GetImageFromCache("Users", item.Avatar);

                            if (existing.Name != item.Name)
                                existing.Name = item.Name;
                        }
                        else
                        {
                            // Unknown artists are inserted at the front of the shown list.
                            _artists.Insert(0, item);
                        }
                    }

                    //----------------------- Clear All Not Exited >> .RemoveAll  ------------------ >>
                    _artists.RemoveAll(x => items.All(y => y.Id != x.Id));
                }
                else
                {
                    // Builds a fresh collection from all mapped artists and rebinds ListArtists to
                    // it on the next line.
                    _artists = new ObservableCollection<UserDataClass>(items);

                    ListArtists.ItemsSource = _artists;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #region Functions

        /// <summary>
        /// Fetches the discover data and feeds the three song loaders in order. Each loader catches
        /// its own exceptions, so one failing loader does not stop the next.
        /// </summary>
        private async Task GetDiscover_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Common.GetDiscoverAsync();
            // A status of 200 with a response of another type does nothing; no loader runs and
            // nothing is thrown.
            if (apiStatus == 200)
            {
                if (respond is DiscoverObject discover)
                {
                    LoadRecommendedList(discover);
                    LoadRecentlyPlayedList(discover);
                    LoadNewReleasesList(discover);
                }
            }
            else
            {
                // Any status other than 200 raises a plain exception, so the failure reaches the
                // runner this method was handed to instead of passing silently.
                throw new Exception();
            }
        }

        /// <summary>
        /// Fetches the artist list and passes it to LoadArtistsList. It follows the same status
        /// rule as the discover fetch: no effect on an unexpected type, an exception on any status
        /// other than 200.
        /// </summary>
        private async Task GetArtists_API()
        {
            // The two string arguments are passed as given to the client request.
            var (apiStatus, respond) = await RequestsAsync.User.GetArtistsAsync("15", "0");
            if (apiStatus.Equals(200))
            {
                if (respond is DeepSoundClient.Classes.User.GetUserObject artists)
                {
                    LoadArtistsList(artists);
                }
            }
            else
            {
                throw new Exception();
            }
        }
        #endregion

        //********************** Click *************************
        #region Click_Event

        private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag chooses the list. An unknown or missing Tag, or a sender that
                // is not a Button, leaves listBox null and the click does nothing.
                var btn = sender as Button;
                ListBox listBox = null;
                switch (btn?.Tag as string)
                {
                    case "Recommended":
                        listBox = ListRecommended;
                        break;
                    case "RecentlyPlayed":
                        listBox = ListRecentlyPlayed;
                        break;
                    case "NewReleases":
                        listBox = ListNewReleases;
                        break;
                    case "Artists":
                        listBox = ListArtists;
                        break;
                }
                if (listBox != null)
                {
                    // Positions are measured relative to this control, so the list and its items
                    // share one coordinate space.
                    var parentPos = listBox.TransformToAncestor(this).Transform(new Point());
                    // Scans left to right for the first item whose right edge passes the list's
                    // right edge, meaning the first one that is cut off or off-screen.
                    for (var index = 0; index < listBox.Items.Count; index++)
                    {
                        var item = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                        var itemPos = item?.TransformToAncestor(this).Transform(new Point()); 
                        // Example: a list at X 100 with width 500 has its right edge at 600. An
                        // item at X 550 and width 120 ends at 670, so it is the one scrolled into
                        // view.
                        if (!(itemPos.Value.X + item.ActualWidth > parentPos.X + listBox.ActualWidth)) continue;

                        listBox.ScrollIntoView(listBox.Items[index]);
                        // Stops after the first hit, so each click moves the view by one item.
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
        /// Mirror of the right-scroll handler: the same Tag lookup, but it searches for an item
        /// hidden past the left edge.
        /// </summary>
        private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                ListBox listBox = null;
                switch (btn?.Tag as string)
                {
                    case "Recommended":
                        listBox = ListRecommended;
                        break;
                    case "RecentlyPlayed":
                        listBox = ListRecentlyPlayed;
                        break;
                    case "NewReleases":
                        listBox = ListNewReleases;
                        break;
                    case "Artists":
                        listBox = ListArtists;
                        break;
                }

                if (listBox != null)
                {
                    var parentPos = listBox.TransformToAncestor(this).Transform(new Point());
                    // Scans from the last item backward, so the first match is the rightmost item
                    // that starts left of the list. That is the one just out of view.
                    for (var index = listBox.Items.Count - 1; index >= 0; index--)
                    {
                        var item = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                        var itemPos = item?.TransformToAncestor(this).Transform(new Point());
                        // Example: with the list's left edge at X 100, items starting at X 40 and
                        // X -80 both qualify. The backward scan reaches the one at 40 first and
                        // scrolls to it.
                        if (!(itemPos.Value.X < parentPos.X)) continue;
                        listBox.ScrollIntoView(listBox.Items[index]);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag existing ensures only the play button overlaid on a song image starts
                // playback.
                if (sender is not Button button || !button.Tag.Equals("Play/Stop"))
                     return;

                // The button sits inside an item template, so its DataContext is the song of the
                // item it belongs to.
                var data = button.DataContext; 
                // The lists are checked in order: recently played, then new releases, then
                // recommended. The first list that has a container for this song supplies both the
                // song and the queue.
                if (ListRecentlyPlayed.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem recentlyPlayedItem)
                {
                    // Selecting the item marks the tapped song in its list.
                    recentlyPlayedItem.IsSelected = true;
                    
                    var dataContext = recentlyPlayedItem.DataContext;
                    if (dataContext is SongDataClass recentlyPlayed)
                    {
                        // DisplaySongOnUi runs on a worker task. The queue is set up in a
                        // continuation, so it starts only after the song has been displayed. The
                        // continuation has no options, so it also runs when that task fails. The
                        // queue is a copy taken here, on the UI thread, so the continuation never
                        // reads the shown list while a refresh merges into it.
                        var queue = new ObservableCollection<SongDataClass>(_recentlyPlayed);
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(recentlyPlayed));
                        }).ContinueWith(i =>
                       {
                           // The queue name identifies which list playback came from. The index is
                           // looked up in the copy, so it matches the position the song had when
                           // the click happened.
                           MainContext.AudioPlayer.InitializeTracks(queue, "_discoverRecentlyPlayed", queue.IndexOf(recentlyPlayed), true);
                       });
                    }
                }
                else
                {
                    if (ListNewReleases.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem newReleaseItem)
                    {
                        newReleaseItem.IsSelected = true;

                        var dataContext = newReleaseItem.DataContext;
                        if (dataContext is SongDataClass newRelease)
                        {
                            // Follows the same display-then-queue sequence as the recently played
                            // branch, with a copy of the new releases and its own queue name.
                            var queue = new ObservableCollection<SongDataClass>(_newReleases);
                            Task.Run(() =>
                            {
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(newRelease));
                            }).ContinueWith(i =>
                            {
                                MainContext.AudioPlayer.InitializeTracks(queue, "_discoverNewReleases", queue.IndexOf(newRelease), true);
                            });
                        }
                    }
                    else
                    {
                        if (ListRecommended.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem recommendedItem)
                        {
                            recommendedItem.IsSelected = true;

                            var dataContext = recommendedItem.DataContext;
                            if (dataContext is SongDataClass recommended)
                            {
                                // Follows the same sequence for the recommended list, which is
                                // reached only when neither of the other two lists holds this
                                // song.
                                var queue = new ObservableCollection<SongDataClass>(_recommended);
                                Task.Run(() =>
                                {
                                    MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(recommended));
                                }).ContinueWith(i =>
                                {
                                    // If Mapper is null, DisplaySongOnUi receives null, but the
                                    // queue is still set up with the recommended copy.
                                    MainContext.AudioPlayer.InitializeTracks(queue, "_recommended", queue.IndexOf(recommended), true);
                                });
                            }
                        }
                    } 
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
          
        /// <summary>
        /// Opens the artist page for the chosen artist, handing the artist over as JSON text.
        /// </summary>
        private void ListArtists_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Returns when nothing is selected, which is also the case when this handler is
                // re-entered by the deselection below.
                if (ListArtists.SelectedItem is not UserDataClass artist)
                    return;

                // Serialized before the selection is cleared; the local variable holds the artist
                // either way.
                var json = JsonConvert.SerializeObject(artist);

                // Clearing the selection lets the same artist be chosen again later. It raises
                // this event once more, and that call returns at the type check above.
                ListArtists.SelectedItem = null;  
                var artistPage = new UC_Artist(MainContext, json);
                // The new page is handed to the main window to be appended to its content.
                MainContext.UC_Append(artistPage);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion
    }
}
