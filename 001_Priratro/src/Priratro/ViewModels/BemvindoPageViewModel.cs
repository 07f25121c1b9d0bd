/*
 * Shows the welcome screen for six seconds, then routes the user. With no signed-in user it goes
 * to login, while phone or email is missing it goes to profile completion, and otherwise it goes
 * to a start page chosen by user type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.ViewModels;
using Priratro.Models;
using System.Threading.Tasks;

namespace Priratro.ViewModels
{
    public partial class BemvindoPageViewModel : BaseViewModel
    {
        [RelayCommand]
        private async Task Appearing()
        {
            await Task.Delay(6000);
            if (Global.Usuario == null) await Shell.Current.GoToAsync("//LoginPage");
            else
            {
                (Application.Current.MainPage as AppShell).PreparaMenu();
                // The prompt appears at most three times unless the user opted out; with
                // TentativasCompletar at 2 it becomes 3 and is saved, so later runs skip it.
                if(Global.Configuracao.TentativasCompletar < 3 && !Global.Usuario.IgnorarPreenchimento && (string.IsNullOrEmpty(Global.Usuario.Telefone) || string.IsNullOrEmpty(Global.Usuario.Email)))
                {
                    Global.Configuracao.TentativasCompletar++;
                    File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "configuracao.json"), JsonConvert.SerializeObject(Global.Configuracao));
                    await Shell.Current.GoToAsync("//CompletarCadastroPage");
                }
                else
                {
                    // Students and staff open the card page, guardians the dependents page, and
                    // any other type the main page.
                    if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Aluno || Global.Usuario.Tipo == (int)Login.TipoUsuario.Funcionario) await Shell.Current.GoToAsync("//CarteirinhaPage");
                    else if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Responsável) await Shell.Current.GoToAsync("//DependentesPage");
                    else await Shell.Current.GoToAsync("//PrincipalPage");
                }
            }
        }
    }
}
