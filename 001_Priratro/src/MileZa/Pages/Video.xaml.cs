/*
 * Page that shows the given title and passes the given address to Navegador's Source.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Video : Controls.CustomContentPage
    {
        public Video(String Titulo, String Url)
        {
            // Creates the XAML elements, so Navegador is null until this call runs.
            InitializeComponent();
            Title = Titulo;
            Navegador.Source = Url;
        }
    }
}
