/*
 * Code-behind for a WPF page whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;

namespace DeepSoundDesktop.Forms.Pages;

/// <summary>
/// Interaction logic for Page1.xaml
/// </summary>
public partial class Page1 : Page
{
    public Page1()
    { 
        InitializeComponent();
    }
}
