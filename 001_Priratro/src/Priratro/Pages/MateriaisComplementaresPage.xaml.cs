/*
 * Code-behind that only loads the materials page's XAML layout.
 */
namespace Priratro.Pages;

public partial class MateriaisComplementaresPage : ContentPage
{
    public MateriaisComplementaresPage()
    {
        InitializeComponent();
    }
}
