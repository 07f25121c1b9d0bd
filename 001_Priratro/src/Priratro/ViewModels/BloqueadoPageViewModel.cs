/*
 * Shows the expired-validity notice and lets the user switch accounts. Appearing fills the title
 * and text once. Mudar deletes the locally cached user data, resets the profile-completion counter
 * and returns to login.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System.Threading.Tasks;

namespace Priratro.ViewModels
{
    public partial class BloqueadoPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Keeps Appearing from resetting the texts on later appearances.
        /// </summary>
        private bool iniciado;

        [ObservableProperty]
        private string titulo;

        [ObservableProperty]
        private string texto;

        [ObservableProperty]
        private bool podeAtualizar;

        [RelayCommand]
        private async Task Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            Titulo = "AVISO:\n\nPRAZO DE VIGÊNCIA EXPIRADO";
            Texto = "A validade da Carteirinha Digital e do App Priratro estão sujeitos à regularidade da contratação do seguro escolar junto à respectiva instituição ou à permanência do respectivo usuário na base de dados fornecida por essa institução contratante.\n\nEm caso de dúvidas, procure a secretaria da sua escola ou faça contato pelo e-mail contato@app-escolar.example";
        }

        [RelayCommand]
        private async Task Atualizar()
        {
        }

        [RelayCommand]
        private async Task Mudar()
        {
            AguardarControl.Show("Aguarde");
            // Removes the cached files so the next login starts without the previous user's data;
            // File.Delete does not throw for a file that is already absent.
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json"));
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "instituicao.json"));
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "segurados.json"));
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "cantina_segura.html"));
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "notificacoes.json"));
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json"));
            // Resetting the counter gives the next user the full three prompts to complete phone
            // and email, and saving it keeps that across restarts.
            Global.Configuracao.TentativasCompletar = 0;
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "configuracao.json"), JsonConvert.SerializeObject(Global.Configuracao));
            await Shell.Current.GoToAsync("//LoginPage");
            AguardarControl.Hide();
        }
    }
}
