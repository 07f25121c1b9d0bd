/*
 * One test question with its number, order, statement, five alternatives and two answer fields,
 * Resposta and Gabarito.
 */
namespace Priratro.Models;

public class QuestaoProva
{
    public int Numero { get; set; }

    public int Ordem { get; set; }

    public string? Enunciado { get; set; }

    public string? AlternativaA { get; set; }

    public string? AlternativaB { get; set; }

    public string? AlternativaC { get; set; }

    public string? AlternativaD { get; set; }

    public string? AlternativaE { get; set; }

    public string? Resposta { get; set; }

    public string? Gabarito { get; set; }
}
