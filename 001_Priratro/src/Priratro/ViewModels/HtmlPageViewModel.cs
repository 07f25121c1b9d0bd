/*
 * Holds the full text of the file named by Source, read again into Texto on each change; Appearing
 * does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.ViewModels;
using File = System.IO.File;

namespace Priratro.ViewModels;

public partial class HtmlPageViewModel : BaseViewModel
{
	private bool iniciado;

	[ObservableProperty]
	private string texto;
	[ObservableProperty]
	private string source;

	[RelayCommand]
	async Task Appearing()
	{
	}

	partial void OnSourceChanged(string value)
	{
		Texto = File.ReadAllText(value);
	}
}
