/*
 * Shows a web address in a titled page, with the page and its Navegador control sharing one
 * background color parsed from a string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConteudoWeb : ContentPage
    {
        public ConteudoWeb(string Titulo, string URL, string BackgroundColor = "White")
        {
            InitializeComponent();

            ColorTypeConverter conv = new ColorTypeConverter();

            this.Title = Titulo;
            this.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            
            Navegador.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            // The string is turned into a URL web source by implicit conversion.
            Navegador.Source = URL;
        }
    }
}
