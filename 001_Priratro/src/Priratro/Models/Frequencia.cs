/*
 * Records one date, an optional time and a Situacao string.
 */
namespace Priratro.Models;

public class Frequencia
{
    public DateTime Data { get; set; }
    public DateTime? Hora { get; set; }
    public string Situacao { get; set; }
}
