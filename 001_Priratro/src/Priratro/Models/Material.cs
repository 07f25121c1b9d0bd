/*
 * One material entry: its id, title, file reference and optional date.
 */
namespace Priratro.Models;

public class Material
{
    public int Id { get; set; }

    public string? Titulo { get; set; }

    public string? Arquivo { get; set; }

    public DateTime? Data { get; set; }
}
