/*
 * Builds the quote portal address once, on the first appearance, and closes the wait overlay.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class CotacaoPageViewModel : BaseViewModel
    {
        bool iniciado;

        [ObservableProperty]
        string url;

        [RelayCommand]
        private void Appearing()
        {
            // iniciado stops later appearances from rebuilding Url, so coming back to the page
            // keeps the address already loaded.
            if (iniciado) return;
            iniciado = true;
            // The broker is identified as on the production page: the login, UTF-8, in Base64.
            var b64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Global.Usuario.Login));
            Url = $"https://www.corretora-portal.example/site/corretor/cotacaoapp?codigo={Uri.EscapeDataString(b64)}";
            AguardarControl.Hide();
        }
    }
}
