/*
 * Steps through the exam questions held in Questoes, showing one at a time through Questao and its
 * 1-based position Ordem. Appearing starts at the first question, and Proximo and Anterior move by
 * one without passing either end. Each question shown is a copy whose text fields are wrapped in a
 * div with id outerDivMark. Every change to Questao then schedules a pass that sizes each WebView
 * on the current page to the height of that div.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Priratro.Models;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class QuestaoEnemPageViewModel : BaseViewModel
    {

        #region Atributos

        /// <summary>
        /// Set by the first Appearing, so returning to the page keeps the current position instead
        /// of resetting to the first question.
        /// </summary>
        bool iniciado;

        /// <summary>
        /// Must hold at least one question before Appearing runs, because Appearing reads
        /// Questoes[0].
        /// </summary>
        [ObservableProperty]
        List<QuestaoEnem> questoes;

        [ObservableProperty]
        QuestaoEnem questao;

        /// <summary>
        /// Position is 1-based: question Ordem is Questoes[Ordem-1], so Ordem 3 shows Questoes[2].
        /// </summary>
        [ObservableProperty]
        int ordem;

        #endregion

        #region Métodos

        [RelayCommand]
        private void Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            Ordem = 1;
            // A new object is built rather than changing the list entry, so the stored texts stay
            // unwrapped and moving back and forth never nests the div twice.
            Questao = new QuestaoEnem
            {
                Ano = Questoes[0].Ano,
                IdArea = Questoes[0].IdArea,
                Numero = Questoes[0].Numero,
                Enunciado = "<div id='outerDivMark'>" + Questoes[0].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + Questoes[0].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + Questoes[0].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + Questoes[0].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + Questoes[0].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + Questoes[0].AlternativaE + "</div>",
                Resposta = Questoes[0].Resposta
            };
        }

        [RelayCommand]
        private void Proximo()
        {
            // Stops at the last question: with 5 questions, Proximo at Ordem 5 returns and Ordem
            // stays 5.
            if (Ordem == Questoes.Count) return;
            Ordem += 1;
            Questao = new QuestaoEnem
            {
                Ano = Questoes[Ordem-1].Ano,
                IdArea = Questoes[Ordem-1].IdArea,
                Numero = Questoes[Ordem-1].Numero,
                Enunciado = "<div id='outerDivMark'>" + Questoes[Ordem-1].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaE + "</div>",
                Resposta = Questoes[Ordem-1].Resposta
            };
        }

        [RelayCommand]
        private void Anterior()
        {
            // Stops at the first question: at Ordem 3, Anterior moves to 2 and shows Questoes[1].
            if (Ordem == 1) return;
            Ordem -= 1;
            Questao = new QuestaoEnem
            {
                Ano = Questoes[Ordem-1].Ano,
                IdArea = Questoes[Ordem-1].IdArea,
                Numero = Questoes[Ordem-1].Numero,
                Enunciado = "<div id='outerDivMark'>" + Questoes[Ordem-1].Enunciado + "</div>",
                AlternativaA = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaA + "</div>",
                AlternativaB = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaB + "</div>",
                AlternativaC = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaC + "</div>",
                AlternativaD = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaD + "</div>",
                AlternativaE = "<div id='outerDivMark'>" + Questoes[Ordem-1].AlternativaE + "</div>",
                Resposta = Questoes[Ordem-1].Resposta
            };
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Called by the generated Questao setter after each change. The measuring is queued on the
        /// dispatcher and runs 3 seconds later, so it sees whatever HTML the WebViews hold by then.
        /// </summary>
        partial void OnQuestaoChanged(QuestaoEnem value)
        {
            Application.Current.Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(3), async () =>
            {
                var pagina = Shell.Current.CurrentPage as ContentPage;
                // Returns without measuring when the current page is not a ContentPage or has no
                // content.
                if (pagina?.Content is null) return;
                // Walks all descendants, so WebViews nested at any depth are measured, each
                // awaited in turn.
                var tree = pagina.Content.GetVisualTreeDescendants();
                foreach (var item in tree)
                {
                    if(item is WebView)
                    {
                        WebView wv = (WebView)item;
                        // Each WebView reports the larger of scrollHeight and offsetHeight of its
                        // own outerDivMark. For example, "420" becomes HeightRequest 420; a result
                        // that is not a number leaves the height as it was.
                        string x = await wv.EvaluateJavaScriptAsync("function _(){var el = document.getElementById('outerDivMark');return Math.max( el.scrollHeight, el.offsetHeight );};_();");
                        if (double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var altura))
                            wv.HeightRequest = altura;
                    }
                }
            });
        }

        #endregion

    }
}
