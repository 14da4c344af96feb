using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DeepSoundDesktop.Forms.Pages;

/// <summary>
/// Interaction logic for Page2.xaml
/// </summary>
public partial class Page2 : Page
{
    /// <summary>
    /// Static labels only. The constructor just loads the markup.
    /// </summary>
    public Page2()
    {
        InitializeComponent();
    }
}
