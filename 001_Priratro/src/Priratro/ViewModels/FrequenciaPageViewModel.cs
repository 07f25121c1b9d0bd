/*
 * Builds a day-by-day attendance calendar for one month of the school year. Appearing runs once
 * per view model: it fills the month list, selects the current month and starts AtualizaDia.
 * AtualizaDia fetches that month's records and caches them as JSON per month and year, using the
 * cache when the call fails, then lists every day of the month.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using System.Collections.ObjectModel;
using System.Globalization;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Priratro.ViewModels;

public partial class FrequenciaPageViewModel : BaseViewModel
{
	private bool iniciado;

	[ObservableProperty]
	private ObservableCollection<Frequencia> itens;
	[ObservableProperty]
	private ObservableCollection<IdValueItem<int, string>> meses;
	[ObservableProperty]
	private IdValueItem<int, string> mes;

	[RelayCommand]
	void Appearing()
	{
		if (iniciado)
		{
			return;
		}

		iniciado = true;

		var itensMes = new List<IdValueItem<int, string>>(){
			new(1, "Janeiro"),
			new(2, "Fevereiro"),
			new(3, "Março"),
			new(4, "Abril"),
			new(5, "Maio"),
			new(6, "Junho"),
			new(7, "Julho"),
			new(8, "Agosto"),
			new(9, "Setembro"),
			new(10, "Outubro"),
			new(11, "Novembro"),
			new(12, "Dezembro"),
		};
		// In the current school year only months up to today are offered, e.g. in May: Janeiro to
		// Maio. Other years get all twelve.
		Meses = new ObservableCollection<IdValueItem<int, string>>(itensMes.Take(DateTime.Today.Year == Global.AnoLetivo ? DateTime.Today.Month : 12));

		Mes = Meses.FirstOrDefault(x => x.Id == DateTime.Today.Month);

		AtualizaDia();
	}

	[RelayCommand]
	private async Task AtualizaDia()
	{
		AguardarControl.Show("Aguarde");

		var frequencias = new List<Frequencia>();
		var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", $"frequencia_{Mes.Id}_{Global.AnoLetivo}.json");
		try
		{
			frequencias = await ApiPriratro.Service.GetFrequencia(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Mes.Id, Global.AnoLetivo);
			// Each successful fetch overwrites this month's cache file, which the catch below
			// reads back.
			File.WriteAllText(arquivo, JsonConvert.SerializeObject(frequencias));
		}
		catch
		{
			// With no cache file the list stays empty, so only weekends get a label.
			if (File.Exists(arquivo))
			{
				frequencias = JsonConvert.DeserializeObject<List<Frequencia>>(File.ReadAllText(arquivo));
			}
		}

		var itens = new List<Frequencia>();
		for (int dia = 1; dia <= DateTime.DaysInMonth(Global.AnoLetivo, Mes.Id); dia++)
		{
			var data = new DateTime(Global.AnoLetivo, Mes.Id, dia);
			var item = new Frequencia
			{
				Data = data,
				Situacao = "",
			};

			// Records are matched by day of month only, and the first match wins.
			var frequencia = frequencias.FirstOrDefault(x => x.Data.Day == dia);
			if (frequencia != null)
			{
				item.Situacao = frequencia.Situacao;
				item.Hora = frequencia.Hora;
			}
			else
			{
				// Weekdays without a record stay blank, while weekends show the day name in the
				// current culture, title-cased.
				if (data.DayOfWeek == DayOfWeek.Sunday || data.DayOfWeek == DayOfWeek.Saturday)
				{
					item.Situacao = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(data.ToString("dddd").ToLower());
				}
			}

			itens.Add(item);
		}

		Itens = new ObservableCollection<Frequencia>(itens);
		AguardarControl.Hide();
	}
}
