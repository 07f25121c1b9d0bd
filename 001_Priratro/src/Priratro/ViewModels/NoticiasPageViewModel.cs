/*
 * Loads the news list once and opens a chosen item. Appearing fetches the list from the service
 * and saves it as JSON in the app data folder. If the fetch or the write fails, it reads the last
 * saved file instead, or keeps an empty list when that file does not exist. The result fills
 * Itens, with Carregado and Vazio always set as opposites. AbrirNoticia fetches one item's details
 * by Id and Origem and pushes a NoticiaPage built from them.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Pages;
using static Priratro.Services.ApiPriratro;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class NoticiasPageViewModel : BaseViewModel
    {

        #region Atributos

        /// <summary>
        /// Set on the first Appearing, so later appearances keep the list already shown and make no
        /// new request.
        /// </summary>
        bool iniciado;

        [ObservableProperty]
        ObservableCollection<Noticia> itens;

        [ObservableProperty]
        bool carregado;

        [ObservableProperty]
        bool vazio;

        #endregion

        #region Métodos

        [RelayCommand]
        private async void Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            var arquivo = Path.Combine(FileSystem.AppDataDirectory,"data","noticias.json");
            var lista = new List<Noticia>();
            try
            {
                lista = await Service.GetNoticias();
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(lista));
            }
            catch
            {
                if(File.Exists(arquivo)) lista = JsonConvert.DeserializeObject<List<Noticia>>(File.ReadAllText(arquivo));
            }
            Itens = new ObservableCollection<Noticia>(lista);
            Carregado = (Itens!=null && Itens.Count > 0);
            Vazio = !Carregado;
            AguardarControl.Hide();
        }

        [RelayCommand]
        private async Task AbrirNoticia(Noticia Noticia)
        {
            AguardarControl.Show("Aguarde");
            try
            {
                var detalhes = await Service.GetNoticia(Noticia.Id, Noticia.Origem);
                await Shell.Current.Navigation.PushAsync(new NoticiaPage(detalhes));
            }
            catch (Exception ex)
            {
                await DialogoControl.Open("Ocorreu um erro inesperado tentando acessar a notícia.", false);
            }
            // Reached both after success and after the error dialog closes, so the waiting control
            // is hidden either way.
            AguardarControl.Hide();
        }

        #endregion

    }
}
