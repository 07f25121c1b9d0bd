/*
 * Downloads the institution's welcome PDF once per instance and exposes its local path as Source
 * for the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class BoasVindasPageViewModel : BaseViewModel
    {
        private bool iniciado;

        [ObservableProperty]
        private string source;

        [ObservableProperty]
        private bool carregado;

        [ObservableProperty]
        private bool vazio;

        [RelayCommand]
        private async Task Appearing()
        {
            if (iniciado) return;
            iniciado = true;
            string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "boas_vindas.pdf");
            try
            {
                HttpContent rs = await ApiPriratro.Service.GetBoasVindas(Global.SeguradoCorrente.CodigoInstituicao);
                byte[] b = await rs.ReadAsByteArrayAsync();
                // Each successful download overwrites the previous copy.
                File.WriteAllBytes(arquivo, b);
            }
            catch 
            {
            }
            // A failed download leaves any earlier copy in place, so an older PDF is still shown.
            // Only when no copy exists does the dialog appear and Vazio turn on.
            if (File.Exists(arquivo))
            {
                Source = arquivo;
                Carregado = true;
            }
            else
            {
                await DialogoControl.Open("Infelizmente não foi possível baixar este conteúdo", false);
                Vazio = true;
            }
            AguardarControl.Hide();
        }
    }
}
