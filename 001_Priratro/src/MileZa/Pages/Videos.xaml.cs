/*
 * Lists stored videos newest first and opens a tapped one as a YouTube embed. On first appearance
 * it shows a waiting popup and runs the video refresh on a background task. That task reads every
 * Video row and builds list items, then switches to the main thread to show the list or an empty
 * message and close the popup. Tapping an item clears its new flag in the row and the list item
 * and lowers the menu's new-video count. It then pulls the id from the stored URL and navigates to
 * an embed page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileZa.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Videos : ContentPage
    {
        public Videos()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A non-null ItemsSource means the list was already built, so coming back to the page
            // does not reload it.
            if (Lista.ItemsSource == null)
            {
                await PopupNavigation.Instance.PushAsync(new Aguardar());
                // StartNew with an async lambda returns a nested task, and Unwrap follows the
                // inner work so its faults reach FecharSeFalhou.
                await System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    //Atualiza dados
                    UpdateData.Resultados resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Videos);

                    List<ListItem> valores = new List<ListItem>();
                    Models.Video conteudo = Database.Connection.Table<Models.Video>().FirstOrDefault();
                    // The probe skips the sorted query on an empty table, which leaves valores
                    // empty so the message is shown instead.
                    if (conteudo != null)
                    {
                        System.Collections.Generic.List<Models.Video> videos = Database.Connection.Table<Models.Video>().OrderByDescending(_ => _.Data).ToList();
                        foreach (Models.Video video in videos)
                        {
                            // Reformats the text to day-first for display; a stored value not
                            // exactly in this pattern makes ParseExact throw and fails the task.
                            DateTime d = DateTime.ParseExact(video.Data, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                            valores.Add(new ListItem { Id = video.Id.ToString(), Titulo = video.Titulo, Texto = d.ToString("dd/MM/yyyy HH:mm") + (string.IsNullOrEmpty(video.Assunto) ? "" : " - " + video.Assunto), Novo = video.Novo });
                        }
                    }

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (valores.Count == 0)
                        {
                            Mensagem.IsVisible = true;
                        }
                        else
                        {
                            stkLista.IsVisible = true;
                            Lista.ItemsSource = valores.ToArray();
                        }
                        await PopupNavigation.Instance.PopAllAsync();
                        // Erro means the refresh failed; whatever was already stored is still
                        // listed above, with only a warning shown.
                        if (resultado == UpdateData.Resultados.Erro)
                        {
                            CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                        }
                    });
                }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
            }
        }
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListItem item = (ListItem)((ListView)sender).SelectedItem;
            // ListItem keeps ids as strings, so the id is parsed back to find the row; First
            // throws if the row is gone.
            int id = int.Parse(item.Id);
            string titulo = item.Titulo;
            Models.Video video = Database.Connection.Table<Models.Video>().First(_ => _.Id == id);
            string url = video.URL;
            if (video.Novo)
            {
                video.Novo = false;
                item.Novo = false;
                _ = Database.Connection.Update(video);

                //Atualiza contador do menu
                Menu.MenuItem menuItem = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Video);
                // The guard keeps the menu badge from going below zero.
                if (menuItem.Novos > 0)
                {
                    menuItem.Novos--;
                }
            }
            ((ListView)sender).SelectedItem = null;

            //Verifica se é URl valida
            Regex rx = new Regex("^.*((youtu.be\\/)|(v\\/)|(\\/u\\/\\w\\/)|(embed\\/)|(watch\\?))\\??v?=?([^#&?]*).*");
            Match matches = rx.Match(url);
            if (matches.Success)
            {
                // Group 7 is the id capture ([^#&?]*): a URL ending in watch?v=abc123&t=5 gives
                // abc123.
                string videoId = matches.Groups[7].Value;
                await App.NavigateDetail(new Video(titulo, string.Format("https://www.youtube.com/embed/{0}", videoId)));
            }
            else
            {
                await DisplayAlert("Video não encontrado", "Não foi possível localizar este conteúdo, por favor, entre em contato com a sua escola e informe.", "Ok");
            }
        }
    }
}
