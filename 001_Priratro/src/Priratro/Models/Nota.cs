/*
 * Plain data holder in which Valor is kept as a string rather than a number.
 */
namespace Priratro.Models;

public class Nota
{
    public int Avaliacao { get; set; }

    public string? Disciplina { get; set; }

    public string? Valor { get; set; }

}
