/*
 * Shows an ad image; tapping it opens the given link in the system browser, and the advance button
 * replaces the app's main page with the menu shell.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Propaganda : ContentPage
    {
        /// <summary>
        /// An empty or null link makes the tap do nothing.
        /// </summary>
        string url = "";
        public Propaganda(ImageSource imagem, string url)
        {
            InitializeComponent();
            Imagem.Source = imagem;
            this.url = url;
        }

        void OnAvancarClicked(object sender, EventArgs e)
        {
            // Replaces the root page, so this ad page is discarded rather than kept on a
            // navigation stack.
            Application.Current.MainPage = new Principal();
        }

        async void OnAnuncioTapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(url))
            {
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
        }
    }
}
