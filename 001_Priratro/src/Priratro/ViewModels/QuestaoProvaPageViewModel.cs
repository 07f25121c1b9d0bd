/*
 * Pages through a list of exam questions one at a time and prepares each for display in WebViews.
 * Appearing loads the first question once. Proximo and Anterior move the 1-based Ordem within the
 * list, and each copies the question at index Ordem - 1 into a new Questao, wrapping every text
 * field in an outerDivMark div. Each new Questao triggers OnQuestaoChanged, which later resizes
 * every WebView on the current page to fit its content.
 */
using System;
using System.Collections.Generic;
using Priratro.Models;
using PlataformaDigital.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

namespace Priratro.ViewModels
{
    public partial class QuestaoProvaPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set on the first appearance, so later appearances keep the current position instead of
        /// going back to the first question.
        /// </summary>
        private bool iniciado;

        [ObservableProperty]
        private List<QuestaoProva> questoes;

        [ObservableProperty]
        private QuestaoProva questao;

        /// <summary>
        /// Ranges from 1 to the question count; the list index is always Ordem - 1.
        /// </summary>
        [ObservableProperty]
        private int ordem;

        [RelayCommand]
        private void Appearing()
        {
            if (iniciado)
                return;
            else
                iniciado = true;

            Ordem = 1;

            // The outerDivMark wrapper is what the height script in OnQuestaoChanged measures.
            // Questoes must already hold at least one item when the page first appears, or
            // indexing item 0 throws.
            Questao = new QuestaoProva
            {
                Numero = questoes[0].Numero,
                Ordem = questoes[0].Ordem,
                Enunciado = "<div id='outerDivMark'>" + questoes[0].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + questoes[0].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + questoes[0].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + questoes[0].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + questoes[0].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + questoes[0].AlternativaE + "</div>",
                Resposta = questoes[0].Resposta,
                Gabarito = questoes[0].Gabarito,
            };
        }

        [RelayCommand]
        private void Proximo()
        {
            // At the last question nothing changes. For example, with 5 questions, Ordem stays 5
            // and Questao is not replaced, so no resize is scheduled.
            if (Ordem == this.questoes.Count)
                return;
            Ordem += 1;

            Questao = new QuestaoProva
            {
                Numero = questoes[Ordem - 1].Numero,
                Ordem = questoes[Ordem - 1].Ordem,
                Enunciado = "<div id='outerDivMark'>" + questoes[Ordem - 1].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaE + "</div>",
                Resposta = questoes[Ordem - 1].Resposta,
                Gabarito = questoes[Ordem - 1].Gabarito,
            };
        }

        [RelayCommand]
        private void Anterior()
        {
            // Ordem is lowered before indexing, so moving back from Ordem 3 shows questoes[1].
            if (Ordem == 1)
                return;
            else
                Ordem -= 1;

            Questao = new QuestaoProva
            {
                Numero = questoes[Ordem - 1].Numero,
                Ordem = questoes[Ordem - 1].Ordem,
                Enunciado = "<div id='outerDivMark'>" + questoes[Ordem - 1].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + questoes[Ordem - 1].AlternativaE + "</div>",
                Resposta = questoes[Ordem - 1].Resposta,
                Gabarito = questoes[Ordem - 1].Gabarito,
            };
        }

        partial void OnQuestaoChanged(QuestaoProva value)
        {
            // The 3-second delay lets the WebViews render the new HTML before they are measured.
            // Each new Questao schedules its own pass.
            Application.Current!.Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(3), async () =>
            {
                var tree = ((ContentPage)Shell.Current.CurrentPage).Content.GetVisualTreeDescendants();
                foreach (var item in tree)
                {
                    if (item is WebView)
                    {
                        var webview = (WebView)item;
                        // Returns the larger of the wrapper div's scroll and offset heights. The
                        // result comes back as a string, which is converted to a double for
                        // HeightRequest.
                        var altura = await webview.EvaluateJavaScriptAsync(@"function _(){var el = document.getElementById('outerDivMark');return Math.max( el.scrollHeight, el.offsetHeight );};_();");
                        webview.HeightRequest = Convert.ToDouble(altura);
                    }
                }
            });
        }


    }
}
