/*
 * Builds a grade table for the current school year. It fetches the report card, saving it as JSON
 * per year so a failed request can fall back to the last saved copy. It then turns the report card
 * into grid column and row definitions plus a flat list of cell objects carrying text, row,
 * column, alignment and font. Row 0 holds the headers, column 0 holds the subject names, and each
 * grade is placed by its assessment number.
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
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Priratro.ViewModels;

public partial class NotasPageViewModel : BaseViewModel
{
    private bool iniciado = false;

    [ObservableProperty] private ColumnDefinitionCollection colunas = null!;
    [ObservableProperty] private RowDefinitionCollection linhas = null!;
    [ObservableProperty] private List<object> notas = null!;
    [ObservableProperty] private bool carregado = false;
    [ObservableProperty] private bool vazio = false;

    [RelayCommand]
    private async Task Appearing()
    {
        if (iniciado) return;
        iniciado = true;

        var displayColunas = new List<ColumnDefinition>();
        var displayLinhas = new List<RowDefinition>();
        var displayNotas = new List<object>();

        Boletim? Boletim = null;

        // There is one cache file per school year, so a fallback never shows another year's
        // grades.
        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", $"notas_{Global.AnoLetivo}.json");

        try
        {
            Boletim = await ApiPriratro.Service.GetBoletim(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula, Global.AnoLetivo);

            File.WriteAllText(arquivo, JsonConvert.SerializeObject(Boletim));
        }
        catch
        {
            if (File.Exists(arquivo))
            {
                Boletim = JsonConvert.DeserializeObject<Boletim>(File.ReadAllText(arquivo));
            }
        }

        if (Boletim != null)
        {
            // Column 0 is taken by the subject names, so assessment headers start at column 1 in
            // the order they arrive.
            var coluna = 1;

            displayLinhas.Add(new RowDefinition { Height = GridLength.Auto });
            displayColunas.Add(new ColumnDefinition { Width = GridLength.Auto });
            displayNotas.Add(new { Texto = "Disciplinas", Linha = 0, Coluna = 0, Horizontal = TextAlignment.Start, Font = FontAttributes.Bold });

            foreach (var Avaliacao in Boletim.Avaliacoes)
            {
                displayColunas.Add(new ColumnDefinition { Width = GridLength.Auto });
                displayNotas.Add(new { Texto = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Avaliacao.ToLower()), Linha = 0, Coluna = coluna, Horizontal = TextAlignment.Center, Font = FontAttributes.Bold });

                coluna++;
            }

            var linha = 1;

            // Grouping keeps subjects in order of first appearance, and each subject gets one row.
            // For example, two subjects and three assessments give a grid of 3 rows by 4 columns.
            foreach (var disciplina in Boletim.Notas.GroupBy(b => b.Disciplina))
            {
                displayLinhas.Add(new RowDefinition { Height = GridLength.Auto });
                displayNotas.Add(new { Texto = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(disciplina.Key.ToLower()), Linha = linha, Coluna = 0, Horizontal = TextAlignment.Start, Font = FontAttributes.None });

                foreach (var Nota in disciplina)
                {
                    // The grade's Avaliacao value is used directly as its column index. It
                    // therefore sits under the header at that same column: a value of 2 lands
                    // under the second assessment header.
                    displayNotas.Add(new { Texto = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Nota.Valor.ToLower()), Linha = linha, Coluna = Nota.Avaliacao, Horizontal = TextAlignment.Center, Font = FontAttributes.None });
                }

                linha++;
            }
        }

        Colunas = new ColumnDefinitionCollection([.. displayColunas]);
        Linhas = new RowDefinitionCollection([.. displayLinhas]);
        Notas = displayNotas;
        // A loaded report card always adds the "Disciplinas" header cell, so Carregado is true
        // even with no grades; only a missing report card leaves the list empty.
        Carregado = Notas != null && Notas.Count != 0;
        Vazio = !Carregado;

        AguardarControl.Hide();
    }
}
