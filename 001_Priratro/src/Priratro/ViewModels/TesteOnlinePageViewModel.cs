/*
 * Lists the tests for the current insured's institution, registration and the global school year,
 * and opens a chosen test's questions on a new page. Appearing loads once, saving each API result
 * to provas.json and reading that file when the API call or the save fails. Without the file it
 * keeps an empty list. Carregado and Vazio are always set as opposites, so bindings can tell a
 * filled list from an empty one. Abrir downloads the questions and pushes QuestaoProvaPage with
 * them. It has no offline copy, so a failure only shows a message.
 */
using PlataformaDigital.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using Priratro.Models;
using System.Collections.ObjectModel;
using Priratro.Services;
using Newtonsoft.Json;
using System.IO;
using PlataformaDigital.Controls;
using Priratro.Pages;
using Microsoft.Maui.Controls;

namespace Priratro.ViewModels;

public partial class TesteOnlinePageViewModel : BaseViewModel
{
    /// <summary>
    /// Set on the first appearance, so returning from a test does not reload the list.
    /// </summary>
    private bool iniciado;

    [ObservableProperty]
    private ObservableCollection<Prova> itens;

    [ObservableProperty]
    private bool carregado;
    [ObservableProperty]
    private bool vazio;

    [RelayCommand]
    private async Task Appearing()
    {
        if (iniciado)
            return;

        iniciado = true;

        // Prepara a lista da página
        var lista = new List<Prova>();

        // Informa o arquivo de dados do item
        var arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "provas.json");
        // Any failure here, including writing the cache file, falls back to the saved copy.
        try
        {
            // Obtém o conteúdo da API
            lista = await ApiPriratro.Service.GetProvas(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Global.AnoLetivo);

            // Atualiza o arquivo para uso offline posterior
            File.WriteAllText(arquivo, JsonConvert.SerializeObject(lista));
        }
        catch
        {
            // Verifica se o arquivo de provas existe
            if (File.Exists(arquivo))
                // Carrega o conteúdo do arquivo
                lista = JsonConvert.DeserializeObject<List<Prova>>(File.ReadAllText(arquivo));
        }

        // Popula a lista de itens
        Itens = new ObservableCollection<Prova>(lista);

        // For example, zero tests gives Carregado false and Vazio true, and three tests the
        // reverse.
        Carregado = (Itens != null && Itens.Count > 0);
        Vazio = !Carregado;
        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task Abrir(Prova Prova)
    {
        AguardarControl.Show("Aguarde");
        try
        {
            var lista = await ApiPriratro.Service.GetQuestoesProva(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Prova.Id);
            // Navigation happens only after the questions arrive, so a failed download keeps the
            // user on the list.
            await Shell.Current.Navigation.PushAsync(new QuestaoProvaPage(lista));
        }
        catch
        {
            await DialogoControl.Open("Infelizmente não foi possível baixar este conteúdo", false);
        }
        // Hides the indicator shown above, after either outcome.
        AguardarControl.Hide();
    }
}
