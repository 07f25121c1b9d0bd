/*
 * Embeds the image file at Source as a base64 data URI in an HTML img tag, rebuilt into Texto on
 * each Source change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.ViewModels;
using File = System.IO.File;
using Path = System.IO.Path;
using Convert = System.Convert;

namespace Priratro.ViewModels;

public partial class ImagemPageViewModel : BaseViewModel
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
		// The extension without its dot is the image subtype, e.g. "foto.PNG" gives image/png.
		var extensao = Path.GetExtension(value).Substring(1).ToLower();
		var base64 = Convert.ToBase64String(File.ReadAllBytes(value));
		Texto = $"<img src=\"data:image/{extensao};base64,{base64}\" style=\"display: inline; height: auto; max-width: 100%;\" />";
	}
}
