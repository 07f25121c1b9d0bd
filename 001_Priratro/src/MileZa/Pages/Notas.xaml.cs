/*
 * Shows the selected student's grades as a table: a waiting popup opens, the grades are updated on
 * a background task, then the Grade grid is filled on the main thread. Row 0 holds the assessment
 * names, and each later row holds one subject and its values. Grades flagged as new are cleared in
 * the database, the menu's new-item count is reset, the popups are closed, and an alert follows if
 * the update reported an error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MileZa.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notas : ContentPage
    {
        public Notas()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A child count above one is taken as a table already built, so later appearances do
            // not rebuild or refresh it.
            if (Grade.Children.Count > 1)
                return;

            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

            // StartNew with an async lambda yields a nested task, so Unwrap makes the continuation
            // observe the inner work, including its failures.
            await Task.Factory.StartNew(async () =>
            {
                var resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Notas);

                // Grid and label changes run on the main thread because the update finished on a
                // background thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var c = 0;

                    // Header columns start at 1, since column 0 holds the subject names.
                    foreach (var x in Database.Connection.Table<Avaliacao>().OrderBy(_ => _.Id))
                    {
                        c++;

                        Grade.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        Grade.Children.Add(new Label
                        {
                            Text = x.Nome,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            BackgroundColor = Color.White
                        }, c, 0);
                    }

                    var r = 0;
                    string _disciplina = "";

                    foreach (var x in
                        Database.Connection.Table<Models.Nota>().Where(_ => _.IdAluno == Setting.Current.IdAlunoSelecionado)
                            .OrderBy(_ => _.Disciplina).ThenBy(_ => _.Avaliacao))
                    {
                        // Rows are sorted by subject, so each change of subject starts a new row.
                        // For example, A/1, A/2, B/1 gives A on row 1 and B on row 2.
                        if (_disciplina != x.Disciplina)
                        {
                            r++;
                            _disciplina = x.Disciplina;

                            Grade.Children.Add(new Label
                            {
                                Text = _disciplina,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                BackgroundColor = Color.White
                            }, 0, r);
                        }

                        // The value goes in column x.Avaliacao, so it lines up with a header only
                        // when that number equals the assessment's position in Id order.
                        Grade.Children.Add(new Label
                        {
                            Text = x.Valor,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            BackgroundColor = Color.White
                        }, x.Avaliacao, r);

                        if (x.Novo)
                        {
                            x.Novo = false;
                            Database.Connection.Update(x);
                        }
                    }

                    // A row count of zero means the student has no grades.
                    if (r == 0)
                    {
                        stkGrade.IsVisible = false;
                        Mensagem.IsVisible = true;
                    }
                    else
                    {
                        stkGrade.IsVisible = true;
                        Mensagem.IsVisible = false;

                        Nome.Text = Setting.Current.NomeAlunoSelecionado;
                    }

                    ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Menu.MenuItemId.Notas).Novos = 0;

                    await PopupNavigation.Instance.PopAllAsync(true);

                    // The table is still built from the local data when the update failed, and
                    // only a short alert reports it.
                    if (resultado == UpdateData.Resultados.Erro)
                        CrossMessage.Current.ShortAlert(
                            "Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                });
            }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
        }
    }
}
