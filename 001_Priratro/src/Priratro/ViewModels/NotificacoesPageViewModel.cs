/*
 * Loads the notifications for Global.SeguradoCorrente once and shows a chosen one in a dialog.
 * Appearing asks the service using that object's CodigoInstituicao and Matricula, and saves the
 * answer as JSON in the app data folder. On any failure it falls back to that saved file, or to an
 * empty list when the file does not exist. It then sets Itens, Carregado and Vazio and hides the
 * waiting control.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using static Priratro.Services.ApiPriratro;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class NotificacoesPageViewModel : BaseViewModel
    {

        #region Atributos

        bool iniciado;

        [ObservableProperty]
        ObservableCollection<Notificacao> itens;

        [ObservableProperty]
        bool carregado;

        [ObservableProperty]
        bool vazio;

        #endregion

        #region Métodos

        [RelayCommand]
        private async Task Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            var lista = new List<Notificacao>();
            var arquivo = Path.Combine(FileSystem.AppDataDirectory,"data","notificacoes.json");
            try
            {
                lista = await Service.GetNotificacoes(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(lista));
            }
            catch
            {
                if(File.Exists(arquivo)) lista = JsonConvert.DeserializeObject<List<Notificacao>>(File.ReadAllText(arquivo));
            }
            Itens = new ObservableCollection<Notificacao>(lista);
            Carregado = (Itens != null && Itens.Count > 0);
            Vazio = !Carregado;
            AguardarControl.Hide();
        }
        
        [RelayCommand]
        private async Task Abrir(Notificacao Notificacao)
        {
            // Shows the title and message of the chosen notification, reading nothing further from
            // the service.
            await DialogoControl.Open(Notificacao.Titulo, Notificacao.Mensagem, false);
        }

        #endregion

    }
}
