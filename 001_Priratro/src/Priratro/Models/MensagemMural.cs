/*
 * Plain data holder with an id, an optional title, text and date, and a Lido flag.
 */
namespace Priratro.Models;

public class MensagemMural
{
    public int Id { get; set; }

    public string? Titulo { get; set; }

    public string? Mensagem { get; set; }

    public DateTime? Data { get; set; }

    public bool Lido { get; set; }
}
