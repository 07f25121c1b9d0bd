/*
 * Lists notices for the current insured person and opens one on request. Appearing loads the list
 * once from the API, caches it as JSON and falls back to that cache when the call throws. Abrir
 * downloads each notice's file once into app data and pushes a viewer page chosen by the file's
 * extension.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System.Collections.ObjectModel;

namespace Priratro.ViewModels
{
    public partial class AvisosPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards Appearing so the load runs only on the first appearance of this instance.
        /// </summary>
        private bool iniciado;

        [ObservableProperty]
        private ObservableCollection<Aviso> itens;

        [ObservableProperty]
        private bool carregado;

        [ObservableProperty]
        private bool vazio;

        [RelayCommand]
        private async Task Appearing()
        {
            if (iniciado) return;
            iniciado = true;

            List<Aviso> lista = [];
            string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "avisos.json");
            try
            {
                lista = await ApiPriratro.Service.GetAvisos(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(lista));
            }
            catch
            {
                // Reached when the request or the cache write throws; a cached file, if present,
                // supplies the list.
                if (File.Exists(arquivo)) lista = JsonConvert.DeserializeObject<List<Aviso>>(File.ReadAllText(arquivo));
            }
            Itens = [.. lista];
            // Carregado needs at least one notice, and Vazio is its inverse, so the view shows one
            // state or the other.
            Carregado = (Itens != null && Itens.Count > 0);
            Vazio = !Carregado;
            AguardarControl.Hide();
        }

        [RelayCommand]
        private async Task Abrir(Aviso Aviso)
        {
            AguardarControl.Show("Aguarde");
            // Downloads are kept under this name, so a notice already on disk opens without a
            // request.
            string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "aviso_" + Aviso.Arquivo);
            if (!File.Exists(arquivo))
            {
                try
                {
                    HttpContent res = await ApiPriratro.Service.GetAviso(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Aviso.Id);
                    byte[] b = await res.ReadAsByteArrayAsync();
                    File.WriteAllBytes(arquivo, b);
                }
                catch
                {
                    // Clearing the path skips the navigation below after a failed download.
                    arquivo = "";
                    await DialogoControl.Open("Infelizmente não foi possível baixar este conteúdo", false);
                }
            }
            if (!string.IsNullOrEmpty(arquivo))
            {
                // The viewer is chosen by extension, ignoring case: a file ending in .PDF opens in
                // PdfPage, .html in HtmlPage, and anything else in ImagemPage.
                if (arquivo.ToLower().EndsWith(".pdf")) await Shell.Current.Navigation.PushAsync(new PdfPage(Aviso.Titulo, arquivo));
                else if (arquivo.ToLower().EndsWith(".html")) await Shell.Current.Navigation.PushAsync(new HtmlPage(Aviso.Titulo, arquivo));
                else await Shell.Current.Navigation.PushAsync(new ImagemPage(Aviso.Titulo, arquivo));
            }
            AguardarControl.Hide();
        }
    }
}
