/*
 * Plain data holder in which every time field is nullable except Data, which is DateTime.MinValue
 * when unset.
 */
namespace Priratro.Models;

public class Prova
{
    public int Id { get; set; }

    public string? Titulo { get; set; }

    public string? Assunto { get; set; }

    public TimeSpan? Tempo { get; set; }

    public DateTime? Inicio { get; set; }

    public DateTime? Termino { get; set; }

    public DateTime? Limite { get; set; }

    public DateTime Data { get; set; }
}
