/*
 * Shows a titled page whose Navegador control loads the given local file, with the page and the
 * control painted in one color parsed from a string. Each navigation the control starts is
 * checked, and any target outside file: or data: URLs leaves the app only after the user agrees.
 */
using MileZa.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Conteudo : ContentPage
    {
        public Conteudo(string Titulo, string Arquivo, string BackgroundColor = "White")
        {
            InitializeComponent();

            ColorTypeConverter conv = new ColorTypeConverter();

            this.Title = Titulo;
            this.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            
            Navegador.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            Navegador.Uri = Arquivo;
            Navegador.BeginNavigate += OnNavigating;
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith("file:") && !e.Url.StartsWith("data:"))
            {
                // Cancel is set before the await, because the navigation goes ahead once the
                // handler first yields.
                e.Cancel = true;

                if (await Application.Current.MainPage.DisplayAlert("", "O navegador da internet será aberto e você será direcionado para o local desejado. Deseja continuar?", "Sim", "Não"))
                {
                    Device.OpenUri(new Uri(e.Url));
                }
            }
        }
    }
}
