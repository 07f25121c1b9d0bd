using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// PDF viewer drawn by the Android PDFViewRenderer; Uri is the local file path.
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
