/*
 * Loads the current insured's video list from the server once, on the first appearance, and opens
 * a tapped video on its own page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System.Collections.ObjectModel;

namespace Priratro.ViewModels
{
    public partial class VideotecaPageViewModel : BaseViewModel
    {
        private bool iniciado;

        [ObservableProperty]
        private ObservableCollection<Video> itens;

        [ObservableProperty]
        private bool carregado;

        [ObservableProperty]
        private bool vazio;

        [RelayCommand]
        private async Task Appearing()
        {
            if (iniciado) return;
            iniciado = true;

            List<Video> lista = [];
            try
            {
                lista = await ApiPriratro.Service.GetVideos(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);
            }
            catch
            {
                // Without the server the list stays empty and the empty view shows.
            }
            // Carregado and Vazio are always opposite. An empty or failed load gives Carregado
            // false and Vazio true, so the view shows either the list or the empty message.
            Itens = [.. lista];
            Carregado = Itens.Count > 0;
            Vazio = !Carregado;
            AguardarControl.Hide();
        }

        /// <summary>
        /// Pushes the video page onto the navigation stack, so going back returns to the list.
        /// </summary>
        [RelayCommand]
        private async Task Abrir(Video Video)
        {
            await Shell.Current.Navigation.PushAsync(new VideoPage(Video));
        }
    }
}
