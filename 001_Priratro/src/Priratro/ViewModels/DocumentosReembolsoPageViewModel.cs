#if ANDROID
using Android.OS;
#endif
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System.Collections.ObjectModel;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Priratro.ViewModels;

public partial class DocumentosReembolsoPageViewModel : BaseViewModel
{
	private bool iniciado;

	[ObservableProperty]
	private ObservableCollection<DocumentoReembolso> itens;
	[ObservableProperty]
	private DocumentoReembolso documento;
	[ObservableProperty]
	private bool carregado;
	[ObservableProperty]
	private bool vazio;

	[RelayCommand]
	private async Task Appearing()
	{
		// Appearing fires on every return to the page, so this flag keeps the list from loading
		// more than once per view model.
		if (iniciado)
		{
			return;
		}

		iniciado = true;

		// Starts empty so that a failed call still yields an empty collection and sets Vazio to
		// true.
		var lista = new List<DocumentoReembolso>();
		try
		{
			lista = await ApiPriratro.Service.GetDocumentoReembolsos(Global.SeguradoCorrente.CodigoInstituicao);
		}
		catch (Exception erro)
		{
			var mensagem = "Ocorreu um erro inesperado tentando baixar o documento.";
			if (erro is Refit.ApiException error && PlataformaDigital.Models.ErroApi.Ler<PlataformaDigital.Models.ErroApi>(error.Content) is { } erroApi)
			{
				// The error body is read as ErroApi first; ErroInterno's message is used only when
				// Details is empty. A body that is empty or not JSON keeps the generic message.
				if (string.IsNullOrEmpty(erroApi.Details))
				{
					var erroInterno = PlataformaDigital.Models.ErroApi.Ler<PlataformaDigital.Models.ErroInterno>(error.Content);
					mensagem = $"Ocorreu um erro inesperado: {erroInterno.ExceptionMessage}";
				}
				else
				{
					mensagem = erroApi.Details;
				}
			}
			await DialogoControl.Open(mensagem, false);
		}

		Itens = new ObservableCollection<DocumentoReembolso>(lista);
		Carregado = Itens != null && Itens.Count > 0;
		Vazio = !Carregado;

		AguardarControl.Hide();
	}

	[RelayCommand]
	private async Task Abrir(DocumentoReembolso Documento)
	{
		AguardarControl.Show("Aguarde");
		try
		{
			using var conteudo = await ApiPriratro.Service.GetDocumentoReembolso(Global.SeguradoCorrente.CodigoInstituicao, Documento.Id);
			var data = await conteudo.ReadAsByteArrayAsync();

#if ANDROID
			var pasta = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)?.AbsolutePath;
#else
			var pasta = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Downloads")).FullName;
#endif
			// The file name from Content-Disposition is cut to its last segment. The resolved path
			// must then sit directly in Downloads, or the write is refused.
			var pastaDestino = Path.TrimEndingDirectorySeparator(Path.GetFullPath(pasta));
			var path = Path.GetFullPath(Path.Combine(pastaDestino, Path.GetFileName(conteudo.Headers.ContentDisposition.FileName)));
			if (!string.Equals(Path.GetDirectoryName(path), pastaDestino, StringComparison.Ordinal))
			{
				throw new InvalidOperationException("Nome de arquivo inválido.");
			}
			// An existing file with the same name in Downloads is overwritten.
			File.WriteAllBytes(path, data);

			await Launcher.Default.OpenAsync(new OpenFileRequest(Documento.Nome, new ReadOnlyFile(path)));
		}
		catch (Exception)
		{
			// Network, header, write and launch failures all end here with the same message, and
			// the wait indicator is hidden either way.
			await DialogoControl.Open("Infelizmente não foi possível baixar e abrir este conteúdo", false);
		}
		AguardarControl.Hide();
	}
}
