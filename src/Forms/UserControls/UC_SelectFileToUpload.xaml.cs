/*
 * Lets the user pick one audio file, either by clicking the drop box to open a file dialog or by
 * dragging files onto it, and uploads it through RequestsAsync.Tracks.UploadTrackAsync. Both paths
 * meet in UploadSongAndNavigateToSongDetailPage, which shows an indeterminate progress bar while
 * the request runs. On success it stacks a UC_UploadSong control onto the main window. During a
 * drag the drop box border switches between hover and default theme colours, and the Return button
 * removes this control from the main window's stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using Microsoft.Win32;

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_SelectFileToUpload
{
    /// <summary>
    /// Host window, used to stack the next page, remove this one and show upload errors.
    /// </summary>
    private readonly MainWindow MainContext;

    public UC_SelectFileToUpload(MainWindow main)
    {
        MainContext = main;
        InitializeComponent();
    }

    private async void DropBox_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        await UploadSong();
    }
     
    private async Task UploadSong()
    {
        var openFileDialog = new OpenFileDialog
        {
            Filter = "MP3 files (*.mp3)|*.mp3|All files (*.*)|*.*"
        };

        // ShowDialog returns a nullable bool, so only a confirmed choice uploads; cancelling or
        // closing the dialog does nothing.
        if (openFileDialog.ShowDialog() == true)
        {
            await UploadSongAndNavigateToSongDetailPage(openFileDialog.FileName);
        }
    }

    private async Task UploadSongAndNavigateToSongDetailPage(string fileName)
    {
        ProgressBarSongUpload.Visibility = Visibility.Visible;
        ProgressBarSongUpload.IsIndeterminate = true;

        var (apiStatus, respond) = await RequestsAsync.Tracks.UploadTrackAsync(fileName);
        // Only status 200 counts as success; any other status hands the response to the error
        // display. A 200 whose response is not an UploadTrackObject adds no page.
        if (apiStatus == 200)
        {
            if (respond is UploadTrackObject resultUpload)
            {
                // The next page gets the file name and path returned by the server, not the local
                // path, and also gets this control.
                var ucUploadSong = new UC_UploadSong(MainContext, resultUpload.FileName, resultUpload.FilePath, this);
                MainContext.UC_Append(ucUploadSong);
            }
        }
        else
        {
            IMethods.DisplayAndHudErrorResult(MainContext, respond);
        }

        // The bar is reset after either branch has handled the response.
        ProgressBarSongUpload.IsIndeterminate = false;
        ProgressBarSongUpload.Visibility = Visibility.Collapsed;
    }
    
    private void DropBox_DragOver(object sender, DragEventArgs e)
    {
        // Only file drops show the copy cursor and the hover colour; anything else is refused.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
            if (sender is Border border)
            {
                var colorHover = Application.Current.FindResource("DefaultHoverColor");
                // The resource is read through its string form, so it must print as a colour
                // string that ColorConverter can parse, such as #RRGGBB.
                border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHover.ToString()));
            }
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
    }

    private void DropBox_DragLeave(object sender, DragEventArgs e)
    {
        if (sender is Border border)
        {
            var colorDefault = Application.Current.FindResource("DarkBrushType1");
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorDefault.ToString()));
        }
    }

    private async void DropBox_Drop(object sender, DragEventArgs e)
    {
        // Only the first dropped path is uploaded, and any further files are ignored. The border
        // is reset here as well as in DragLeave.
        var files = (string[])e.Data.GetData(DataFormats.FileDrop);

        if (sender is Border border)
        {
            var colorDefault = Application.Current.FindResource("DarkBrushType1");
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorDefault.ToString()));
        }

        await UploadSongAndNavigateToSongDetailPage(files.FirstOrDefault());
    }
    
    /// <summary>
    /// Errors while leaving are reported instead of escaping the click handler.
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
        MainContext.UC_RemoveAppended(this);
    }
}
