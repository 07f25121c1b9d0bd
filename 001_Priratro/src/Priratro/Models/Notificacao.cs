/*
 * One notification's title, message and optional date, all nullable.
 */
namespace Priratro.Models;

public class Notificacao
{
    public string? Titulo { get; set; }

    public string? Mensagem { get; set; }

    public DateTime? Data { get; set; }
}
