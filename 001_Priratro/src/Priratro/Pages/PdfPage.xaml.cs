/*
 * Page whose view model receives the caller's title and file path after the XAML loads.
 */
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class PdfPage : ContentPage
{
    public PdfPage(string Titulo, string Caminho)
	{
		InitializeComponent();

		(BindingContext as PdfPageViewModel).Title = Titulo;
        (BindingContext as PdfPageViewModel).Source = Caminho;
    }
}
