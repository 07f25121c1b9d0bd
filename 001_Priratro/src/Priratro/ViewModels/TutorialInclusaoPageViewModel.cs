/*
 * On first appearance, downloads the inclusion tutorial PDF into the app data folder and points
 * Source at the local file. When the download fails, any copy saved earlier is still used. When no
 * file exists, it shows a message and sets Vazio.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Platform;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
  public partial class TutorialInclusaoPageViewModel : BaseViewModel
  {
    private bool iniciado = false;

    [ObservableProperty]
    private string source;

    [ObservableProperty]
    private bool carregado;

    [ObservableProperty]
    private bool vazio;

    [RelayCommand]
    private async Task Appearing()
    {
      if (iniciado)
        return;
      else
        iniciado = true;

      string arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "tutorial_inclusao.pdf");
      // Download and write errors are swallowed, so the File.Exists check alone decides between
      // the Carregado and Vazio outcomes.
      try
      {
        var data = await (await Services.ApiPriratro.Service.GetTutorialInclusao()).ReadAsByteArrayAsync();
        File.WriteAllBytes(arquivo, data);
      }
      catch { }    
      
      if (File.Exists(arquivo)) 
      {
        Source = arquivo;
        Carregado = true;
      }
      else
      {
        await PlataformaDigital.Controls.DialogoControl.Open(
          "Infelizmente não foi possível baixar este conteúdo", false);

        Vazio = true;
      }

      PlataformaDigital.Controls.AguardarControl.Hide();
    }
  }
}
