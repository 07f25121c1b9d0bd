/*
 * One exam question with its year, number, statement, five alternatives and answer. Area is the
 * name paired with IdArea in AreaConhecimento.Values.
 */
namespace Priratro.Models;

public class QuestaoEnem
{
    public int Ano { get; set; }

    public int IdArea { get; set; }

    public string? Area => AreaConhecimento.Values.FirstOrDefault(b => b.Key == IdArea).Value;

    public int Numero { get; set; }

    public string? Enunciado { get; set; }

    public string? AlternativaA { get; set; }

    public string? AlternativaB { get; set; }

    public string? AlternativaC { get; set; }

    public string? AlternativaD { get; set; }

    public string? AlternativaE { get; set; }

    public string? Resposta { get; set; }
}
