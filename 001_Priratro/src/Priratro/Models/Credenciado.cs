/*
 * Pairs a Nome with a Tipo string; if unset, both are null.
 */
namespace Priratro.Models;

public class Credenciado
{
    public string Nome { get; set; }
    public string Tipo { get; set; }
}
