using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Visualizador de PDF desenhado pelo PDFViewRenderer (Android); Uri é o caminho do arquivo local.
    /// </summary>
    public class PDFView : View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(PDFView), null);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
