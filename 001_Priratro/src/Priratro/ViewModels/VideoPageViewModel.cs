using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Priratro.Models;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class VideoPageViewModel : BaseViewModel
    {
        [ObservableProperty]
        private Video video;

        [ObservableProperty]
        private string texto;

        partial void OnVideoChanged(Video value)
        {
            Title = value.Titulo;
        }

        [RelayCommand]
        private void Appearing()
        {
            // A YouTube link plays through its embed address; any other link is embedded as it is.
            var m = Regex.Match(Video.Url ?? "", "^.*((youtu.be\\/)|(v\\/)|(\\/u\\/\\w\\/)|(embed\\/)|(watch\\?))\\??v?=?([^#&?]*).*");
            var endereco = m.Success ? $"https://www.youtube.com/embed/{m.Groups[7].Value}" : Video.Url;
            Texto = $"<iframe width=\"100%\" height=\"100%\" src=\"{endereco}\" frameborder=\"0\" allowfullscreen></iframe>";
            AguardarControl.Hide();
        }

        [RelayCommand]
        private void Disappearing()
        {
            // Emptying the player stops the video when the page is left.
            Texto = "";
        }

        [RelayCommand]
        private async Task VoltarMenu()
        {
            await Shell.Current.Navigation.PopAsync();
        }
    }
}
