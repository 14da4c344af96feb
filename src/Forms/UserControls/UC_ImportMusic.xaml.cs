/*
 * Imports a track from the text entered in the URL box. The import button checks the input, sends
 * it to the import API, and on success either shows a notice when the server says mp3 conversion
 * is pending or opens an edit view for the imported track in the main window. The button stays
 * disabled with a wait label during the attempt, and the finally block re-enables it whether the
 * handler returns early, succeeds or throws.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_ImportMusic.xaml
    /// </summary>
    public partial class UC_ImportMusic
    {
        /// <summary>
        /// The main window is handed to the edit view, hosts that view through UC_Append, and
        /// receives API error results.
        /// </summary>
        private readonly MainWindow MainContext;

        public UC_ImportMusic(MainWindow main)
        {
            MainContext = main;
            InitializeComponent();
        }

        #region Methods

        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        private async void BtnImport(object sender, RoutedEventArgs e)
        {
            var rm = new ResourceManager("DeepSoundDesktop.Language.LocalResource", Assembly.GetExecutingAssembly());
            try
            {
                var pleaseWait = rm.GetString("lblPleaseWait");
                ControlHelper.SetEnabled(btn_Import, false, pleaseWait);

                // Returning here still runs the finally block, so the button is re-enabled after
                // the empty-input message.
                if (string.IsNullOrWhiteSpace(MusicUrlTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptyTrackUrl"));
                    return;
                }

                //Call API
                var (apiStatus, respond) = await RequestsAsync.Common.ImportAsync(MusicUrlTextBox.Text);

                // Any status other than 200 sends the response to the shared error display
                // instead.
                if (apiStatus.Equals(200))
                {
                    if (respond is ImportTrackObject result)
                    {
                        //clear input
                        MusicUrlTextBox.Text = string.Empty;
                        //Open Dialog >> Edit Imported Track
                        if ((result.Message?.Contains("converted to mp3 soon")) == true)
                        {
                            // When the message reports a pending conversion, only this notice is
                            // shown and no edit view opens.
                            var dialog = new DialogHelper(DeepSoundDesktop.Language.LocalResource.Lbl2_ImportSong_YoutubeMsg, "");
                            dialog.ShowDialog();
                            return;
                        }

                        var ucEditImportedTrack = new UC_EditImportedTrack(MainContext, result.Data, this);
                        MainContext.UC_Append(ucEditImportedTrack);
                    }
                }
                else
                    IMethods.DisplayAndHudErrorResult(MainContext, respond);
            }
            catch (Exception exception)
            {
                // Exceptions are caught and reported here because an async void handler has no
                // caller to observe them.
                IMethods.DisplayReportResultTrack(exception);
            }
            finally
            {
                var import = rm.GetString("lblImport");
                ControlHelper.SetEnabled(btn_Import, true, import);
            }
        }

        #endregion
    }
}
