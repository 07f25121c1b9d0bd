/*
 * Loads the bulletin-board messages for the current insured's institution and enrollment, saving
 * each successful result as JSON so a failed request can fall back to the last saved list. Tapping
 * a message opens it in a dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace Priratro.ViewModels;

public partial class MuralPageViewModel : BaseViewModel
{
    private bool iniciado = false;
    [ObservableProperty] private ObservableCollection<MensagemMural> itens = null!;
    [ObservableProperty] private bool carregado = false;
    [ObservableProperty] private bool vazio = false;

    [RelayCommand]
    private async Task Appearing()
    {
        // Only the first appearance loads; later ones keep the current list and flags.
        if (iniciado) return;
        iniciado = true;

        List<MensagemMural> lista = [];

        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "mural.json");

        try
        {
            lista = await ApiPriratro.Service.GetMural(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);

            File.WriteAllText(arquivo, JsonConvert.SerializeObject(lista));
        }
        catch
        {
            // Without a cached file the list stays empty, which sets the empty-state flag below.
            if (File.Exists(arquivo))
            {
                lista = JsonConvert.DeserializeObject<List<MensagemMural>>(File.ReadAllText(arquivo))!;
            }
        }

        Itens = new ObservableCollection<MensagemMural>(lista);
        Carregado = Itens != null && Itens.Count != 0;
        Vazio = !Carregado;

        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task Abrir(MensagemMural Mural)
    {
        // Shows the message title and body in a dialog with no extra choice.
        await DialogoControl.Open(Mural.Titulo, Mural.Mensagem, false);
    }
}
