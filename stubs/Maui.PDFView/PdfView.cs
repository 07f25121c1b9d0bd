// Stands in for the Maui.PDFView package (not served) and the phone's PDF renderer: there is no screen to draw
// the pages on, so the view reads the file it is given and prints one device line, "[pdf] path (N páginas)".
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Maui.PDFView;

public class PdfView : View
{
	public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfView),
		propertyChanged: (b, _, n) => ((PdfView)b).Abrir((string)n));
	public static readonly BindableProperty MaxZoomProperty = BindableProperty.Create(nameof(MaxZoom), typeof(float), typeof(PdfView), 4f);

	public string Uri { get => (string)GetValue(UriProperty); set => SetValue(UriProperty, value); }
	public float MaxZoom { get => (float)GetValue(MaxZoomProperty); set => SetValue(MaxZoomProperty, value); }

	/// <summary>Pages of the open file; 0 when there is none or it is not a PDF.</summary>
	public int Paginas { get; private set; }

	void Abrir(string caminho)
	{
		Paginas = 0;
		if (string.IsNullOrEmpty(caminho))
			return;
		if (!File.Exists(caminho))
		{
			Console.WriteLine($"[pdf] {caminho} (arquivo não encontrado)");
			return;
		}
		var texto = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(caminho));
		if (texto.StartsWith("%PDF"))
			Paginas = Regex.Matches(texto, @"/Type\s*/Page(?!s)").Count;
		Console.WriteLine(texto.StartsWith("%PDF") ? $"[pdf] {caminho} ({Paginas} páginas)" : $"[pdf] {caminho} (não é um PDF)");
	}
}

public static class AppBuilderExtensions
{
	/// <summary>Nothing to register: the view needs no handler here.</summary>
	public static MauiAppBuilder UseMauiPdfView(this MauiAppBuilder builder) => builder;
}
