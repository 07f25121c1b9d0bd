using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Aviso de espera mostrado enquanto o aplicativo fala com o servidor.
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
