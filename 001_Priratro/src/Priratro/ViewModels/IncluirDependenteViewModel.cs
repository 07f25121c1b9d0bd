/*
 * Registers a dependent for the logged-in user by validating the form in Dados, posting it to the
 * API, then updating the shared Global.Segurados list and saving that list to segurados.json in
 * the app data folder. After a successful post it pops to the root page and asks that page's
 * DependentesPageViewModel to reload. Validation only runs once Incluir has been tried, because
 * the validar flag gates Reavaliar.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using PlataformaDigital.Services;
using PlataformaDigital.ViewModels;
using Refit;
using Priratro.Models;
using Priratro.Services;

namespace Priratro.ViewModels
{
    public partial class IncluirDependenteViewModel : BaseViewModel
    {
        [ObservableProperty]
        private Login dados = new Login();

        [ObservableProperty]
        private ObservableCollection<KeyValuePair<int, string>> items;

        /// <summary>
        /// Stays false until Incluir is first called, so Reavaliar does nothing before that and no
        /// field errors are shown earlier.
        /// </summary>
        private bool validar;

        [RelayCommand]
        private void Appearing()
        {

        }

        /// <summary>
        /// Inclui
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        async Task Incluir()
        {
            // Set before Reavaliar so that this call actually validates.
            validar = true;
            Reavaliar();
            if (Dados.IsValid)
            {
                AguardarControl.Show("Aguarde");
                try
                {
                    // The date must be day/month/year with literal slashes, e.g. "05/03/2010"
                    // becomes 5 March 2010; any other format throws FormatException, which the
                    // catch below turns into the generic message.
                    var s = await ApiPriratro.Service.PostDependente(Global.Usuario.CodigoInstituicao, Global.Usuario.Login, new Credencial()
                    {
                        Matricula = Dados.Matricula.Value,
                        DataNascimento = DateTime.ParseExact(Dados.DataNascimento.Value, "dd'/'MM'/'yyyy", System.Globalization.CultureInfo.InvariantCulture),
                        CpfAluno = Dados.CpfAluno.Value
                    });

                    // Removes the first entry with the same matricula before adding the API
                    // result, so an inactive entry is replaced rather than duplicated.
                    var d = Global.Segurados.FirstOrDefault(b => b.Matricula == Dados.Matricula.Value);
                    if (d != null)
                        Global.Segurados.Remove(d);

                    Global.Segurados.Add(s);

                    // Rewrites the whole list to data/segurados.json, overwriting the previous
                    // file.
                    File.WriteAllText(Path.Combine(
                        Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                        "data", "segurados.json"),
                        JsonConvert.SerializeObject(Global.Segurados));

                    // ForcarRecarga is called on the view model of the page reached after popping
                    // to the root.
                    await Shell.Current.Navigation.PopToRootAsync();
                    (Shell.Current.CurrentPage.BindingContext as DependentesPageViewModel).ForcarRecarga();
                }
                catch (Exception ex)
                {
                    string m = "Ocorreu um erro inesperado tentando incluir o dependente.";
                    // ErroApi Details is shown when present; empty Details makes the content be
                    // read as ErroInterno and shows its ExceptionMessage; anything else keeps the
                    // default message.
                    if (ex is ApiException aex && ErroApi.Ler<ErroApi>(aex.Content) is { } erroApi)
                    {
                        if (string.IsNullOrEmpty(erroApi.Details))
                        {
                            ErroInterno erroInterno = ErroApi.Ler<ErroInterno>(aex.Content);
                            m = "Ocorreu um erro inesperado: " + erroInterno.ExceptionMessage;
                        }
                        else
                            m = erroApi.Details;
                    }
                    await DialogoControl.Open(m, false);
                }
                // Runs after success and after any handled failure, since the catch takes every
                // exception.
                AguardarControl.Hide();
            }
        }

        [RelayCommand]
        private void Reavaliar()
        {
            if (validar)
            {
                Dados.Validate(() =>
                {
                    // An otherwise valid matricula that matches an active entry in
                    // Global.Segurados is marked invalid with "Já adicionada"; inactive matches
                    // pass.
                    if (Dados.Matricula.IsValid && Global.Segurados.Any(b => b.Matricula == Dados.Matricula.Value && b.Ativo))
                    {
                        Dados.Matricula.IsValid = false;
                        Dados.Matricula.ErrorMessages = new List<string>
                        {
                            "Já adicionada"
                        };
                    }
                    return
                    Dados.Matricula.IsValid &&
                    Dados.DataNascimento.IsValid &&
                    Dados.CpfAluno.IsValid;
                });
            }
        }

    }
}
