/*
 * Lets the user pick a state, then a city, and lists the accredited providers there, each level
 * fetched from the API for the current insured's institution. Appearing loads the states once,
 * AtualizaCidades loads cities for the chosen state, AtualizaCredenciados loads providers for that
 * state and city, and Selecionado shows one provider in a dialog. The steps must run in that
 * order, since later calls read Estado.Value.Key and Cidade. Every API failure becomes a dialog
 * that shows the body's Details if present, else the internal ExceptionMessage, else a generic
 * text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using PlataformaDigital.ViewModels;
using Priratro.Models;
using Priratro.Services;
using Refit;
using System.Collections.ObjectModel;

namespace Priratro.ViewModels;

public partial class RedeCredenciadaPageViewModel : BaseViewModel
{
    /// <summary>
    /// Set on the first appearance, so showing the page again keeps the loaded states and the
    /// user's choices instead of reloading.
    /// </summary>
    private bool iniciado;

    [ObservableProperty]
    private Credenciado credenciado;

    [ObservableProperty]
    private ObservableCollection<Credenciado> itens;
    [ObservableProperty]
    private ObservableCollection<KeyValuePair<string, string>> estados;
    [ObservableProperty]
    private KeyValuePair<string, string>? estado;
    [ObservableProperty]
    private ObservableCollection<string> cidades;
    [ObservableProperty]
    private string cidade;

    [RelayCommand]
    private async Task Appearing()
    {
        if (iniciado)
            return;

        iniciado = true;
        try
        {
            var lista = await ApiPriratro.Service.GetEstadosCredenciados(Global.SeguradoCorrente.CodigoInstituicao);
            // Each state's Id becomes the key sent to the city and provider queries, and its Value
            // the text shown.
            Estados = new ObservableCollection<KeyValuePair<string, string>>(lista.Select(b => new KeyValuePair<string, string>(b.Id, b.Value)).ToList());
        }
        catch (Exception ex)
        {
            var msg = "Ocorreu um erro inesperado tentando acessar o servidor.";
            // A body that is empty or not JSON keeps the generic message.
            if (ex is ApiException exApi && ErroApi.Ler<ErroApi>(exApi.Content) is { } erroapi)
            {
                // With no Details, the same body is read again as ErroInterno, so the user sees
                // the prefix followed by its ExceptionMessage.
                if (string.IsNullOrEmpty(erroapi.Details))
                {
                    var erro = ErroApi.Ler<ErroInterno>(exApi.Content);
                    msg = "Ocorreu um erro inesperado: " + erro.ExceptionMessage;
                }
                else
                    msg = erroapi.Details;
            }

            await DialogoControl.Open(msg, false);
        }
        // Runs after both success and failure, so the wait indicator never stays up.
        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task AtualizaCidades()
    {
        AguardarControl.Show("Aguarde");
        try
        {
            var lista = await ApiPriratro.Service.GetCidadesCredenciados(Global.SeguradoCorrente.CodigoInstituicao, Estado.Value.Key);
            Cidades = new ObservableCollection<string>(lista);
        }
        catch (Exception ex)
        {
            var msg = "Ocorreu um erro inesperado tentando acessar o servidor.";
            if (ex is ApiException exApi && ErroApi.Ler<ErroApi>(exApi.Content) is { } erroapi)
            {
                if (string.IsNullOrEmpty(erroapi.Details))
                {
                    var erro = ErroApi.Ler<ErroInterno>(exApi.Content);
                    msg = "Ocorreu um erro inesperado: " + erro.ExceptionMessage;
                }
                else
                    msg = erroapi.Details;
            }

            await DialogoControl.Open(msg, false);
        }

        // Cleared after every city refresh, whether it succeeded or not, so providers and the city
        // from a previous state are not left on screen and a city must be chosen again.
        Itens = null;
        Cidade = null;
        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task AtualizaCredenciados()
    {
        AguardarControl.Show("Aguarde");
        try
        {
            var lista = await ApiPriratro.Service.GetCredenciados(Global.SeguradoCorrente.CodigoInstituicao, Estado.Value.Key, Cidade);
            Itens = new ObservableCollection<Credenciado>(lista);
        }
        catch (Exception ex)
        {
            // Emptied on failure so earlier results are not shown as if they belonged to the new
            // state and city.
            Itens = null;

            var msg = "Ocorreu um erro inesperado tentando acessar o servidor.";
            if (ex is ApiException exApi && ErroApi.Ler<ErroApi>(exApi.Content) is { } erroapi)
            {
                if (string.IsNullOrEmpty(erroapi.Details))
                {
                    var erro = ErroApi.Ler<ErroInterno>(exApi.Content);
                    msg = "Ocorreu um erro inesperado: " + erro.ExceptionMessage;
                }
                else
                    msg = erroapi.Details;
            }

            await DialogoControl.Open(msg, false);
        }
        AguardarControl.Hide();
    }

    [RelayCommand]
    private async Task Selecionado(Credenciado Credenciado)
    {
        // The provider's name is the title; for Tipo "X", city "Y" and state key "Z" the message
        // reads "X - Y/Z".
        await DialogoControl.Open(Credenciado.Nome, $"{Credenciado.Tipo} - {Cidade}/{Estado.Value.Key}", false);
    }
}
