using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DeepSoundDesktop.Forms.Pages;

/// <summary>
/// Interaction logic for Page3.xaml
/// </summary>
public partial class Page3 : Page
{
    public Page3()
    {
        // Static labels only. The constructor just loads the markup.
        InitializeComponent();
    }
}
