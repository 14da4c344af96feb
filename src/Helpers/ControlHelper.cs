using System.Windows;
using System.Windows.Controls;

namespace DeepSoundDesktop.Helpers;

public static class ControlHelper
{
    /// <summary>
    /// Enables or disables a button and sets its caption, e.g. "Please wait" while a request runs.
    /// </summary>
    public static void SetEnabled(Button button, bool isEnabled, string text)
    {
        button.IsEnabled = isEnabled;
        button.Content = text;
    }

    public static void MakeMultiLineTextBox(TextBox textBox)
    {
        textBox.AcceptsReturn = true;
        textBox.TextWrapping = TextWrapping.Wrap;
        textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
    }

    /// <summary>
    /// Marks a button as the chosen one.
    /// </summary>
    public static void ShowClicked(Button button, bool clicked)
    {
        button.FontWeight = clicked ? FontWeights.Bold : FontWeights.Normal;
    }
}
