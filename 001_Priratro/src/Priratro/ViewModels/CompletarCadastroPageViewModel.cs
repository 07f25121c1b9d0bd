/*
 * Lets the user complete or confirm their e-mail and phone before entering the app. Appearing
 * fills the fields from Global.Usuario. Confirmar turns validation on, validates, posts the data
 * to the server and, on success, copies it back into Global.Usuario. Sair and Ignorar skip the
 * post. Each path that gets past validation ends in IrParaInicio, which saves the user to disk and
 * navigates by user type.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using PlataformaDigital.ViewModels;
using Priratro.Models;
using Priratro.Services;
using Refit;

namespace Priratro.ViewModels
{
    public partial class CompletarCadastroPageViewModel : BaseViewModel
    {
        [ObservableProperty]
        private Login dados = new Login();

        /// <summary>
        /// This stays false until the first Confirmar. Until then Reavaliar does nothing, so no
        /// errors show before the first submit attempt.
        /// </summary>
        private bool validar;

        [RelayCommand]
        private void Appearing()
        {
            Dados.Email.Value = Global.Usuario.Email;
            Dados.Telefone.Value = Global.Usuario.Telefone;
        }

        [RelayCommand]
        private void Reavaliar()
        {
            if (validar)
            {
                Dados.Validate(() =>
                {
                    foreach (var campo in new[] { Dados.Email, Dados.Telefone })
                    {
                        // Only emptiness is checked here. A blank field is marked invalid with the
                        // message Obrigatório, and a filled one keeps the IsValid it already had.
                        if (string.IsNullOrWhiteSpace(campo.Value))
                        {
                            campo.IsValid = false;
                            campo.ErrorMessages = new List<string> { "Obrigatório" };
                        }
                    }
                    return Dados.Email.IsValid && Dados.Telefone.IsValid;
                });
            }
        }

        [RelayCommand]
        async Task Confirmar()
        {
            validar = true;
            Reavaliar();
            if (!Dados.IsValid)
                return;

            AguardarControl.Show("Aguarde");
            try
            {
                // Dots in the login become tildes in the login argument of the call, so a.b is
                // sent as a~b.
                await ApiPriratro.Service.PostUsuario(Global.Usuario.CodigoInstituicao, Global.Usuario.Login.Replace(".", "~"), new Credencial
                {
                    CodigoInstituicao = Global.Usuario.CodigoInstituicao,
                    Tipo = Global.Usuario.Tipo,
                    Email = Dados.Email.Value.Trim(),
                    Telefone = Dados.Telefone.Value.Trim(),
                    TemWhatsapp = Dados.TemWhatsapp.Value
                });

                Global.Usuario.Email = Dados.Email.Value.Trim();
                Global.Usuario.Telefone = Dados.Telefone.Value.Trim();
                await IrParaInicio();
            }
            catch (ApiException ex)
            {
                string m;
                // A 500 response, or a body that does not read as ErroApi, shows the generic
                // message with the internal error's ExceptionMessage. Any other API error shows
                // ErroApi.Details.
                if (ex.StatusCode == HttpStatusCode.InternalServerError || ErroApi.Ler<ErroApi>(ex.Content) is not { } erroApi)
                    m = "Ocorreu um erro inesperado: " + ErroApi.Ler<ErroInterno>(ex.Content)?.ExceptionMessage;
                else
                    m = erroApi.Details;
                await DialogoControl.Open(m, false);
            }
            catch (Exception ex)
            {
                await DialogoControl.Open("Ocorreu um erro inesperado tentando acessar o servidor: " + ex.Message, false);
            }
            // This runs after both catch blocks, so the wait overlay also closes when the call
            // fails. On success, navigation has already been awaited by this point.
            AguardarControl.Hide();
        }

        [RelayCommand]
        async Task Sair()
        {
            await IrParaInicio();
        }

        [RelayCommand]
        async Task Ignorar()
        {
            // IrParaInicio saves this flag together with the rest of the user.
            Global.Usuario.IgnorarPreenchimento = true;
            await IrParaInicio();
        }

        /// <summary>
        /// Saves the user and goes to the home page of the user's type, as BemvindoPageViewModel does.
        /// </summary>
        private async Task IrParaInicio()
        {
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json"), JsonConvert.SerializeObject(Global.Usuario));

            if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Aluno || Global.Usuario.Tipo == (int)Login.TipoUsuario.Funcionario) await Shell.Current.GoToAsync("//CarteirinhaPage");
            else if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Responsável) await Shell.Current.GoToAsync("//DependentesPage");
            else await Shell.Current.GoToAsync("//PrincipalPage");
        }
    }
}
