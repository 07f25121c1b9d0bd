/*
 * Shows the student's canteen status as HTML, taken from the API with a cached copy and then a
 * file bundled in the app as fallbacks. Navigation inside the web view to outside links is
 * stopped, and the user is asked before the link opens in the system browser.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using Priratro.Services;
using Priratro.Pages;
using System;
using System.Threading.Tasks;
using Priratro.Models;
using System.IO;
using System.IO.Compression;

namespace Priratro.ViewModels
{
    public partial class CantinaSeguraPageViewModel : PlataformaDigital.ViewModels.BaseViewModel
    {
        bool iniciado;

        [ObservableProperty]
        private string texto;

        [RelayCommand]
        async Task Appearing()
        {
            // Keeps the fetch to the first appearance only.
            if (iniciado)
                return;
            iniciado = true;
            string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "cantina_segura.html");
            string texto = "";
            try
            {
                //Chama a api para recuperar o status da cantina do aluno
                texto = await ApiPriratro.Service.GetCantinaSegura(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);
                // A successful response replaces the cached copy.
                File.WriteAllText(arquivo, texto);
            }
            catch
            {
                // When the fetch or write fails, the cached file is used first, then the page
                // packaged with the app.
                if (!File.Exists(arquivo))
                {
                    using var stream = await FileSystem.OpenAppPackageFileAsync("cantina_segura.html");
                    using var reader = new StreamReader(stream);

                    texto = reader.ReadToEnd();
                }
                else
                {
                    texto = File.ReadAllText(arquivo);
                }
            }

            Texto = texto;            
            AguardarControl.Hide();
        }

        [RelayCommand]
        async Task AbrirLink(Microsoft.Maui.Controls.WebNavigatingEventArgs arg)
        {
            // Blank pages and local file loads continue in the web view; any other address is
            // cancelled here.
            if (arg.Url != "about:blank" && !arg.Url.StartsWith("file:"))
            {
                arg.Cancel = true;
                var result = await DialogoControl.Open("Você será direcionado para o navegador padrão onde o site será aberto. Deseja prosseguir?", new string[] { "Sim", "Não" }, false);
                if (result != null)
                {
                    // Index 0 is "Sim"; a null result or "Não" leaves the link unopened.
                    if ((int)result == 0)
                    {
                        var uri = new Uri(arg.Url);
                        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                    }
                }
            }
        }
    }
}
