/*
 * Shows a selected student's attendance for each day of a chosen month. On appearing, the page
 * refreshes attendance data in the background and switches between the list and a message
 * depending on whether any record exists for the student. Choosing a month rebuilds the day list
 * from the local database. As each unseen record scrolls into view, its flag is cleared and
 * stored, and the menu's new-item counter goes down.
 */
using MileZa.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Frequencia : ContentPage
    {
        private string[] meses = { "Janeiro", "Fevereiro", "Março", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro" };

        public Frequencia()
        {
            InitializeComponent();

            // Lists only the months up to the current one, in order, so index i is month i + 1; in
            // April there are four entries, Janeiro to Abril.
            for(int i = 1; i <= DateTime.Today.Month; i++)
                Mes.Items.Add(meses[i - 1]);
        }

        public void OnLabelMesTapped(object sender, EventArgs e)
        {
            Mes.ShowItems();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The waiting popup stays up until the main-thread block below removes it with
            // PopAllAsync.
            await PopupNavigation.Instance.PushAsync(new Aguardar());

            // StartNew with an async lambda returns a task of a task; Unwrap makes the
            // continuation wait for the whole lambda rather than only its first await.
            await Task.Factory.StartNew(async () =>
            {
                var resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Frequencias);

                var frequencia = Database.Connection.Table<MileZa.Models.Frequencia>().FirstOrDefault(_ => _.IdAluno == Setting.Current.IdAlunoSelecionado);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (frequencia == null)
                    {
                        stkLista.IsVisible = false;
                        Mensagem.IsVisible = true;
                    }
                    else
                    {
                        stkLista.IsVisible = true;
                        Mensagem.IsVisible = false;
                        Nome.Text = Setting.Current.NomeAlunoSelecionado;

                        // Selects the last listed month, which is the current one.
                        Mes.SelectedIndex = Mes.Items.Count - 1;
                    }

                    await PopupNavigation.Instance.PopAllAsync();

                    // Local data is still shown when the update fails; the alert only warns that
                    // it may be out of date.
                    if (resultado == UpdateData.Resultados.Erro)
                    {
                        CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                    }
                });
            }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
        }

        public void OnMesSelected(object sender, EventArgs e)
        {
            var lista = new ObservableCollection<ListItem>();

            string[] diasSemana = { "Domingo", "Segunda", "Terça", "Quarta", "Quinta", "Sexta", "Sábado" };
            // Builds one row per day of the school year's month, querying the database once per
            // day; February of a leap year gives 29 rows with Ids "01" to "29".
            for (int i = 1; i <= DateTime.DaysInMonth(Setting.Current.AnoLetivo, Mes.SelectedIndex + 1); i++)
            {
                int mes = Array.IndexOf(meses, Mes.SelectedItem) + 1;
                var data = new DateTime(Setting.Current.AnoLetivo, mes, i);

                string Texto = "";
                var data_ = data.ToString("yyyy-MM-dd");
                var frequencia = Database.Connection.Table<MileZa.Models.Frequencia>().FirstOrDefault(_ => _.Data == data_ && _.IdAluno == Setting.Current.IdAlunoSelecionado);

                if (frequencia != null)
                {
                    // Situation codes 1, 2 and 3 map to present, late and absent; any other code,
                    // or a day with no record, leaves the text empty.
                    if (frequencia.IdSituacao == 1)
                        Texto = "Presente";
                    else if (frequencia.IdSituacao == 2)
                        Texto = "Atrasado";
                    else if (frequencia.IdSituacao == 3)
                        Texto = "Faltou";
                    else
                        Texto = "";
                }

                var item = new ListItem
                {
                    Id = i.ToString("00"),
                    Titulo = diasSemana[(int)data.DayOfWeek].Substring(0, 3),
                    Texto = Texto,
                    Novo = frequencia == null ? false : frequencia.Novo,
                    MaisInformacoes = new Observavel<string>(frequencia == null ? "" : frequencia.Hora)
                };

                lista.Add(item);
            }

            Lista.ItemsSource = lista;
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (ListItem)e.Item;

            // Novo can only be true for a day that has a stored record, and clearing it here stops
            // a second pass when the row reappears.
            if (item.Novo)
            {
                item.Novo = false;

                int mes = Array.IndexOf(meses, Mes.SelectedItem) + 1;
                // Rebuilds the yyyy-MM-dd key from today's calendar year, the selected month and
                // the row's two-digit day Id.
                string data = string.Format("{0:0000}-{1:00}-{2:00}", DateTime.Today.Year, mes, int.Parse(item.Id));

                var frequencia = Database.Connection.Table<MileZa.Models.Frequencia>().First(_ => _.Data == data && _.IdAluno == Setting.Current.IdAlunoSelecionado);
                frequencia.Novo = false;
                Database.Connection.Update(frequencia);

                var item_ = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Frequencia);
                // The menu badge is decremented only while positive, so it never drops below zero.
                if (item_.Novos > 0)
                    item_.Novos--;
            }
        }
    }
}
