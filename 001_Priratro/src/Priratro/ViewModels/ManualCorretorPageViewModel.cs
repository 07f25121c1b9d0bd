/*
 * Downloads the broker manual PDF into the app data folder when the page first appears. If the
 * download fails, it shows a copy saved earlier, or an error dialog and the empty state when there
 * is none.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Priratro.ViewModels;

public partial class ManualCorretorPageViewModel : BaseViewModel
{
    private bool iniciado = false;
    [ObservableProperty] private string source = null!;
    [ObservableProperty] private bool carregado = false;
    [ObservableProperty] private bool vazio = false;

    [RelayCommand]
    private async Task Appearing()
    {
        // The download runs once per view model, not on every reappearance.
        if (iniciado) return;
        iniciado = true;

        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "manual_corretor.pdf");

        try
        {
            var response = await ApiPriratro.Service.GetManualCorretor();
            var dados = await response.ReadAsByteArrayAsync();

            File.WriteAllBytes(arquivo, dados);
        }
        catch
        {
        }

        // Checking for the file rather than the try outcome lets an earlier saved copy serve when
        // the request or write failed.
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
