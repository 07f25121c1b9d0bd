/*
 * Code-behind that only loads the video library page's XAML layout.
 */
namespace Priratro.Pages;

public partial class VideotecaPage : ContentPage
{
    public VideotecaPage() => InitializeComponent();
}
