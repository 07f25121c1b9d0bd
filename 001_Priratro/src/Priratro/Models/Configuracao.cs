/*
 * Holds the app's on/off switches, a TentativasCompletar counter and a flag for whether
 * notification permission was requested.
 */
namespace Priratro.Models;

public class Configuracao
{
    public bool ExibeCantinaSegura { get; set; }
    public bool ExibeDocumentosReembolso { get; set; }
    public bool ExibeBoasVindas { get; set; }
    public bool LoginDemoSimulado { get; set; }
    public int TentativasCompletar { get; set; }
    public bool PediuPemissaoParaNotificacao { get; set; }

    /// <summary>
    /// Builds a new object on every read, so changing one result never alters another: the three
    /// Exibe flags start true, demo login and the permission flag start false, and the counter
    /// starts at zero.
    /// </summary>
    public static Configuracao DefaultValues
    {
        get
        {
            return new()
            {
                ExibeCantinaSegura = true,
                ExibeDocumentosReembolso = true,
                ExibeBoasVindas = true,
                LoginDemoSimulado = false,
                TentativasCompletar = 0,
                PediuPemissaoParaNotificacao = false,
            };
        }
    }
}
