/*
 * Groups an array of assessment names with an array of Nota entries; either may be null.
 */
namespace Priratro.Models;

public class Boletim
{
    public string[]? Avaliacoes { get; set; }
    public Nota[]? Notas { get; set; }
}
