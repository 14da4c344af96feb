/*
 * Shows a message with a heading, which defaults to "Error"; the close button ends the dialog by
 * setting DialogResult.
 */
using System.Windows;

namespace DeepSoundDesktop.Forms;

/// <summary>
/// Interaction logic for DialogHelper.xaml
/// </summary>
public partial class DialogHelper
{
    public DialogHelper(string errorText, string errorHeading = "Error")
    {
        InitializeComponent();

        lblHeading.Text = errorHeading;
        lblMessage.Text = errorText;
    }

    public void BtnCloseOnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
