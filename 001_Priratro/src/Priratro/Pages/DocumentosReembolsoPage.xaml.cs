/*
 * Code-behind for a XAML content page that only loads its markup.
 */
namespace Priratro.Pages;

public partial class DocumentosReembolsoPage : ContentPage
{
	public DocumentosReembolsoPage()
	{
		// Without this call the controls declared in XAML are never created.
		InitializeComponent();
	}
}
