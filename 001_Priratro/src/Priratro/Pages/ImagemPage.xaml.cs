/*
 * Builds an image page by passing its title and source path to the ImagemPageViewModel in
 * BindingContext after InitializeComponent runs.
 */
using Priratro.ViewModels;
namespace Priratro.Pages;

public partial class ImagemPage : ContentPage
{
	public ImagemPage(string Titulo, string Caminho)
    {
		InitializeComponent();
		(BindingContext as ImagemPageViewModel).Title = Titulo;
		(BindingContext as ImagemPageViewModel).Source = Caminho;
    }
}
