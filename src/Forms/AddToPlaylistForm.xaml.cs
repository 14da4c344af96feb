/*
 * Shows the user's playlists with a checkbox on each row and, on Done, adds the main window's
 * current track to every checked playlist in one request. The click handler reads the check states
 * back from the rows, joins the ids with commas and passes them to ApiHelper. It then closes the
 * form. Exceptions in either step are reported through IMethods instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DeepSoundDesktop.Functions;
using Application = System.Windows.Application;

namespace DeepSoundDesktop.Forms;

/// <summary>
/// Interaction logic for AddToPlaylistForm.xaml
/// </summary>
public partial class AddToPlaylistForm
{
    private readonly MainWindow MainContext;

    public AddToPlaylistForm(MainWindow main)
    {
        try
        {
            InitializeComponent();
            MainContext = main;
            // Shows the playlists already loaded by the playlists user control.
            ListPlaylists.ItemsSource = UserControls.UC_MyPlaylists._myPlaylists;
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }

    private void BtnDone_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var playlistIds = "";
            if (ListPlaylists.Items.Count > 0)
            {
                var apiHelper = new ApiHelper(MainContext, Dispatcher);
                foreach (var item in ListPlaylists.Items)
                {
                    // The check state lives only in each row's template, so the row container is
                    // fetched and searched for its CheckBox. Rows without a CheckBox are skipped.
                    var listBoxItem = ListPlaylists.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    var checkBox = IMethods.FindVisualChild<CheckBox>(listBoxItem);
                    if (checkBox != null)
                        if (checkBox.IsChecked.Equals(true))
                        {
                            var playlistId = ((Helpers.Model.FodyClasses.PlaylistDataClass)item).Id.ToString();
                            if (!string.IsNullOrEmpty(playlistId))
                                playlistIds += playlistId + ",";
                        }
                }

                // Checked ids 3 and 7 build "3,7,", which is trimmed to "3,7". With nothing
                // checked, no request is made.
                if (!string.IsNullOrEmpty(playlistIds))
                    apiHelper.AddToPlaylist(MainContext.CurrentTrack.Id.ToString(), playlistIds.TrimEnd(',')).ConfigureAwait(false);
            }

            // The form closes whether or not anything was checked.
            Close();
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
}
