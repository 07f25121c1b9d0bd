/*
 * Code-behind for a XAML content page that only loads its markup.
 */
namespace Priratro.Pages;

public partial class CarteirinhaPage : ContentPage
{
    public CarteirinhaPage()
    {
        // Builds the XAML-declared controls; named elements are null until this runs.
        InitializeComponent();
    }
}
