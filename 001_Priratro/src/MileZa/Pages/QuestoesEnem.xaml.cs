/*
 * Shows the Enem questions that match a year, area, subject and topic filter, one question at a
 * time. The constructor keeps the filter and shows it as a label. OnAppearing fetches the list
 * once through SoapClient while an Aguardar popup is open. Exibe renders the question at an index
 * and records that index in posicao, and the previous and next handlers step from there. The
 * answer label is filled for every question but stays hidden until OnRespostaClicked reveals it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MileZa.Utils;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Enem questions for the chosen filter, one at a time, with the right answer on request.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestoesEnem : ContentPage
    {
        private readonly string ano;
        private readonly int area;
        private readonly int? disciplina;
        private readonly string assunto;
        private List<XElement> questoes;
        private int posicao;

        public QuestoesEnem(string ano, int area, string areaNome, int? disciplina, string disciplinaNome, string assunto)
        {
            InitializeComponent();

            this.ano = ano;
            this.area = area;
            this.disciplina = disciplina;
            this.assunto = assunto;
            // Null or empty parts are dropped before joining, so year "2019", areaNome
            // "Matemática", a null disciplinaNome and an empty topic give "2019 - Matemática".
            lblFiltro.Text = string.Join(" - ", new[] { ano, areaNome, disciplinaNome, assunto }.Where(_ => !string.IsNullOrEmpty(_)));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A loaded list is kept when the page appears again, for example after coming back
            // from another page. If loading failed, questoes is still null, so the next appearance
            // tries again.
            if (questoes != null)
                return;

            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
            try
            {
                // With throwExceptions false the client returns null on a network, timeout or
                // format failure, and XElement.Parse then throws, so those failures also end in
                // the catch below. The reply has its namespaces removed, so plain local names find
                // its elements.
                var result = XElement.Parse(await new SoapClient().PostAsyncAsString(new Uri("https://www.app.example/aplicativo/v2/aplicativo.asmx"), SoapClient.SoapVersion.Soap11, "http://plataforma.example/", "QuestoesEnem",
                    new Dictionary<string, object>()
                    {
                        { "Ano", ano },
                        { "Area", area },
                        { "Disciplina", disciplina },
                        { "Assunto", assunto },
                    },
                    new Dictionary<string, object>()
                    {
                        { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                    }, false, 90000)).Element("QuestoesEnemResult");

                // A missing Sucesso or Dados element throws a NullReferenceException, and the
                // catch reports that as a connection failure.
                if (result.Element("Sucesso").Value == "true")
                {
                    questoes = result.Element("Dados").Descendants("Questao").ToList();
                    // With zero questions only the message shows, and Exibe(0) returns at its
                    // bounds check.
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

            // Reached after success, after a service failure and after a caught exception, closing
            // the popup pushed above in each case.
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        private void Exibe(int indice)
        {
            // Out-of-range indexes are ignored and posicao is left unchanged, so previous on the
            // first question and next on the last do nothing.
            if (questoes == null || indice < 0 || indice >= questoes.Count)
                return;

            posicao = indice;
            XElement questao = questoes[indice];
            lblNumero.Text = "Questão " + questao.Element("Numero")?.Value;
            lblEnunciado.Text = questao.Element("Enunciado")?.Value;
            // Builds one line per letter A to E; a missing AlternativaX element leaves just "X) ".
            lblAlternativas.Text = string.Join("\n", "ABCDE".Select(letra => $"{letra}) {questao.Element("Alternativa" + letra)?.Value}"));
            lblResposta.Text = "Resposta: " + questao.Element("Resposta")?.Value;
            // Hidden again on every move, so the answer to a new question has to be requested
            // again.
            lblResposta.IsVisible = false;
            lblPosicao.Text = $"{indice + 1} de {questoes.Count}";
        }

        private void OnRespostaClicked(object sender, EventArgs e)
        {
            lblResposta.IsVisible = true;
        }

        private void OnAnteriorClicked(object sender, EventArgs e)
        {
            Exibe(posicao - 1);
        }

        private void OnProximaClicked(object sender, EventArgs e)
        {
            Exibe(posicao + 1);
        }
    }
}
