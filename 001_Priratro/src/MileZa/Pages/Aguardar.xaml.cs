using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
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

        /// <summary>
        /// Follows a page's load on a worker thread: when the load failed, the notice is closed and
        /// the page says the content could not be updated.
        /// </summary>
        public static void FecharSeFalhou(Task carga)
        {
            if (carga.Exception != null)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAllAsync();
                    CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                });
        }
    }
}
