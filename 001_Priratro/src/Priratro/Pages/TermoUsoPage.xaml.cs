/*
 * Code-behind for a XAML content page with no logic of its own.
 */
namespace Priratro.Pages;

public partial class TermoUsoPage : ContentPage
{
	public TermoUsoPage()
	{
		// Builds the controls declared in the page's XAML markup.
		InitializeComponent();
    }
}
