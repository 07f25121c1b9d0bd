/*
 * Copies the given title and source path into the HtmlPageViewModel held in BindingContext once
 * InitializeComponent has run.
 */
namespace Priratro.Pages;

public partial class HtmlPage : ContentPage
{
	public HtmlPage(string Titulo, string Caminho)
	{
		InitializeComponent();
		(BindingContext as ViewModels.HtmlPageViewModel).Title = Titulo;
		(BindingContext as ViewModels.HtmlPageViewModel).Source = Caminho;
	}
}
