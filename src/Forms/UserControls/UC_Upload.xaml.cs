/*
 * Shows the upload choices, single song and album, and hides either one when its AppSettings flag
 * is off. Each choice stacks its own control onto the main window: UC_SelectFileToUpload for a
 * song, UC_UploadAlbum for an album.
 */
using System.Windows;
using System.Windows.Input;

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Upload
{
    private readonly MainWindow MainContext;
    public UC_Upload(MainWindow main)
    {
        MainContext = main;
        InitializeComponent();

        if (!AppSettings.ShowButtonUploadAlbum) 
            UploadAlbumBorder.Visibility = Visibility.Collapsed;

        if (!AppSettings.ShowButtonUploadSingleSong) 
            UploadSingleSong.Visibility = Visibility.Collapsed;
    }

    private void UploadSingleSongOnMouseDown(object sender, MouseButtonEventArgs e)
    { 
        var ucSelectFileToUpload = new UC_SelectFileToUpload(MainContext);
        MainContext.UC_Append(ucSelectFileToUpload);
    }

    private void UploadAlbumOnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var ucUploadAlbum = new UC_UploadAlbum(MainContext);
        MainContext.UC_Append(ucUploadAlbum);
         
    }
    
}
