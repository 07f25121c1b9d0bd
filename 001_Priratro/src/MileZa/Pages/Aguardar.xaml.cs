using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Waiting notice shown while the app talks to the server.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Aguardar : PopupPage
    {
        public Aguardar()
        {
            InitializeComponent();
        }
    }
}
