/*
 * Builds the app's main menu-and-detail shell and routes the user from it using data in the local
 * database. The constructor picks the first detail page from the stored user's type. Each time the
 * shell appears, it warns once about dark theme and reports the access to a SOAP service. If the
 * service returns a block value, that value is stored as a "BLOQUEADO" parameter. The shell then
 * swaps the main page to a blocking page or a student re-authentication page, or shows a reminder
 * popup for agenda entries.
 */
using MileZa.Utils;
using MileZa.Interfaces;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Xml.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileZa.Models;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Principal : MasterDetailPage
    {
        public Principal()
        {
            InitializeComponent();

            // Only iOS gets an explicit menu icon.
            if (Device.RuntimePlatform == Device.iOS)
                Icon = "icon_menu.png";
            Master = new Menu();

            // Reads only the first stored user; a null result means nobody is stored and the card
            // page is shown.
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            // Student mode is checked first, so it overrides whatever type the stored user has.
            if (Setting.Current.ModoAluno || usuario == null || usuario.Tipo == Usuario.Tipos.Aluno || usuario.Tipo == Usuario.Tipos.Funcionario)
            {
                Detail = new NavigationPage(new Carteirinha());
            }
            else if (usuario.Tipo == Usuario.Tipos.Responsavel)
            {
                Detail = new NavigationPage(new Filhos());
            }
            else
            {
                // Reached by any user type other than student, employee or guardian.
                Detail = new NavigationPage(new Inicio());
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The alerts and main-page swaps below run on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Application.Current.RequestedTheme == OSAppTheme.Dark && !Setting.Current.ExibiuMensagemModoDark)
                {
                    // The flag is set before the alert is awaited, so the warning is shown at most
                    // once even if the alert is dismissed abnormally.
                    Setting.Current.ExibiuMensagemModoDark = true;

                    await DisplayAlert("AVISO",
                        "Este aplicativo não é compativel com modo dark. Favor alterar a configuração para melhor visualização.",
                        "Ok");
                }

                // Any failure here skips the report and leaves the block check to rely on the
                // parameter already stored locally. Failures include no network, malformed XML, a
                // missing element, or no stored user.
                try
                {
                    var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();

                    var client = new SoapClient();
                    var response = await client.PostAsyncAsString(
                        new System.Uri("https://www.app-service.example/aplicativo/v2/aplicativo.asmx"),
                        SoapClient.SoapVersion.Soap11,
                        "http://service-namespace.example/",
                        "Acessado",
                        new System.Collections.Generic.Dictionary<string, object>
                        {
                    { "CodigoInstituicao", usuario.CodigoInstituicao },
                    { "Tipo", (int)usuario.Tipo },
                    { "Login", usuario.Login },
                    { "Plataforma", Device.RuntimePlatform },
                    { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                        },
                        new System.Collections.Generic.Dictionary<string, object>
                        {
                    { "Authentication", new System.Collections.Generic.KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                        },
                        false,
                        90000);

                    // Any "Sucesso" text other than exactly "true" is treated as a block, and the
                    // "Dados" text becomes the stored value.
                    var data = XElement.Parse(response).Element("AcessadoResult");
                    if (data.Element("Sucesso").Value != "true")
                    {
                        var bloqueado = data.Element("Dados").Value;
                        // Inserts or updates, so at most one "BLOQUEADO" row is written by this
                        // code.
                        var parametro = Database.Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "BLOQUEADO");
                        if (parametro == null)
                            Database.Connection.Insert(new Parametro { Nome = "BLOQUEADO", Valor = bloqueado });
                        else
                        {
                            parametro.Valor = bloqueado;
                            Database.Connection.Update(parametro);
                        }
                    }
                }
                catch (System.Exception)
                { }

                // Only the row's existence matters, not its value; once stored, every later
                // appearance redirects to the blocking page.
                var parametroBloqueado = Database.Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "BLOQUEADO");
                if (parametroBloqueado != null)
                    Application.Current.MainPage = new Bloqueado();
                else
                {
                    // Any student whose current card year differs from the available year forces
                    // re-authentication.
                    var alunos = Database.Connection.Table<Aluno>().FirstOrDefault(_ => _.AnoCarteirinhaAtual != _.AnoCarteirinhaDisponivel);
                    if (alunos != null)
                    {
                        Application.Current.MainPage = new AutenticaAlunos();
                    }
                    else
                    {
                        var alertar = false;

                        // Dates are matched as "yyyy-MM-dd" strings, so Agenda.Data must be stored
                        // in that exact format to match.
                        var dataAgenda = System.DateTime.Today.ToString("yyyy-MM-dd");
                        var agenda = Database.Connection.Table<Agenda>().FirstOrDefault(_ =>
                            _.Data == dataAgenda
                            && _.AvisarDia);
                        alertar = agenda != null;

                        dataAgenda = System.DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        agenda = Database.Connection.Table<Agenda>().FirstOrDefault(_ =>
                            _.Data == dataAgenda
                            && _.AvisarVespera);
                        // A popup appears if today has a same-day warning or tomorrow has an eve
                        // warning.
                        alertar = alertar || agenda != null;

                        if (alertar)
                            await PopupNavigation.Instance.PushAsync(new Lembrete(), true);
                    }
                }
            });
        }
    }
}
