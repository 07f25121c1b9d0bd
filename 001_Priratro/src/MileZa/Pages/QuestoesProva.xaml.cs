/*
 * Runs an online test. OnAppearing loads the questions once through Chama, Exibe shows one at a
 * time with the answer chosen so far, and OnEnviarClicked sends all the answers in one call. Chama
 * builds each request from the first local Usuario and the Prova's Id, and adds the answers only
 * for the submit call. respostas is sized to the question list and indexed like it, holding the
 * tapped button's text or null; posicao is the index on screen, shared by the answer and
 * navigation handlers. A successful submit stamps DataTermino on the Prova, saves it locally and
 * leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MileZa.Models;
using MileZa.Utils;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Takes an online test: questions come from the service, one at a time; the answers (one letter
    /// per question, empty if unanswered) are sent together, and sending sets DataTermino.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestoesProva : ContentPage
    {
        private const string UrlServico = "https://www.app-service.example/aplicativo/v2/aplicativo.asmx";
        private const string NamespaceServico = "http://service.example/";

        private readonly Prova prova;
        private List<XElement> questoes;
        private string[] respostas;
        private int posicao;

        public QuestoesProva(Prova prova)
        {
            InitializeComponent();

            this.prova = prova;
            lblTitulo.Text = prova.Titulo;
            // The deadline shows only when the test has a start and TempoLimite parses as a
            // TimeSpan; for example, a start at 14:00 plus "01:30" shows 15:30 on the same day. A
            // non-empty DataInicio must match "yyyy-MM-dd HH:mm", or ParseExact throws here.
            if (!string.IsNullOrEmpty(prova.DataInicio) && TimeSpan.TryParse(prova.TempoLimite, CultureInfo.InvariantCulture, out TimeSpan tempo))
            {
                DateTime inicio = DateTime.ParseExact(prova.DataInicio, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                lblPrazo.Text = "Enviar até " + inicio.Add(tempo).ToString("dd/MM/yyyy HH:mm");
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Questions are loaded once; a failed load leaves questoes null, so the next
            // appearance tries again.
            if (questoes != null)
                return;

            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
            try
            {
                // A null reply from the client (a failure with throwExceptions false) makes
                // XElement.Parse throw, and the catch reports that as a connection failure.
                var result = XElement.Parse(await Chama("QuestoesProva", null)).Element("QuestoesProvaResult");
                if (result.Element("Sucesso").Value == "true")
                {
                    questoes = result.Element("Dados").Descendants("Questao").ToList();
                    // One slot per question, all starting null, which means unanswered.
                    respostas = new string[questoes.Count];
                    Mensagem.IsVisible = questoes.Count == 0;
                    stkQuestao.IsVisible = questoes.Count > 0;
                    Exibe(0);
                }
                else
                {
                    Mensagem.IsVisible = true;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
            }

            // Closes the waiting popup whatever happened above.
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// The respostas parameter hides the field of the same name; passing null leaves the
        /// Respostas element out of the request.
        /// </summary>
        private System.Threading.Tasks.Task<string> Chama(string operacao, List<string> respostas)
        {
            // Expects a user row in the local database; without one, usuario is null and building
            // the parameters throws.
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            var parametros = new Dictionary<string, object>()
            {
                { "CodigoInstituicao", usuario.CodigoInstituicao },
                { "Tipo", (int)usuario.Tipo },
                { "Login", usuario.Login },
                { "Id", prova.Id }
            };
            if (respostas != null)
                parametros.Add("Respostas", respostas);

            return new SoapClient().PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, operacao, parametros,
                new Dictionary<string, object>()
                {
                    { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                }, false, 90000);
        }

        private void Exibe(int indice)
        {
            if (questoes == null || indice < 0 || indice >= questoes.Count)
                return;

            posicao = indice;
            XElement questao = questoes[indice];
            lblNumero.Text = "Questão " + questao.Element("Numero")?.Value;
            lblEnunciado.Text = questao.Element("Enunciado")?.Value;
            lblAlternativas.Text = string.Join("\n", "ABCDE".Select(letra => $"{letra}) {questao.Element("Alternativa" + letra)?.Value}"));
            // Unanswered questions (null) show "-".
            lblResposta.Text = "Sua resposta: " + (respostas[indice] ?? "-");
            lblPosicao.Text = $"{indice + 1} de {questoes.Count}";
        }

        private void OnAlternativaClicked(object sender, EventArgs e)
        {
            // Stores the tapped button's text as this question's answer, replacing any earlier
            // choice; Exibe then redraws the label.
            respostas[posicao] = ((Button)sender).Text;
            Exibe(posicao);
        }

        private void OnAnteriorClicked(object sender, EventArgs e)
        {
            Exibe(posicao - 1);
        }

        private void OnProximaClicked(object sender, EventArgs e)
        {
            Exibe(posicao + 1);
        }

        private async void OnEnviarClicked(object sender, EventArgs e)
        {
            // Counts null and empty slots; for example, 3 unanswered out of 10 makes the prompt
            // ask about 3 missing questions.
            int faltam = respostas.Count(string.IsNullOrEmpty);
            if (!await DisplayAlert("", faltam == 0 ? "Deseja enviar suas respostas?" : $"Há {faltam} questão(ões) sem resposta. Deseja enviar assim mesmo?", "Sim", "Não"))
                return;

            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
            try
            {
                // Nulls become "" so the list keeps one entry per question and each answer stays
                // at its question's position.
                var result = XElement.Parse(await Chama("RespostasProva", respostas.Select(_ => _ ?? "").ToList())).Element("RespostasProvaResult");
                // The popup is closed on each path before an alert is shown; the catch does the
                // same.
                await PopupNavigation.Instance.PopAllAsync(true);
                if (result.Element("Sucesso").Value == "true")
                {
                    // Stamped with the device's local time in the same format DataInicio uses,
                    // then written back through Update.
                    prova.DataTermino = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    Database.Connection.Update(prova);
                    await DisplayAlert("", "Respostas enviadas com sucesso.", "Ok");
                    await Navigation.PopAsync();
                }
                else
                {
                    // Shows the service's Erro text; if Erro is missing, the message is null.
                    await DisplayAlert("Respostas não enviadas", result.Element("Erro")?.Value, "Fechar");
                }
            }
            catch (Exception)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
                await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
            }
        }
    }
}
