/*
 * Plays a queue of songs through NAudio for the main window and keeps the window's play icon,
 * progress slider and time labels in step with playback. InitializeTracks, InitializePlaylist or
 * InitializeAlbum either load a new list or, when the same list is already loaded, merge in new
 * items and then toggle the current song or switch to another one. OutputInitializer then releases
 * the previous output, opens the song's cached path, optionally starts it and reports it as
 * recently played. A one-second DispatcherTimer moves the progress display and pauses paid songs
 * that the user neither owns nor bought once they reach ten seconds. When a song stops at its end
 * the next one starts, wrapping to the first, and shuffle swaps in a randomly ordered copy while
 * keeping the loaded order for restoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using NAudio.Wave;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundClient;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Helpers.Utils;
using System.Collections.ObjectModel;
using static System.Net.Mime.MediaTypeNames;
using System.Threading;
using NAudio.MediaFoundation;
using DeepSoundClient.Requests;
using NAudio.CoreAudioApi;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace DeepSoundDesktop.Functions
{
    /// <summary>
    /// At most one reader and one output are open at a time, because OutputInitializer calls
    /// Dispose on the previous pair before it opens the next.
    /// </summary>
    public class AudioPlayer
    {
        private readonly MainWindow MainContext;
        /// <summary>
        /// Ticks once a second on the dispatcher thread. TogglePlayPause starts and stops it, and
        /// the tick stops it itself when a paid preview reaches its limit.
        /// </summary>
        private readonly DispatcherTimer PlayTimer;
        private MediaFoundationReader AudioFileReader;
        private WaveOutEvent Output;
        private DeepSoundClient.Classes.Global.SoundDataObject CurrentTrack;
        /// <summary>
        /// Static, so it is shared by every AudioPlayer instance. It indexes TrackList, which may
        /// be the shuffled copy rather than the loaded order.
        /// </summary>
        private static int CurrentTrackIndex { get; set; }
        /// <summary>
        /// After a load this refers to the caller's own collection object rather than a copy, until
        /// ShuffleList replaces it with a new one.
        /// </summary>
        private ObservableCollection<SongDataClass> TrackList { get; set; }
        private bool Shuffled { get; set; }
        /// <summary>
        /// The loaded list in its loaded order; ShuffleList puts it back into TrackList when
        /// shuffle is turned off.
        /// </summary>
        private ObservableCollection<SongDataClass> BackupList { get; set; }
        /// <summary>
        /// Goes false once SetAudioMute or SetAudioVolume sets the volume to zero.
        /// </summary>
        public bool HasAudio => Output.Volume > 0;
        public bool isPlaying => Output.PlaybackState.Equals(PlaybackState.Playing);

        /// <summary>
        /// Each Initialize method sets these two ids at its end, leaving at most one of them
        /// non-empty.
        /// </summary>
        public String PlayingPlaylistId = "";
        public String PlayingAlbumId = "";

        /// <summary>
        /// Identifies the loaded list: the caller's trackType for plain lists, or
        /// "_playlist"/"_album" followed by the id. It starts empty, so the first load with a
        /// non-empty type takes the reload branch.
        /// </summary>
        private string TrackType = "";
        /// <summary>
        /// When true, NextSong and PreviousSong keep the index, so the same song is reopened from
        /// the start.
        /// </summary>
        public bool isRepeat = false;

        /// <summary>
        /// Nothing is opened here. The reader and output are created by OutputInitializer when the
        /// first song loads, and the timer runs only after TogglePlayPause starts playback.
        /// </summary>
        public AudioPlayer(MainWindow main)
        {
            MainContext = main;
            TrackList = new ObservableCollection<SongDataClass>();
            PlayTimer = new DispatcherTimer{Interval = TimeSpan.FromMilliseconds(1000)};
            PlayTimer.Tick += PlayTimer_Tick;
        }

        /// <summary>
        /// Example: a song priced 2 that is neither owned nor purchased, at 10.4 seconds. All three
        /// flags are true, CheckPopOut pauses playback and returns true, and the timer stops.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                bool paidSong = CurrentTrack?.Price != 0;

                bool notOwnSong = CurrentTrack?.IsOwner != true;
                bool notPurchased = CurrentTrack?.IsPurchased != true;

                // Because && short-circuits, CheckPopOut, which pauses as a side effect, runs only
                // for paid songs that are neither owned nor purchased.
                bool checkpopout = paidSong && notOwnSong && notPurchased && CheckPopOut();
                if (!checkpopout)
                { 
                    // A paused or stopped output leaves the labels and the slider as they are.
                    if (Output != null && Output.PlaybackState != PlaybackState.Playing) 
                        return;
                    if (AudioFileReader != null)
                    {
                        if (AudioFileReader?.CurrentTime.TotalSeconds == 0)
                        {
                            MainContext.ProgressCurrentDuration.Text = "00:00";
                            MainContext.SliderSongProgress.Value = 0;
                        }
                        else
                        {
                            // The slider value is in seconds, matching the Maximum that
                            // OutputInitializer sets from GetLengthInSeconds.
                            MainContext.ProgressCurrentDuration.Text = MusicUtils.SecondsToTimer(AudioFileReader.CurrentTime.TotalSeconds);
                            MainContext.SliderSongProgress.Value = AudioFileReader.CurrentTime.TotalSeconds;
                        }
                    }
                }
                else
                {
                    PlayTimer.Stop();
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Enforces the ten-second preview. At 10 seconds or later it pauses, shows zero on the
        /// label and slider without seeking the reader, and asks the window to show the paid-song
        /// popup. Below 10 seconds, or if anything throws, it returns false and the tick carries on
        /// updating.
        /// </summary>
        private bool CheckPopOut()
        {
            try 
            {
                if (AudioFileReader.CurrentTime.TotalSeconds >= 10)
                {
                    Pause();
                    MainContext.ProgressCurrentDuration.Text = MusicUtils.SecondsToTimer(0);
                    MainContext.SliderSongProgress.Value = 0;
                    MainContext.ShowPaidSongPopOut();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
                return false;
            } 
        }


        /// <summary>
        /// Once "_searchedSongs" is the loaded type, every call takes the reload branch. Example:
        /// the queue is [A,B,C], B is playing and the same type arrives with [A,B,C,D] and index 3.
        /// D is appended, its queue index 3 differs from 1, so B's row icon is reset and D is
        /// opened.
        /// </summary>
        public void InitializeTracks(ObservableCollection<SongDataClass> listTracks,
            string trackType, int currentTrackIndex, bool play = true)
        {
            try
            {
                if (!TrackType.Equals(trackType) || TrackType.Equals("_searchedSongs"))
                {
                    // This must run while CurrentTrack and TrackList still hold the old song,
                    // because it finds the old song's row by Id and sets its icon back to Play.
                    ResetPrevious();

                    TrackType = trackType;
                    // Both fields refer to the caller's collection. BackupList is what ShuffleList
                    // later restores.
                    TrackList = BackupList = listTracks;
                    CurrentTrackIndex = currentTrackIndex;
                    // An index outside the list makes the indexer throw
                    // ArgumentOutOfRangeException, which the catch below reports.
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if(CurrentTrack is null) return;
                    // With play false the song is loaded and shown but not started.
                    OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation, play);
                }
                else
                {
                    // Songs whose Id is already queued are skipped, so passing the same list again
                    // adds nothing. The add is marshalled to the window's dispatcher thread.
                    var newItems = listTracks.Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                    if (newItems.Count > 0)
                        MainContext.Dispatcher.Invoke(() =>
                        {
                            TrackList.AddRange(newItems);
                        });

                    // The index is into the caller's list, which may be ordered otherwise than the
                    // queue, so the same track is found in the queue by its Id.
                    currentTrackIndex = TrackList.IndexOf(TrackList.First(c => c.Id == listTracks[currentTrackIndex].Id));

                    // Choosing the song that is already current toggles play and pause instead of
                    // reopening it.
                    if (CurrentTrackIndex.Equals(currentTrackIndex))
                    {
                        TogglePlayPause();
                    }
                    else
                    {
                        ResetPrevious();
                        CurrentTrackIndex = currentTrackIndex;
                        if (CurrentTrack is null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation, play);
                    }
                }

                // A plain list is playing, so both the album id and the playlist id are cleared.
                PlayingAlbumId = "";
                PlayingPlaylistId = "";
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Follows the same flow as InitializeTracks, but it is keyed by playlist id and a load
        /// always starts playback. New playlist items are merged only when the chosen song is
        /// already the current one.
        /// </summary>
        public void InitializePlaylist(ObservableCollection<SongDataClass> playlist, string playlistId, int index = 0)
        {
            try
            {
                // TrackType holds "_playlist" and the playlist id here, so the list is reloaded
                // only when a different playlist, or a non-playlist list, was loaded before.
                if (!TrackType.Equals("_playlist" + playlistId))
                {
                    ResetPrevious();

                    TrackType = "_playlist" + playlistId;
                    TrackList = BackupList = playlist;
                    CurrentTrackIndex = index;
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if (CurrentTrack is null) return;
                    OutputInitializer(CurrentTrack.AudioLocation);
                }
                else
                {
                    // The index is into the caller's list, which may be ordered otherwise than the
                    // queue (shuffle), so the same track is found in the queue by its Id.
                    index = TrackList.IndexOf(TrackList.First(c => c.Id == playlist[index].Id));
                    if (CurrentTrackIndex.Equals(index))
                    {
                        var newItems = playlist.Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                        if (newItems.Count > 0)
                            TrackList.AddRange(newItems);
                        TogglePlayPause();
                    }
                    else
                    {
                        ResetPrevious();
                        CurrentTrackIndex = index;
                        if (CurrentTrack is null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation);
                    }
                }

                // Reached only when nothing threw and no early return was taken.
                PlayingPlaylistId = playlistId;
                PlayingAlbumId = "";
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Mirrors InitializePlaylist, with an "_album" key; it records the album id and clears the
        /// playlist id.
        /// </summary>
        public void InitializeAlbum(ObservableCollection<SongDataClass> album, string albumId, int index = 0)
        {
            try
            {
                // TrackType holds "_album" and the album id here, so an album never counts as the
                // playlist with the same id.
                if (!TrackType.Equals("_album" + albumId))
                {
                    ResetPrevious();

                    TrackType = "_album" + albumId;
                    TrackList = BackupList = album;
                    CurrentTrackIndex = index;
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if (CurrentTrack is null) return;
                    OutputInitializer(CurrentTrack.AudioLocation);
                }
                else
                {
                    // The index is into the caller's list, which may be ordered otherwise than the
                    // queue (shuffle), so the same track is found in the queue by its Id.
                    index = TrackList.IndexOf(TrackList.First(c => c.Id == album[index].Id));
                    if (CurrentTrackIndex.Equals(index))
                    {
                        var newItems = album.Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                        if (newItems.Count > 0)
                            TrackList.AddRange(newItems);
                        TogglePlayPause();
                    }
                    else
                    {
                        ResetPrevious();
                        CurrentTrackIndex = index;
                        if (CurrentTrack is null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation);
                    }
                }
                PlayingAlbumId = albumId;
                PlayingPlaylistId = "";

            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        
        /// <summary>
        /// A null or empty path does nothing, so the previous output and reader stay as they were.
        /// </summary>
        private void OutputInitializer(string audioPath, bool play = true)
        {
            try
            {
                if (!string.IsNullOrEmpty(audioPath))
                {

                    // Stops and releases the previous output and reader first, so two songs never
                    // play at once.
                    Dispose();
                    MainContext.DisplaySongOnUi(CurrentTrack);
                    // The path that is opened comes from IMethods.GetSoundFromCache, and SaveCache
                    // later receives that same path.
                    var cachePath = IMethods.GetSoundFromCache(audioPath);

                    AudioFileReader = new MediaFoundationReader(cachePath);
                    Output = new WaveOutEvent();
                    // Subscribing here lets a song that plays to its end trigger NextSong through
                    // Output_PlaybackStopped.
                    Output.PlaybackStopped += Output_PlaybackStopped;
                    Output.Init(AudioFileReader);

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.ProgressMaxDuration.Text = MusicUtils.SecondsToTimer(AudioFileReader.TotalTime.TotalSeconds);
                    });

                    // A freshly created output is not playing, so TogglePlayPause takes its play
                    // branch, which also starts the progress timer.
                    if (play)
                        TogglePlayPause();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        // The slider's range is the song length in seconds, the same unit the tick
                        // writes into Value.
                        MainContext.SliderSongProgress.Maximum = GetLengthInSeconds();
                    }); 

                    // Caching runs on a background thread inside SaveCache, so this call returns
                    // at once.
                    if (AppSettings.SongCachingSystem)
                        SaveCache(cachePath);

                    // Every open is reported, including repeats and wrap-arounds made through
                    // NextSong.
                    var client = new ApiHelper(MainContext, MainContext.Dispatcher);
                    client.AddToRecentlyPlayed(CurrentTrack);
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        
        /// <summary>
        /// Toggles shuffle. Example: the queue is [A,B,C] with B at index 1. Shuffling might give
        /// [C,A,B], where the index becomes 2; the next call restores [A,B,C] and the index goes
        /// back to 1.
        /// </summary>
        public void ShuffleList()
        {
            try
            {
                // BackupList keeps the playing list in its own order so that turning shuffle off
                // restores it: each list that is loaded sets it, and so does the first shuffle.
                if (BackupList == null)
                {
                    BackupList = TrackList;
                    TrackList = new ObservableCollection<SongDataClass>(TrackList.OrderBy(a => Guid.NewGuid())
                        .ToList());
                    Shuffled = true;
                }
                else
                {
                    if (Shuffled == false)
                    {
                        TrackList = new ObservableCollection<SongDataClass>(TrackList.OrderBy(a => Guid.NewGuid())
                            .ToList());
                        Shuffled = true;
                    }
                    else
                    {
                        TrackList = BackupList;
                        Shuffled = false;
                    }
                }

                // The playing track keeps its place: the index follows it into the new order.
                CurrentTrackIndex = TrackList.IndexOf(TrackList.FirstOrDefault(a => a.Id == CurrentTrack?.Id));

                // The shuffle button's icon is updated only when the button's content is a
                // PackIcon.
                if (MainContext.BtnShuffle.Content is PackIcon iconShuffle)
                    iconShuffle.Kind = iconShuffle.SetPackIcon();
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Example: with three songs at index 2 the index becomes 3, which is greater than 2, so it
        /// wraps to 0.
        /// </summary>
        public void NextSong()
        {
            try
            {
                ResetPrevious();
                if (isRepeat == false)
                {
                    CurrentTrackIndex += 1;

                    if (CurrentTrackIndex > TrackList.Count - 1)
                        CurrentTrackIndex = 0;
                }

                CurrentTrack = TrackList[CurrentTrackIndex];
                OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// At index 0 the index stays at 0, so the first song restarts; it does not wrap to the
        /// last song.
        /// </summary>
        public void PreviousSong()
        {
            try
            {
                ResetPrevious();
                if (isRepeat == false)
                {
                    CurrentTrackIndex -= 1;

                    if (CurrentTrackIndex == -1)
                        CurrentTrackIndex = 0;
                }

                CurrentTrack = TrackList[CurrentTrackIndex];
                OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Moves on only when the reader's position has reached the song's total length, so a stop
        /// before the end does not advance.
        /// </summary>
        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                if (AudioFileReader.CurrentTime.TotalSeconds >= AudioFileReader.TotalTime.TotalSeconds)
                {
                    NextSong();
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        private void ExtractWavFromMedia(string destinationFile)
        {
            try
            {
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// The file name is the text after the last '/'; for example "a/b/song.mp3" gives
        /// "song.mp3". A path that is not a well-formed URI string is skipped. The new thread
        /// reopens the source and writes a WAV file at 8000 Hz, 8-bit, stereo into
        /// IMethods.CacheAudioFolder.
        /// </summary>
        private void SaveCache(string url)
        {
            try
            {
                string soundName = url.Split('/').LastOrDefault();
                var isValid = Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute);
                if (!isValid)
                    return;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        var waveFormat = new WaveFormat(8000, 8, 2);
                        using (var conversionStream = new WaveFormatConversionStream(waveFormat, new MediaFoundationReader(url)))
                        {
                            WaveFileWriter.CreateWaveFile(IMethods.CacheAudioFolder + soundName, conversionStream);
                        }
                    }
                    catch(Exception e) 
                    {
                        e.DisplayReportResultTrack();
                    }
                });
                thread.Start();
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();

                var isValid = Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute);
                if (!isValid)
                    return;
                string soundName = url.Split('/').LastOrDefault();

                var media = AudioSubtypes.MFAudioFormat_MP3;
                var inFormat = new WaveFormat(44100, 2);
                // Asks Media Foundation for an MP3 encoder type for 44.1 kHz stereo at 64000 bits
                // per second. A null result means nothing is encoded.
                var outMedia = MediaFoundationEncoder.SelectMediaType(media, inFormat, 64000);
                try
                {
                    if (outMedia != null)
                    {
                        using (var softwareSource = new MediaFoundationReader(url))
                        {
                            using (var targetSource = new MediaFoundationEncoder(outMedia))
                            {
                                // Encodes on the calling thread into the same cache folder, under
                                // the same file name.
                                targetSource.Encode(IMethods.CacheAudioFolder + soundName, softwareSource);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.DisplayReportResultTrack();
                }
            }
          
        }

        /// <summary>
        /// Does nothing when no output is loaded. The main button shows the Pause icon while
        /// playing, and the current track's row is found by Id, so no row changes if the track is
        /// not in the queue.
        /// </summary>
        private void Play()
        {
            try
            {
                if (Output != null)
                {
                    Output.Play();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.icon_MainPlay.Kind = PackIconKind.Pause;
                    });

                    var listedTrack = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                    if (listedTrack != null)
                    {
                        listedTrack.isPlaying = PackIconKind.Pause;
                    }
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Mirrors Play: it pauses the output, and the main button and the track's row return to
        /// the Play icon.
        /// </summary>
        private void Pause()
        {
            try
            {
                if (Output != null)
                {
                    Output.Pause();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.icon_MainPlay.Kind = PackIconKind.Play;
                    });

                    var listedTrack = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                    if (listedTrack != null)
                    {
                        listedTrack.isPlaying = PackIconKind.Play;
                    }
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Resets only the row icon and does not stop audio; Dispose inside OutputInitializer stops
        /// the audio.
        /// </summary>
        private void ResetPrevious()
        {
            try
            {
                var listedTrack = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                if (listedTrack != null)
                {
                    listedTrack.isPlaying = PackIconKind.Play;
                }
            }
            catch (Exception e)
            {
                e.DisplayReportResultTrack();
            }
        }


        /// <summary>
        /// The timer and the output are switched together, so progress updates run only while a
        /// song plays. Paused and stopped states both take the play branch.
        /// </summary>
        public void TogglePlayPause()
        {
            try
            {
                if (Output != null)
                {
                    if (Output.PlaybackState == PlaybackState.Playing)
                    {
                        PlayTimer.Stop();
                        Pause();
                    }
                    else
                    {
                        PlayTimer.Start();
                        Play();  
                    }
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }


        /// <summary>
        /// The output is stopped only if it is playing, then both objects are released and set to
        /// null, so calling this a second time does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Output != null)
            {
                if (Output.PlaybackState == PlaybackState.Playing)
                {
                    Output.Stop();
                }
                Output.Dispose();
                Output = null;
            }
            if(AudioFileReader != null)
            {
                AudioFileReader.Dispose();
                AudioFileReader = null;
            }
        }

        /// <summary>
        /// Returns 0 when no song is loaded, which leaves the slider's range empty.
        /// </summary>
        public double GetLengthInSeconds()
        {
            if (AudioFileReader != null)
            {
                return AudioFileReader.TotalTime.TotalSeconds;
            }
            return 0;
        }
        public double GetPositionInSeconds()
        {
           return AudioFileReader != null ? AudioFileReader.CurrentTime.TotalSeconds : 0;
        }

        /// <summary>
        /// Seeks the reader; for example 90.5 moves it to 1 minute 30.5 seconds.
        /// </summary>
        public void SetPosition(double value)
        {
            try
            {
                AudioFileReader.CurrentTime = TimeSpan.FromSeconds(value);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// The value is passed straight to the current output and is ignored when none is loaded.
        /// </summary>
        public void SetAudioVolume(float value)
        {
            try
            {
                if (Output != null)
                {
                    Output.Volume = value;
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        /// <summary>
        /// Sets the volume to 0, which makes HasAudio false; the previous level is not kept here.
        /// </summary>
        public void SetAudioMute()
        {
            try
            {
                if (Output != null)
                {
                    Output.Volume = 0;
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        /// <summary>
        /// Example: an AudioId of "x1" gives WebsiteUrl followed by "/track/x1". With no current
        /// track the result is an empty string.
        /// </summary>
        public string GetCurrentSongUri()
        {
            if (CurrentTrack != null)
                return DeepSoundClient.InitializeDeepSound.WebsiteUrl + "/track/" + CurrentTrack.AudioId;
            return "";
        }
    }
}
