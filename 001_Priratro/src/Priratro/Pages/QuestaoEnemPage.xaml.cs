/*
 * Hands the received question list to the page's view model, which it reads from the binding
 * context.
 */
using Priratro.Models;
using Priratro.ViewModels;
using PlataformaDigital.Converters;

namespace Priratro.Pages
{
    public partial class QuestaoEnemPage : ContentPage
    {
        public QuestaoEnemPage(List<QuestaoEnem> questoes)
        {
            // This must run before the assignment, which reads the view model from BindingContext.
            InitializeComponent();
            (this.BindingContext as QuestaoEnemPageViewModel).Questoes = questoes;
        }
    }
}
