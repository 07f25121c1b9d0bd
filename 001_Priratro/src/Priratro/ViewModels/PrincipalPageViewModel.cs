/*
 * Runs once, on the first appearance of the main page. It shows the user's name in Corretora, has
 * the shell build its menu and marks the main page as loaded. It then reads any notifications
 * saved in the pending file, empties that file, and shows each one in its own awaited dialog, one
 * at a time in file order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class PrincipalPageViewModel : BaseViewModel
    {

        #region Atributos

        bool iniciado;

        [ObservableProperty]
        string corretora;

        #endregion

        #region Métodos

        [RelayCommand]
        private async void Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            Corretora = Global.Usuario.Nome;
            ((AppShell)Application.Current.MainPage).PreparaMenu();
            ((AppShell)Application.Current.MainPage).PaginaPrincipalCarregada = true;
            var listaNotificacoes = new List<Notificacao>();
            var arquivoNotificacoes = Path.Combine(FileSystem.AppDataDirectory,"data","notificacoes_pendentes.json");
            if(File.Exists(arquivoNotificacoes))
            {
                listaNotificacoes = JsonConvert.DeserializeObject<List<Notificacao>>(File.ReadAllText(arquivoNotificacoes));
                // The file is emptied before any dialog opens, so these notifications are not
                // shown again on a later appearance or start.
                File.WriteAllText(arquivoNotificacoes, JsonConvert.SerializeObject(new List<Notificacao>()));
            }
            if(listaNotificacoes.Count > 0)
                foreach(var n in listaNotificacoes)
                    await DialogoControl.Open(n.Titulo, n.Mensagem, false);
        }

        #endregion

    }
}
