/*
 * Plain data holder whose Imagem is computed from Origem rather than stored.
 */
using Microsoft.Maui.Controls;

namespace Priratro.Models;

public class Noticia
{
    public int Id { get; set; }

    public string? Titulo { get; set; }

    public string? Resumo { get; set; }

    public DateTime Data { get; set; }

    public string? TituloInterno { get; set; }

    public string? Texto { get; set; }

    public int Origem { get; set; }

    public ImageSource? Imagem
    {
        // Origem 1 gives "imagem_boletim.png", and any other value, including 0, gives
        // "imagem_boleteen.png". The string converts implicitly to an ImageSource.
        get { return Origem == 1 ? "imagem_boletim.png" : "imagem_boleteen.png"; }
    }
}
