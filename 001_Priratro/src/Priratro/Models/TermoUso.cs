/*
 * Plain data holder with a title, a text and a Versao kept as a string.
 */
namespace Priratro.Models;

public class TermoUso
{
    public string? Titulo { get; set; }

    public string? Texto { get; set; }

    public string? Versao { get; set; }
}
