/*
 * Shows one month of the academic year's calendar, one entry per day, combining school events with
 * the user's own notes. Appearing runs once: it fetches the school calendar from the API and
 * caches it as JSON, loads personal notes from a local JSON file, picks the starting month and
 * then builds the grid through AtualizaDia. Selecionado keeps a single day marked. Editar opens a
 * popup to change that day's note, updates its displayed title and rewrites the notes file. The
 * shared lists stay null until Appearing has run.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using System.Threading.Tasks;
using Priratro.Models;
using Priratro.Pages;
using Priratro.Services;
using System.Collections.ObjectModel;
using System.IO;

namespace Priratro.ViewModels
{
    public partial class CalendarioPageViewModel : PlataformaDigital.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Makes Appearing load data only once per view-model instance, even when the page appears
        /// again.
        /// </summary>
        bool iniciado;
        [ObservableProperty] private Agenda agenda;
        [ObservableProperty] private ObservableCollection<Agenda> itens;
        [ObservableProperty] private ObservableCollection<IdValueItem<int, string>> meses;
        [ObservableProperty] private IdValueItem<int, string> mes;

        /// <summary>
        /// School entries for the academic year, matched to days by month and day only.
        /// </summary>
        List<Agenda> calendario;
        /// <summary>
        /// Personal notes kept in calendario_pessoal.json, matched by full date including the year.
        /// </summary>
        List<Agenda> calendarioPessoal;

        [RelayCommand]
        async Task Appearing()
        {
            if (iniciado)
                return;
            iniciado = true;

            Meses = new(new List<IdValueItem<int, string>>() {
                new(1,"Janeiro"),
                new(2,"Fevereiro"),
                new(3,"Março"),
                new(4,"Abril"),
                new(5,"Maio"),
                new(6,"Junho"),
                new(7,"Julho"),
                new(8,"Agosto"),
                new(9,"Setembro"),
                new(10,"Outubro"),
                new(11,"Novembro"),
                new(12,"Dezembro"),
            });

            string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "calendario.json");
            calendario = new List<Agenda>();
            try
            {
                // If the fetch or the cache write throws, the last cached copy replaces the list
                // when one exists; otherwise the list keeps what it already holds.
                calendario = await ApiPriratro.Service.GetCalendario(Global.SeguradoCorrente.CodigoInstituicao, Global.AnoLetivo);
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(calendario));
            }
            catch
            {
                if (File.Exists(arquivo))
                    calendario = JsonConvert.DeserializeObject<List<Agenda>>(File.ReadAllText(arquivo));
            }

            arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json");
            calendarioPessoal = new List<Agenda>();
            if (File.Exists(arquivo))
                calendarioPessoal.AddRange(JsonConvert.DeserializeObject<List<Agenda>>(File.ReadAllText(arquivo)));

            // Opens on today's month when the current year is the academic year, otherwise on
            // January.
            if (DateTime.Today.Year == Global.AnoLetivo)
                Mes = Meses.First(b => b.Id == DateTime.Today.Month);
            else
                Mes = Meses.First();

            AtualizaDia();
            AguardarControl.Hide();
        }

        [RelayCommand]
        void AtualizaDia()
        {


            List<Agenda> itens = new();
            // Builds one entry per day of the chosen month, e.g. Fevereiro in a leap year gives 29
            // entries; days with nothing keep an empty title.
            for (int i = 1; i <= DateTime.DaysInMonth(Global.AnoLetivo, Mes.Id); i++)
            {
                Agenda agenda = new Agenda
                {
                    Data = new DateTime(Global.AnoLetivo, Mes.Id, i),
                    Titulo = ""
                };
                var item1 = calendario.FirstOrDefault(b => b.Data.Month == Mes?.Id && b.Data.Day == i);
                if (item1 != null)
                    agenda.Titulo = item1.Titulo;
                var item2 = calendarioPessoal.FirstOrDefault(b => b.Data.Year == Global.AnoLetivo && b.Data.Month == Mes?.Id && b.Data.Day == i);
                // When both exist, the title is the school entry, a newline, then the personal
                // note.
                if (item2 != null)
                    agenda.Titulo += (!string.IsNullOrEmpty(agenda.Titulo) ? "\n" : "") + item2.Titulo;
                itens.Add(agenda);
            }
            // Assigns a new collection, so any earlier selection flag is dropped.
            Itens = new(itens);
        }

        [RelayCommand]
        void Selecionado(Agenda agenda)
        {
            // Clears the previous selection so at most one day is marked.
            var item = Itens.FirstOrDefault(b => b.Selecionado);
            if (item != null)
                item.Selecionado = false;
            agenda.Selecionado = true;
        }

        [RelayCommand]
        async Task Editar()
        {
            var agenda = Itens.FirstOrDefault(b => b.Selecionado);

            var janela = new AgendaPage();
            string titulo = "";
            // Looks up an existing note for exactly this date; its text seeds the popup.
            var item = calendarioPessoal.FirstOrDefault(b => b.Data.Year == agenda.Data.Year && b.Data.Month == agenda.Data.Month && b.Data.Day == agenda.Data.Day);

            if (item != null)
                titulo = item.Titulo;

            var viewModel = janela.BindingContext as AgendaPageViewModel;
            viewModel.Janela = janela;
            // The popup edits a new Agenda, so closing without saving leaves the grid entry
            // unchanged.
            viewModel.Agenda = new Models.Agenda { Data = agenda.Data, Titulo = titulo };
            var result = await Application.Current.MainPage.ShowPopupAsync(janela) as Agenda;

            // A null result, unchanged text or blank text on a day with no note leaves the notes
            // and the file untouched.
            if (result != null && !titulo.Equals(result.Titulo) && (item != null || !string.IsNullOrEmpty(result.Titulo?.Trim())))
            {
                // Blank text on a day that had a note deletes the note and restores the plain
                // school title.
                if (string.IsNullOrEmpty(result.Titulo?.Trim()) && item != null)
                {
                    //remove
                    calendarioPessoal.Remove(item);

                    var calendar = calendario.FirstOrDefault(b => b.Data.Month == agenda.Data.Month && b.Data.Day == agenda.Data.Day);
                    if (calendar != null)
                        agenda.Titulo = calendar.Titulo;
                    else
                        agenda.Titulo = "";
                }
                else
                {
                    if (item == null)
                    {
                        // No note yet for this day, so one is created and added before its text is
                        // set.
                        item = new Agenda { Data = result.Data };
                        calendarioPessoal.Add(item);
                    }
                    //add                 
                    item.Titulo = result.Titulo;

                    // Rebuilds the displayed title from the school entry plus the note, in the
                    // same format AtualizaDia uses.
                    var calendar = calendario.FirstOrDefault(b => b.Data.Month == agenda.Data.Month && b.Data.Day == agenda.Data.Day);
                    if (calendar != null)
                        agenda.Titulo = calendar.Titulo;
                    else
                        agenda.Titulo = "";


                    agenda.Titulo += (!string.IsNullOrEmpty(agenda.Titulo) ? "\n" : "") + item.Titulo;
                }   

                // The whole notes list is rewritten after each change.
                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json"), JsonConvert.SerializeObject(calendarioPessoal));
            }
        }


    }
}
