/*
 * Lists every day of a selected month of the school year with that day's event title and the
 * user's note, after refreshing events from the network when the page appears. OnAppearing shows a
 * waiting popup, runs the event update, then sets the month picker; OnMesSelected rebuilds the
 * list for that month from the local database. Tapping a row makes it the only editable one, and
 * its edit button opens EditarAgenda with this page, which can call Update to reload that day's
 * note. Rows flagged as new are cleared in the database as they scroll into view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MileZa.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calendario : ContentPage {
        
        public Calendario() {
            InitializeComponent();
            // Order matters: index 0 is January, so the picker index plus one is the month number
            // used throughout the page.
            Mes.Items.Add("Janeiro");
            Mes.Items.Add("Fevereiro");
            Mes.Items.Add("Março");
            Mes.Items.Add("Abril");
            Mes.Items.Add("Maio");
            Mes.Items.Add("Junho");
            Mes.Items.Add("Julho");
            Mes.Items.Add("Agosto");
            Mes.Items.Add("Setembro");
            Mes.Items.Add("Outubro");
            Mes.Items.Add("Novembro");
            Mes.Items.Add("Dezembro");
        }
        
        public void OnLabelMesTapped(object sender, EventArgs e) {
            Mes.ShowItems();
        }
        
        protected override async void OnAppearing() {
            base.OnAppearing();
            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
            // The update runs off the UI thread and hands its result back through
            // BeginInvokeOnMainThread; Unwrap makes the task finish only when the async lambda
            // does, so FecharSeFalhou sees its outcome.
            await Task.Factory.StartNew(async () => {
                UpdateData.Resultados resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Eventos);
                Device.BeginInvokeOnMainThread(async () => {
                    await PopupNavigation.Instance.PopAllAsync(true);
                    if (resultado == UpdateData.Resultados.Erro) {
                        CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                    }
                    // When today falls outside the configured school year, the page opens on
                    // January; otherwise it opens on the current month, e.g. March gives index 2.
                    if (DateTime.Today.Year == Setting.Current.AnoLetivo) {
                        Mes.SelectedIndex = DateTime.Today.Month - 1;
                    } else {
                        Mes.SelectedIndex = 0;
                    }
                });
            }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
        }
        
        public void OnMesSelected(object sender, EventArgs e) {
            ObservableCollection<ListItem> itens = new ObservableCollection<ListItem>();
            object itemInicial = null;
            string[] diasDaSemana = new string[] { "Domingo", "Segunda", "Terça", "Quarta", "Quinta", "Sexta", "Sábado" };
            // One row per calendar day, e.g. February 2024 yields 29 rows.
            for (int dia = 1; dia <= DateTime.DaysInMonth(Setting.Current.AnoLetivo, Mes.SelectedIndex + 1); dia++) {
                DateTime data = new DateTime(Setting.Current.AnoLetivo, Mes.SelectedIndex + 1, dia);
                string titulo = "";
                // Events and notes are matched by the date as a "yyyy-MM-dd" string; Update and
                // OnItemAppearing rebuild the same format with string.Format.
                string data_ = data.ToString("yyyy-MM-dd");
                Evento evento = Database.Connection.Table<Evento>().FirstOrDefault(ev => ev.Data == data_);
                if (evento != null) {
                    titulo = evento.Titulo;
                }
                ListItem item = new ListItem {
                    Id = dia.ToString("00"),
                    Titulo = diasDaSemana[(int)data.DayOfWeek].Substring(0, 3),
                    Texto = titulo,
                    Novo = evento != null && evento.Novo
                };
                // Day 1 is visited first and today overwrites it later, so the list scrolls to
                // today when it is in this month and to the first day otherwise.
                if (DateTime.Today.CompareTo(data) == 0 || dia == 1) {
                    itemInicial = item;
                }
                Agenda agenda = Database.Connection.Table<Agenda>().FirstOrDefault(ag => ag.Data == data_);
                item.MaisInformacoes = new Observavel<string>(agenda == null ? "" : agenda.Texto);
                itens.Add(item);
            }
            Lista.ItemsSource = itens;
            if (itemInicial != null) {
                Lista.ScrollTo(itemInicial, ScrollToPosition.Start, true);
            }
        }
        
        private void OnItemTapped(object sender, ItemTappedEventArgs e) {
            ListView lista = sender as ListView;
            ListItem selecionado = (ListItem)lista.SelectedItem;
            foreach (object item in lista.ItemsSource) {
                ((ListItem)item).Editavel = false;
            }
            selecionado.Editavel = true;
        }
        
        private async void OnEditButtonTapped(object sender, EventArgs e) {
            ListItem item = (ListItem)((ImageButton)sender).BindingContext;
            // Selecting the row first lets Update, called later by the popup, find which day to
            // reload.
            Lista.SelectedItem = item;
            // Id holds the day as two digits, e.g. "07", parsed back to 7.
            DateTime data = new DateTime(Setting.Current.AnoLetivo, Mes.SelectedIndex + 1, int.Parse(item.Id));
            await PopupNavigation.Instance.PushAsync(new EditarAgenda(data, this), true);
        }
        
        public void Update() {
            ListItem selecionado = (ListItem)Lista.SelectedItem;
            string data = string.Format("{0:0000}-{1:00}-{2:00}", Setting.Current.AnoLetivo, Mes.SelectedIndex + 1, int.Parse(selecionado.Id));
            Agenda agenda = Database.Connection.Table<Agenda>().FirstOrDefault(ag => ag.Data == data);
            string texto = agenda == null ? "" : agenda.Texto;
            // A new Observavel replaces the old one, so only the selected row's note is reloaded
            // rather than the whole month.
            selecionado.MaisInformacoes = new Observavel<string>(texto);
        }
        
        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e) {
            ListItem item = (ListItem)e.Item;
            if (item.Novo) {
                // Both the row and the stored event are cleared, so the day is not counted as new
                // again when the month is rebuilt.
                item.Novo = false;
                string data = string.Format("{0:0000}-{1:00}-{2:00}", Setting.Current.AnoLetivo, Mes.SelectedIndex + 1, int.Parse(item.Id));
                Evento evento = Database.Connection.Table<Evento>().First(ev => ev.Data == data);
                evento.Novo = false;
                Database.Connection.Update(evento);
                Menu.MenuItem menuItem = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(mi => mi.Id == Menu.MenuItemId.Calendario);
                // The guard keeps the menu's count of new items from dropping below zero.
                if (menuItem.Novos > 0) {
                    menuItem.Novos--;
                }
            }
        }
    }
}
