/*
 * Loads the complementary materials for the current insured's institution and enrollment, saving
 * each successful result as JSON so a failed request can show the last saved list. Opening a
 * material downloads its file once into the app data folder, named after the material's file name,
 * then pushes a PDF, HTML or image page chosen from the extension.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace Priratro.ViewModels;

public partial class MateriaisComplementaresPageViewModel : BaseViewModel
{
    private bool iniciado = false;
    [ObservableProperty] private ObservableCollection<Material> itens = null!;
    [ObservableProperty] private bool carregado = false;
    [ObservableProperty] private bool vazio = false;

    [RelayCommand]
    private async Task Appearing()
    {
        // Only the first appearance loads; later appearances keep the list already shown.
        if (iniciado) return;
        iniciado = true;

        List<Material> materiais = [];

        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "materiais.json");

        try
        {
            materiais = await ApiPriratro.Service.GetMateriais(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);

            File.WriteAllText(arquivo, JsonConvert.SerializeObject(materiais));
        }
        catch (Exception)
        {
            // With no cached file and a failed request, the list stays empty, so Vazio ends up
            // true.
            if (File.Exists(arquivo))
            {
                materiais = JsonConvert.DeserializeObject<List<Material>>(File.ReadAllText(arquivo))!;
            }
        }

        Itens = new ObservableCollection<Material>(materiais);
        Carregado = Itens != null && Itens.Count != 0;
        Vazio = !Carregado;

        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task Abrir(Material Material)
    {
        AguardarControl.Show("Aguarde");

        // A file already present is reused without contacting the server, so each file name is
        // downloaded at most once.
        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", $"material_{Material.Arquivo}");

        if (!File.Exists(arquivo))
        {
            try
            {
                var response = await ApiPriratro.Service.GetMaterial(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Material.Id);
                var dados = await response.ReadAsByteArrayAsync();

                File.WriteAllBytes(arquivo, dados);
            }
            catch (Exception)
            {
                // An empty path marks the failed download, so no page is pushed below.
                arquivo = "";

                await DialogoControl.Open("Infelizmente não foi possível baixar este conteúdo", false);
            }
        }

        if (!string.IsNullOrEmpty(arquivo))
        {
            // Extension checks ignore case, so "X.PDF" also opens the PDF page; any name not
            // ending in .pdf or .html goes to the image page.
            if (arquivo.ToLower().EndsWith(".pdf"))
            {
                await Shell.Current.Navigation.PushAsync(new PdfPage(Material.Titulo, arquivo));
            }
            else if (arquivo.ToLower().EndsWith(".html"))
            {
                await Shell.Current.Navigation.PushAsync(new HtmlPage(Material.Titulo, arquivo));
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(new ImagemPage(Material.Titulo, arquivo));
            }
        }

        AguardarControl.Hide();
    }
}
