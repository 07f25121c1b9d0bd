using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class ProducaoPageViewModel : BaseViewModel
    {

        #region Atributos

        bool iniciado;

        [ObservableProperty]
        string url;

        #endregion

        #region Métodos

        [RelayCommand]
        private void Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            // The login is UTF-8 encoded, then Base64, and sent as codigo. For example, "ab"
            // becomes "YWI=", escaped for the query ("YWI%3D").
            var b64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Global.Usuario.Login));
            Url = $"https://www.corretora-portal.example/site/corretor/producaoapp?codigo={Uri.EscapeDataString(b64)}";
            // No loading happens here, so the wait overlay is hidden at once.
            AguardarControl.Hide();
        }

        #endregion

    }
}
