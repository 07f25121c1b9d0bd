/*
 * Code-behind for a XAML content page; its constructor only builds the page from its markup.
 */
namespace Priratro.Pages;

public partial class CompletarCadastroPage : ContentPage
{
    public CompletarCadastroPage()
    {
        InitializeComponent();
    }
}
