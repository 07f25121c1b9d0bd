/*
 * Shows the terms in a popup web view and keeps navigation inside it to file: and data: URLs; any
 * other link is cancelled and, if the user confirms, opened outside the app.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using MileZa.Controls;
using MileZa.Utils;

namespace MileZa.Pages
{
    public partial class Termo : PopupPage
    {
        public Termo()
        {
            InitializeComponent();

            Navegador.Uri = Tools.StringFromResource("Content/termos-uso.html");
            Navegador.BeginNavigate += OnNavigating;
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith("file:") && !e.Url.StartsWith("data:"))
            {
                // Cancel has to be set before the await, because the handler hands control back to
                // the web view at its first await.
                e.Cancel = true;
                if (await Application.Current.MainPage.DisplayAlert("", "O navegador da internet será aberto e você será direcionado para o local desejado. Deseja continuar?", "Sim", "Não"))
                {
                    Device.OpenUri(new Uri(e.Url));
                }
            }
        }

        private async void OnFecharTermoClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAllAsync();
        }
    }
}
