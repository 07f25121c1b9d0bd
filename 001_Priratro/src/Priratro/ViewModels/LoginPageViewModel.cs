/*
 * Runs the login form: the user picks one of four user types, TransfereTipo copies that choice
 * into Dados.Tipo and sets the field labels, and Reavaliar checks the fields that type needs.
 * Entrar validates, builds a Credencial from the trimmed fields and posts it. It then loads the
 * user's instituição, prepares the shell menu and loads a segurado. It stores user, instituição
 * and segurados in Global and in JSON files under the app data folder, navigates to a page chosen
 * by user type and finally resets the form. API errors and other exceptions are shown in a dialog,
 * and the wait indicator is hidden after either outcome.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using PlataformaDigital.Services;
using PlataformaDigital.ViewModels;
using Refit;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using System.Collections.ObjectModel;

namespace Priratro.ViewModels
{
    public partial class LoginPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Empty until a type is chosen; only TransfereTipo changes it, and the Corretor choice
        /// leaves it as it was.
        /// </summary>
        [ObservableProperty]
        private string legendaMatricula = "";

        [ObservableProperty]
        private string legendaNascimento = "";

        [ObservableProperty]
        private string legendaEmail = "E-mail:";

        [ObservableProperty]
        private string legendaTelefone = "Telefone:";

        [ObservableProperty]
        private Login dados = new Login();

        /// <summary>
        /// Holds the selected picker item as an object; TransfereTipo casts it to
        /// KeyValuePair&lt;int, string&gt; to read the key.
        /// </summary>
        [ObservableProperty]
        private object tipo;

        [ObservableProperty]
        private ObservableCollection<KeyValuePair<int, string>> items;

        /// <summary>
        /// Stays false until Entrar runs, so validation errors appear only after the first login
        /// attempt; it is set back to false after a successful login.
        /// </summary>
        private bool validar;

        public LoginPageViewModel()
        {
            // The keys are copied into Dados.Tipo and compared with Login.TipoUsuario values in
            // TransfereTipo, Reavaliar and Entrar.
            Items = new ObservableCollection<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "Aluno"),
                new KeyValuePair<int, string>(2, "Funcionário"),
                new KeyValuePair<int, string>(3, "Responsável"),
                new KeyValuePair<int, string>(4, "Corretor")
            };
        }

        [RelayCommand]
        private void Appearing()
        {

        }

        /// <summary>
        /// Login
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        async Task Entrar()
        {
            validar = true;
            Reavaliar();
            if (Dados.IsValid)
            {
                AguardarControl.Show("Aguarde");
                try
                {
                    // Android is sent as 1 and every other platform as 2, together with the app
                    // version string.
                    var plataforma = DeviceInfo.Platform == DevicePlatform.Android ? 1 : 2;
                    var versao = AppInfo.Current.Version.ToString();

                    // Optional fields use ?. so fields not used by the chosen type go as null.
                    // DataNascimento is null for Corretor; otherwise the trimmed text is parsed as
                    // dd/MM/yyyy, e.g. " 05/03/2010 " becomes 5 March 2010, and a bad format
                    // throws FormatException, which the general catch reports.
                    var credencial = new Credencial
                    {
                        CodigoInstituicao = Dados.CodigoPriratro.Value.Trim(),
                        Tipo = (int)Dados.Tipo.Value,
                        Matricula = Dados.Matricula.Value?.Trim(),
                        DataNascimento = Dados.Tipo.Value != (int)Login.TipoUsuario.Corretor ? DateTime.ParseExact(Dados.DataNascimento.Value.Trim(), "dd'/'MM'/'yyyy", System.Globalization.CultureInfo.InvariantCulture) : null,
                        CpfAluno = Dados.CpfAluno.Value?.Trim(),
                        NomeResponsavel = Dados.NomeResponsavel.Value?.Trim(),
                        CpfResponsavel = Dados.CpfResponsavel.Value?.Trim(),
                        Email = Dados.Email.Value?.Trim(),
                        Telefone = Dados.Telefone.Value?.Trim(),
                        TemWhatsapp = Dados.TemWhatsapp.Value,
                        Susep = Dados.Susep.Value?.Trim(),
                        Senha = Dados.Senha.Value?.Trim()
                    };

                    // Global.Usuario is set first, and the instituição is fetched with the code
                    // returned in usuario, not the typed code.
                    var usuario = await ApiPriratro.PostCredencial(credencial, plataforma, versao);
                    Global.Usuario = usuario;

                    var instituicao = await ApiPriratro.GetInstituicao(usuario.CodigoInstituicao);
                    Global.Instituicao = instituicao;


                    (Application.Current.MainPage as AppShell).PreparaMenu();

                    // Aluno, Funcionário and Responsável load the segurado for the returned
                    // institution and the typed matricula; Global.Segurados is replaced by a
                    // one-item list, and that item becomes the current segurado.
                    if (usuario.Tipo == (int)Login.TipoUsuario.Aluno || usuario.Tipo == (int)Login.TipoUsuario.Funcionario || usuario.Tipo == (int)Login.TipoUsuario.Responsável)
                    {
                        var s = await ApiPriratro.GetSegurado(usuario.CodigoInstituicao, credencial.Matricula);
                        Global.Segurados = new List<Segurado>
                        {
                            s
                        };
                        Global.SeguradoCorrente = Global.Segurados.FirstOrDefault();

                        // Each of the three writes overwrites its file under data in
                        // AppDataDirectory.
                        File.WriteAllText(Path.Combine(
                        Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                        "data", "usuario.json"),
                        JsonConvert.SerializeObject(usuario));

                        File.WriteAllText(Path.Combine(
                            Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                            "data", "instituicao.json"),
                            JsonConvert.SerializeObject(instituicao));

                        File.WriteAllText(Path.Combine(
                            Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                            "data", "segurados.json"),
                            JsonConvert.SerializeObject(Global.Segurados));
                    }
                    else
                    {
                        // Any other type, including Corretor, loads the segurado with the fixed
                        // arguments shown here instead of values from the credential, then stores
                        // and saves it the same way.
                        var s = await ApiPriratro.GetSegurado("919MF111", "133");
                        Global.Segurados = new List<Segurado>
                        {
                            s
                        };
                        Global.SeguradoCorrente = Global.Segurados.FirstOrDefault();

                        File.WriteAllText(Path.Combine(
                        Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                        "data", "usuario.json"),
                        JsonConvert.SerializeObject(usuario));

                        File.WriteAllText(Path.Combine(
                            Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                            "data", "instituicao.json"),
                            JsonConvert.SerializeObject(instituicao));

                        File.WriteAllText(Path.Combine(
                            Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                            "data", "segurados.json"),
                            JsonConvert.SerializeObject(Global.Segurados));
                    }

                    // Aluno and Funcionário go to CarteirinhaPage, Responsável goes to
                    // DependentesPage and any other type goes to PrincipalPage; the "//" prefix
                    // makes each an absolute shell route.
                    if (usuario.Tipo == (int)Login.TipoUsuario.Aluno || usuario.Tipo == (int)Login.TipoUsuario.Funcionario)
                        await Shell.Current.GoToAsync("//CarteirinhaPage");
                    else if (usuario.Tipo == (int)Login.TipoUsuario.Responsável)
                        await Shell.Current.GoToAsync("//DependentesPage");
                    else
                        await Shell.Current.GoToAsync("//PrincipalPage");

                    // Reset happens only after navigation succeeds, so a failed login keeps the
                    // user's input; clearing validar stops errors showing on the empty form.
                    validar = false;
                    Dados = new Login();
                    // Labels go back to their initial texts, matching the field initializers.
                    LegendaMatricula = "";
                    LegendaNascimento = "";
                    LegendaEmail = "E-mail:";
                    LegendaTelefone = "Telefone:";

                    // Every field value of the new Login is also cleared explicitly, including the
                    // consent flags, so no earlier input or consent carries over.
                    Dados.CodigoPriratro.Value = null;
                    Dados.Tipo.Value = null;
                    Dados.Matricula.Value = null;
                    Dados.CpfAluno.Value = null;
                    Dados.DataNascimento.Value = null;
                    Dados.NomeResponsavel.Value = null;
                    Dados.CpfResponsavel.Value = null;
                    Dados.Senha.Value = null;
                    Dados.Susep.Value = null;
                    Dados.Email.Value = null;
                    Dados.Telefone.Value = null;
                    Dados.TemWhatsapp.Value = false;
                    Dados.ResponsavelCiente.Value = false;
                    Dados.ConcordaComTermos.Value = false;

                    // Clears the picker selection so no type is chosen on the next visit.
                    Tipo = null;
                }
                catch (ApiException ex)
                {
                    string m = "";
                    // A 500 status, or content that does not parse as ErroApi, is read as
                    // ErroInterno; because of ?. the message may end with no text. Otherwise the
                    // ErroApi Details is shown.
                    if (ex.StatusCode == HttpStatusCode.InternalServerError || ErroApi.Ler<ErroApi>(ex.Content) is not { } erroApi)
                    {
                        ErroInterno erroInterno = ErroApi.Ler<ErroInterno>(ex.Content);
                        m = "Ocorreu um erro inesperado: " + erroInterno?.ExceptionMessage;
                    }
                    else
                    {
                        m = erroApi.Details;
                    }
                    await DialogoControl.Open(m, false);
                }
                catch (Exception Ex)
                {
                    // Covers non-API failures such as date parsing, showing the exception message.
                    await DialogoControl.Open("Ocorreu um erro inesperado tentando acessar o servidor na linha: " + Ex.Message, false);
                }
                // Runs after success and after either catch.
                AguardarControl.Hide();
            }
        }


        [RelayCommand]
        async Task ExibirTermos()
        {
            // The wait indicator is shown while the terms page is pushed.
            AguardarControl.Show("Aguarde");
            await Shell.Current.Navigation.PushAsync(new TermoUsoPage());
        }


        [RelayCommand]
        private void TransfereTipo()
        {
            // The selected item's integer key becomes Dados.Tipo, which the switch and Reavaliar
            // then compare with Login.TipoUsuario values.
            Dados.Tipo.Value = ((KeyValuePair<int, string>)Tipo).Key;
            switch (Dados.Tipo.Value)
            {
                case (int)Login.TipoUsuario.Aluno:
                    LegendaMatricula = "Matrícula do Aluno:";
                    LegendaNascimento = "Nascimento do Aluno:";
                    LegendaEmail = "E-mail do Aluno:";
                    LegendaTelefone = "Telefone do Aluno:";
                    break;
                case (int)Login.TipoUsuario.Funcionario:
                    LegendaMatricula = "Matrícula do Funcionário:";
                    LegendaNascimento = "Nascimento do Funcionário:";
                    LegendaEmail = "E-mail do Funcionário:";
                    LegendaTelefone = "Telefone do Funcionário:";
                    break;
                // A Responsável still enters the student's matricula and birth date, so only the
                // e-mail and phone labels name the Responsável.
                case (int)Login.TipoUsuario.Responsável:
                    LegendaMatricula = "Matrícula do Aluno:";
                    LegendaNascimento = "Nascimento do Aluno:";
                    LegendaEmail = "E-mail do Responsável:";
                    LegendaTelefone = "Telefone do Responsável:";
                    break;
                // Only the e-mail and phone labels change here; the matricula and birth-date
                // labels keep their previous text.
                case (int)Login.TipoUsuario.Corretor:
                    LegendaEmail = "E-mail do Corretor:";
                    LegendaTelefone = "Telefone do Corretor:";
                    break;
            }
            // Revalidates right away so that, after a login attempt, changing the type updates
            // which errors are shown.
            Reavaliar();
        }

        [RelayCommand]
        private void Reavaliar()
        {
            if (validar)
            {
                Dados.Validate(() =>
                {
                    // Checked first, so if the terms are not accepted the form is invalid for
                    // every user type.
                    if (!Dados.ConcordaComTermos.IsValid)
                        return false;

                    // CodigoPriratro, Tipo, Email and Telefone must be valid for all types. Aluno
                    // and Funcionário also need Matricula and DataNascimento. Responsável needs
                    // those plus CpfAluno and ResponsavelCiente. Corretor needs only Senha and
                    // Susep. A null Tipo matches no group, so the form is invalid.
                    return
                    Dados.CodigoPriratro.IsValid &&
                    Dados.Tipo.IsValid &&

                    Dados.Email.IsValid &&
                    Dados.Telefone.IsValid &&

                    (
                        ((Dados.Tipo.Value == (int)Login.TipoUsuario.Aluno || Dados.Tipo.Value == (int)Login.TipoUsuario.Funcionario) &&
                            Dados.Matricula.IsValid &&
                            Dados.DataNascimento.IsValid) ||

                        (Dados.Tipo.Value == (int)Login.TipoUsuario.Responsável &&
                            Dados.Matricula.IsValid &&
                            Dados.DataNascimento.IsValid &&
                            Dados.CpfAluno.IsValid &&
                            Dados.ResponsavelCiente.IsValid) ||

                        Dados.Tipo.Value == (int)Login.TipoUsuario.Corretor &&
                        (
                            Dados.Senha.IsValid &&
                            Dados.Susep.IsValid
                        )
                    );
                });
            }
        }
    }
}
