/*
 * Shows stored notifications in a list. On appearing it pushes a waiting popup and refreshes
 * notification data on a background task. It then reads the stored notifications newest first and,
 * on the main thread, shows either the list or an empty message, closes the popup and warns if the
 * refresh failed. Tapping an item marks it as read, lowers the menu's count of new items, and
 * shows its full text in an alert.
 */
using System;
using System.Collections.Generic;
using MileZa.Models;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;
using MileZa.Services;
using Plugin.LocalNotifications;
using System.Threading.Tasks;
using System.Globalization;

namespace MileZa.Pages
{
    public partial class Notificacoes : ContentPage
    {

        public Notificacoes()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await PopupNavigation.Instance.PushAsync(new Aguardar());
            // StartNew with an async lambda returns a nested task, so Unwrap makes the
            // continuation wait for the inner work to finish.
            await Task.Factory.StartNew(async () =>
            {
                UpdateData.Resultados resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Notificacoes);

                List<ListItem> notificacoes = new List<ListItem>();
                // On an empty table the query is skipped, the list stays empty and the message is
                // shown instead.
                if (Database.Connection.Table<MileZa.Models.Notificacao>().FirstOrDefault() != null)
                {
                    foreach (MileZa.Models.Notificacao notificacao in Database.Connection.Table<MileZa.Models.Notificacao>().OrderByDescending(_ => _.Data))
                    {
                        // Dates are stored as "yyyy-MM-dd HH:mm" text, so the descending string
                        // sort above is also chronological. ParseExact throws if a row uses any
                        // other format.
                        DateTime dataNotificacao = DateTime.ParseExact(notificacao.Data, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        notificacoes.Add(new ListItem { Id = notificacao.Id.ToString(), Titulo = notificacao.Titulo, Texto = dataNotificacao.ToString("dd/MM/yyyy HH:mm:ss"),Novo = notificacao.Novo });
                    }
                }

                // Controls may only be changed on the main thread, so display and popup removal
                // are marshalled there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (notificacoes.Count == 0)
                    {
                        Mensagem.IsVisible = true;
                    }
                    else
                    {
                        stkLista.IsVisible = true;
                        Lista.ItemsSource = notificacoes.ToArray();
                    }

                    await PopupNavigation.Instance.PopAllAsync();

                    if (resultado == UpdateData.Resultados.Erro)
                    {
                        CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                    }
                });
            }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListItem listItem = (ListItem)((ListView)sender).SelectedItem;

            int id = int.Parse(listItem.Id);
            string titulo = listItem.Titulo;

            // First throws if the row was deleted after the list was built.
            var notificacao = Database.Connection.Table<Notificacao>().First(_ => _.Id == id);
            string texto = notificacao.Texto;

            if (notificacao.Novo == true)
            {
                notificacao.Novo = false;
                Database.Connection.Update(notificacao);
                listItem.Novo = false;

                var notificacaoOnMenu = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Notificacao);
                // This guard keeps the menu counter from going below zero.
                if (notificacaoOnMenu.Novos > 0)
                {
                    notificacaoOnMenu.Novos--;
                }
            }

            ((ListView)sender).SelectedItem = null;
            // Selection is cleared before this alert so that tapping the same item again raises
            // the event again.
            await DisplayAlert(titulo, texto, "Fechar");
        }
    }
}
