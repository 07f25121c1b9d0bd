/*
 * Shows the app's terms of use, preferring the API copy and saving it as JSON in app data for
 * later offline use. If the API or the save fails, it reads that saved file or, if none exists, a
 * copy bundled in the app package. The term's title becomes the page title and its text is wrapped
 * in an HTML document for a web view.
 */
using PlataformaDigital.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using Priratro.Models;
using Newtonsoft.Json;
using System.IO;
using PlataformaDigital.Controls;
using Priratro.Services;

namespace Priratro.ViewModels;

public partial class TermoUsoPageViewModel : BaseViewModel
{
    /// <summary>
    /// Makes the load run only on the first appearance of this view model.
    /// </summary>
    private bool iniciado;

    [ObservableProperty]
    private Microsoft.Maui.Controls.HtmlWebViewSource texto;

    [RelayCommand]
    private async Task Appearing()
    {
        if (iniciado)
            return;

        iniciado = true;

        var arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "termos-uso-aplicativo.json");
        TermoUso termo = null;
        // A failure to write the cache after a successful fetch also lands in the catch, and the
        // term is then reloaded from a fallback.
        try
        {
            // Obtém o termo da API
            termo = await ApiPriratro.Service.GetTermosUsoAplicativo();

            // Atualiza o arquivo para uso offline posterior
            File.WriteAllText(arquivo, JsonConvert.SerializeObject(termo));
        }
        catch
        {
            // Verifica se o arquivo de termo não existe
            if (!File.Exists(arquivo))
            {
                // Reached only when nothing has been cached yet, such as a first run without
                // connection.
                using var stream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("termos_uso_aplicativo.json");
                using var reader = new StreamReader(stream);
                termo = JsonConvert.DeserializeObject<TermoUso>(reader.ReadToEnd());
            }
            else
            {
                // Carrega o conteúdo do arquivo
                termo = JsonConvert.DeserializeObject<TermoUso>(File.ReadAllText(arquivo));
            }
        }

        Title = termo.Titulo;
        // The wrapper sets a device-width viewport, a sans-serif font, zero margins and a
        // transparent background so the page's own background shows behind the text.
        Texto = new Microsoft.Maui.Controls.HtmlWebViewSource
        {
            Html = "<html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"><style>* {font-family: sans-serif;}</style></head><body style=\"margin:0; padding:0; background-color: transparent;\">" +
                termo.Texto +
                "</body></html>"
        };
        AguardarControl.Hide();
    }
}
