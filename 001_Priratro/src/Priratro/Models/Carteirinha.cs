/*
 * Holds front and back strings for a card together with its list of Fonte entries.
 */
namespace Priratro.Models;

public class Carteirinha
{
    public string? Frente { get; set; }
    public string? Verso { get; set; }
    public List<Fonte> Fontes { get; set; }
}
