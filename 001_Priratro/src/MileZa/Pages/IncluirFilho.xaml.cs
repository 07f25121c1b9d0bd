/*
 * Adds a child to the guardian's account. It validates the inputs, shows Aguardar and calls the
 * SOAP Login with the stored user's data plus the new registration. On success it stores the
 * returned Aluno, subscribes to push topics, reruns the full data update, and closes both the
 * popup and the page. A rejected login shows an authentication alert, and any exception shows a
 * communication alert. Both of those paths then close the popups and stay on the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MileZa.Interfaces;
using MileZa.Models;
using MileZa.Utils;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Adds a child/dependant of the guardian: the Login service checks the registration and birth
    /// date and returns the student's data.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncluirFilho : ContentPage
    {
        public IncluirFilho()
        {
            InitializeComponent();
        }

        private async void OnIncluirClicked(object sender, EventArgs e)
        {
            string Matricula = (matricula.Text ?? "").Trim();
            // Both checks run before returning, so both error messages can show at once.
            msgMatricula.IsVisible = Matricula == "";
            // Only the exact dd/MM/yyyy form with invariant culture is accepted, for example
            // "05/03/2010".
            msgNascimento.IsVisible = !DateTime.TryParseExact((nascimento.Text ?? "").Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime Nascimento);
            if (msgMatricula.IsVisible || msgNascimento.IsVisible)
                return;

            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
            // With no user row, usuario is null and the field reads below throw inside the try,
            // which ends in the communication alert.
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            try
            {
                // Tipo is sent as the enum's number and the user's Login as CPF, with Senha and
                // SUSEP empty. Errors surface as exceptions caught below.
                var xml = await new SoapClient().PostAsyncAsString(Setting.Current.SoapEndpointURI, SoapClient.SoapVersion.Soap11, Setting.Current.SoapNS, "Login",
                    new Dictionary<string, object>
                    {
                        { "Codigo", usuario.CodigoInstituicao },
                        { "Tipo", (int)usuario.Tipo },
                        { "Matricula", Matricula },
                        { "Nascimento", Nascimento },
                        { "Nome", usuario.Nome },
                        { "CPF", usuario.Login },
                        { "Senha", "" },
                        { "SUSEP", "" },
                        { "Email", usuario.Email },
                        { "Plataforma", Device.RuntimePlatform },
                        { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                    },
                    new Dictionary<string, object>
                    {
                        { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                    }, throwExceptions: false, timeout: 90000);
                // A response without LoginResult gives null here, and the next Element call throws
                // into the catch.
                XElement root = XElement.Parse(xml).Element("LoginResult");

                // Only the exact text "true" counts as success. Anything else falls through to the
                // authentication alert.
                if (root.Element("Sucesso").Value == "true")
                {
                    // Only the first returned Aluno is stored. An empty list makes First throw
                    // into the catch.
                    var xmlAluno = root.Element("Dados").Element("Alunos").Elements("Aluno").First();
                    var aluno = new Aluno
                    {
                        CodigoInstituicao = xmlAluno.Element("Instituicao").Value,
                        Seguradora = xmlAluno.Element("Seguradora").Value,
                        Matricula = xmlAluno.Element("Matricula").Value,
                        Nome = xmlAluno.Element("Nome").Value,
                        Turma = xmlAluno.Element("Turma").Value,
                        Nascimento = xmlAluno.Element("Nascimento").Value,
                        Ativo = true
                    };
                    Database.Connection.Insert(aluno);

                    // Each run of non-alphanumeric characters becomes one underscore. For example,
                    // registration "2023/01-5" gives "M_2023_01_5". Class " 3º ano A" is trimmed
                    // and upper-cased to give "T_3_ANO_A".
                    var topicos = new List<string> { "M_" + Regex.Replace(aluno.Matricula, "[^0-9a-zA-Z]+", "_") };
                    if (!String.IsNullOrEmpty(aluno.Turma))
                        topicos.Add("T_" + Regex.Replace(aluno.Turma.Trim().ToUpper(), "[^0-9a-zA-Z]+", "_"));
                    CrossFirebasePushNotification.Current.Subscribe(topicos.ToArray());

                    // The reset and full run happen with the wait popup still open, so the new
                    // student's content loads before the page closes.
                    UpdateData.Instance.ResetDatas(UpdateData.Elementos.Todos);
                    await UpdateData.Instance.Run(UpdateData.Elementos.Todos);

                    // The wait popup closes before this page is popped, and return skips the
                    // shared PopAllAsync below.
                    await PopupNavigation.Instance.PopAllAsync(true);
                    await Navigation.PopAsync();
                    return;
                }
                await DisplayAlert("Falha na autenticação", "A 'Matrícula' ou a 'Data de Nascimento' não estão corretas.", "Ok");
            }
            catch
            {
                await DisplayAlert("Falha na comunicação", "Não foi possível comunicar-se com o servidor.", "Ok");
            }
            // Shared exit of the failure paths, closing the wait popup after the alert.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
