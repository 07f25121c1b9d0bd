/*
 * View model for a page where the user filters ENEM questions by year, area, discipline and
 * subject, then opens the matching questions. Appearing loads the year and area choices once.
 * CarregaDisciplinas and CarregaAssuntos refill the lower lists in a cascade and keep an earlier
 * selection only if its key still appears in the new list. Exibir validates the shared Dados
 * filter and navigates. Every server failure is turned into one dialog message by the same
 * ApiException-reading logic.
 */
#nullable disable
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using PlataformaDigital.Validations;
using PlataformaDigital.ViewModels;
using Priratro.Interfaces;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using Refit;

namespace Priratro.ViewModels;

public partial class QuestoesEnemPageViewModel : BaseViewModel
{
    [ObservableProperty]
    FiltroQuestoesEnem dados = new();

    [ObservableProperty]
    ObservableCollection<KeyValuePair<int, string>> anos;

    [ObservableProperty]
    ObservableCollection<KeyValuePair<int, string>> areas;

    [ObservableProperty]
    ObservableCollection<KeyValuePair<int, string>> disciplinas;

    [ObservableProperty]
    ObservableCollection<KeyValuePair<int, string>> assuntos;

    /// <summary>
    /// Set before the first await, so a second Appearing that arrives while loading is still
    /// running returns early, and the lookups load once per instance.
    /// </summary>
    bool iniciado;

    /// <summary>
    /// Stays false until Exibir first runs, so no validation messages appear while the user is
    /// still making the first choices.
    /// </summary>
    bool validar;

    public QuestoesEnemPageViewModel()
    {

    }

    [RelayCommand]
    private async Task Appearing()
    {
        if(iniciado)
            return;
        iniciado = true;
        
        try
        {
            var anos = await ApiPriratro.Service.GetAnosEnem();
            // Each year number becomes a pair whose text is the same number, e.g. 2020 becomes
            // (2020, "2020").
            Anos = new ObservableCollection<KeyValuePair<int, string>>(anos.Select(b => new KeyValuePair<int, string>(b, b.ToString())).ToList());
            // Areas come from the in-memory AreaConhecimento.Values rather than from the server.
            Areas = new ObservableCollection<KeyValuePair<int, string>>(AreaConhecimento.Values);
        }
        catch (Exception ex)
        {
            var detalhe = "Ocorreu um erro inesperado tentando acessar o servidor.";
            if(ex is ApiException aex && ErroApi.Ler<ErroApi>(aex.Content) is { } erro)
            {
                // An ApiException body is read as ErroApi first; if Details is empty, the same
                // body is read as ErroInterno. Other exceptions, and a body that is empty or not
                // JSON, keep the generic message.
                if (string.IsNullOrEmpty(erro.Details))
                {
                    var erroint = ErroApi.Ler<ErroInterno>(aex.Content);
                    detalhe = $"Ocorreu um erro inesperado: {erroint.ExceptionMessage}";
                }
                else detalhe = erro.Details;
            }
            await DialogoControl.Open(detalhe, false);
        }
        // Placed after the try/catch, so it runs after both success and failure.
        AguardarControl.Hide();
    }


    [RelayCommand]
    private async Task CarregaDisciplinas()
    {
        // Disciplines depend on both year and area; if either is missing, the else branch clears
        // everything below them.
        if(Dados.Ano.Value is not null && Dados.Area.Value is not null)
        {
            AguardarControl.Show("Aguarde");
            try
            {
                var disciplinas = await ApiPriratro.Service.GetDisciplinasEnem(Dados.Ano.Value.Value.Key, Dados.Area.Value.Value.Key);
                Disciplinas = new ObservableCollection<KeyValuePair<int, string>>(disciplinas.Select(b => new KeyValuePair<int, string>(b.Id, b.Value)).ToList());
                // With no discipline selected, only the discipline list is refreshed and the
                // subject list is left as it was.
                if(Dados.Disciplina.Value is not null)
                {
                    // Casting to a nullable pair makes FirstOrDefault return null when the key is
                    // absent, rather than a default pair with key 0. For example, a previously
                    // chosen key 7 that the new list lacks leaves the selection null.
                    Dados.Disciplina.Value = Disciplinas.Where(b => b.Key == Dados.Disciplina.Value.Value.Key).Cast<KeyValuePair<int, string>?>().FirstOrDefault();
                    if (Dados.Disciplina.Value is not null)
                    {
                        var assuntos = await ApiPriratro.Service.GetAssuntosEnem(Dados.Ano.Value.Value.Key, Dados.Area.Value.Value.Key, Dados.Disciplina.Value.Value.Key);
                        Assuntos = new ObservableCollection<KeyValuePair<int, string>>(assuntos.Select(b => new KeyValuePair<int, string>(b.Id, b.Value)).ToList());
                        if(Dados.Assunto.Value is not null)
                            Dados.Assunto.Value = Assuntos.Where(b => b.Key == Dados.Assunto.Value.Value.Key).Cast<KeyValuePair<int, string>?>().FirstOrDefault();
                    }
                    else
                    {
                        // When the earlier discipline no longer exists, both lists and both
                        // selections are cleared.
                        Disciplinas = null;
                        Assuntos = null;
                        Dados.Disciplina.Value = null;
                        Dados.Assunto.Value = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the lower lists and selections are cleared so that options from an
                // earlier year or area do not remain.
                Disciplinas = null;
                Assuntos = null;
                Dados.Disciplina.Value = null;
                Dados.Assunto.Value = null;
                var detalhe = "Ocorreu um erro inesperado tentando acessar o servidor.";
                if (ex is ApiException aex && ErroApi.Ler<ErroApi>(aex.Content) is { } erro)
                {
                    if (string.IsNullOrEmpty(erro.Details))
                    {
                        var erroint = ErroApi.Ler<ErroInterno>(aex.Content);
                        detalhe = $"Ocorreu um erro inesperado: {erroint.ExceptionMessage}";
                    }
                    else detalhe = erro.Details;
                }
                await DialogoControl.Open(detalhe, false);
            }
            AguardarControl.Hide();
        }
        else
        {
            Disciplinas = null;
            Assuntos = null;
            Dados.Disciplina.Value = null;
            Dados.Assunto.Value = null;
        }
        // Runs on every path so that, once validar is on, the form is re-checked after the cascade
        // changes it.
        Reavaliar();
    }


    [RelayCommand]
    private async Task CarregaAssuntos()
    {
        // Only the discipline is checked here. Year and area are read below without a check, and
        // any exception that causes is caught and shown like a server error.
        if (Dados.Disciplina.Value is not null)
        {
            AguardarControl.Show("Aguarde");
            try
            {
                var assuntos = await ApiPriratro.Service.GetAssuntosEnem(Dados.Ano.Value.Value.Key, Dados.Area.Value.Value.Key, Dados.Disciplina.Value.Value.Key);
                Assuntos = new ObservableCollection<KeyValuePair<int, string>>(assuntos.Select(b => new KeyValuePair<int, string>(b.Id, b.Value)).ToList());
                // Keeps the chosen subject only if its key is still in the reloaded list;
                // otherwise it becomes null, as in CarregaDisciplinas.
                if (Dados.Assunto.Value is not null)
                    Dados.Assunto.Value = Assuntos.Where(b => b.Key == Dados.Assunto.Value.Value.Key).Cast<KeyValuePair<int, string>?>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                Assuntos = null;
                Dados.Assunto.Value = null;
                var detalhe = "Ocorreu um erro inesperado tentando acessar o servidor.";
                if (ex is ApiException aex && ErroApi.Ler<ErroApi>(aex.Content) is { } erro)
                {
                    if (string.IsNullOrEmpty(erro.Details))
                    {
                        var erroint = ErroApi.Ler<ErroInterno>(aex.Content);
                        detalhe = $"Ocorreu um erro inesperado: {erroint.ExceptionMessage}";
                    }
                    else detalhe = erro.Details;
                }
                await DialogoControl.Open(detalhe, false);
            }
            AguardarControl.Hide();
        }
        else
        {
            Assuntos = null;
            Dados.Assunto.Value = null;
        }
        Reavaliar();
    }


    [RelayCommand]
    private async Task Exibir()
    {
        // From now on every Reavaliar call validates, so later selection changes update the
        // messages right away.
        validar = true;
        Reavaliar();
        if (Dados.IsValid)
        {
            AguardarControl.Show("Aguarde");
            try
            {
                // Year and area are always sent. Discipline and subject are optional and are
                // passed as null when not chosen.
                var questoes = await ApiPriratro.Service.GetQuestoesEnem(Dados.Ano.Value.Value.Key, Dados.Area.Value.Value.Key, Dados.Disciplina.Value?.Key, Dados.Assunto.Value?.Key);
                // Pops to root first, so the question page is pushed directly above the root page
                // and does not stack on earlier pages.
                await Shell.Current.Navigation.PopToRootAsync();
                await Shell.Current.Navigation.PushAsync(new QuestaoEnemPage(questoes));
            }
            catch (Exception ex)
            {
                var detalhe = "Ocorreu um erro inesperado tentando acessar o servidor.";
                if (ex is ApiException aex && ErroApi.Ler<ErroApi>(aex.Content) is { } erro)
                {
                    if (string.IsNullOrEmpty(erro.Details))
                    {
                        var erroint = ErroApi.Ler<ErroInterno>(aex.Content);
                        detalhe = $"Ocorreu um erro inesperado: {erroint.ExceptionMessage}";
                    }
                    else detalhe = erro.Details;
                }
                await DialogoControl.Open(detalhe, false);
            }
            AguardarControl.Hide();
        }
    }

    [RelayCommand]
    private void Reavaliar()
    {
        // Passing null to Validate is how the whole filter is validated here. Dados.IsValid in
        // Exibir reads the result.
        if(validar)
            Dados.Validate(null);
    }
}
