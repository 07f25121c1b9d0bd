/*
 * Loads the coverage HTML for the current insured person once per view-model instance. Each
 * successful download is cached under data/coberturas.html, and that cache is read back when the
 * request or the write throws. Carregado and Vazio are always set as opposites.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
namespace Priratro.ViewModels
{
    public partial class CoberturasPageViewModel : BaseViewModel
    {
        private bool iniciado;

        [ObservableProperty] private string texto;

        [ObservableProperty] private bool carregado;

        [ObservableProperty]
        private bool vazio;

        /// <summary>
        /// Keeps the construction time after a live download; only the cache fallback replaces it
        /// with the file's last write time.
        /// </summary>
        [ObservableProperty]
        private DateTime atualizado = DateTime.Now;

        [RelayCommand]
        private async Task Appearing()
        {
            if (this.iniciado)
            {
                return;
            }
            this.iniciado = true;
            string arquivo = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "coberturas.html");
            string texto = "";
            try
            {
                texto = await Services.ApiPriratro.Service.GetProtecoes(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);
                System.IO.File.WriteAllText(arquivo, texto);
            }
            catch
            {
                if (System.IO.File.Exists(arquivo))
                {
                    texto = System.IO.File.ReadAllText(arquivo);
                    this.Atualizado = System.IO.File.GetLastWriteTime(arquivo);
                }
            }
            this.Texto = texto;
            this.Carregado = !string.IsNullOrEmpty(texto);
            this.Vazio = !this.Carregado;
            // The waiting overlay is hidden on every path, including when no text was found.
            AguardarControl.Hide();
        }
    }
}
