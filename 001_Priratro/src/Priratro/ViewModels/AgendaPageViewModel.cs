/*
 * Backs a popup that edits one Agenda entry; each command closes Janela, handing either Agenda or
 * null back to whoever opened the popup.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices;
using Priratro.Models;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class AgendaPageViewModel : BaseViewModel
    {
        [ObservableProperty]
        private Agenda agenda;

        [ObservableProperty]
        private Popup janela;

        [ObservableProperty]
        private double largura;

        [ObservableProperty]
        private bool editando;

        public AgendaPageViewModel()
        {
            // Width in device-independent units, for example 1080 pixels at density 2.625 gives
            // about 411.
            Largura = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        }

        [RelayCommand]
        private void Salvar()
        {
            Janela.CloseAsync(Agenda);
        }

        [RelayCommand]
        private void Excluir()
        {
            // Unlike Salvar, the returned entry has its title cleared first.
            Agenda.Titulo = "";
            Janela.CloseAsync(Agenda);
        }

        [RelayCommand]
        private void Cancelar()
        {
            Janela.CloseAsync(null);
        }

        /// <summary>
        /// Runs whenever Agenda is set; Editando is true only when the entry is non-null and
        /// already has a title.
        /// </summary>
        partial void OnAgendaChanged(Agenda value) => Editando = (value != null && !string.IsNullOrEmpty(value.Titulo));
    }
}
