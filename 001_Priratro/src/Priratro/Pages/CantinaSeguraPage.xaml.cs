/*
 * Code-behind that only loads the page's XAML and holds no logic.
 */
namespace Priratro.Pages;

public partial class CantinaSeguraPage : ContentPage
{
    public CantinaSeguraPage()
    {
        InitializeComponent();
    }
}
