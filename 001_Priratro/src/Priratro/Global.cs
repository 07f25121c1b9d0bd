/*
 * Keeps the static session state that pages read: the user, institution, insured list, current
 * insured, configuration and school year. Carregar refills these from JSON files in the app data
 * folder's data directory. A missing file leaves its value null, except Configuracao, which falls
 * back to its defaults.
 */
using CommunityToolkit.Maui.Core;
using Newtonsoft.Json;
using Priratro.Models;

namespace Priratro;

public static class Global
{
    public static Usuario Usuario { get; set; }

    public static Instituicao Instituicao { get; set; }

    public static List<Segurado> Segurados { get; set; }

    public static Segurado SeguradoCorrente { get; set; }

    public static Configuracao Configuracao { get; set; } = Configuracao.DefaultValues;

    public static int AnoLetivo { get; set; } = DateTime.Today.Year;

    public static ICameraProvider CameraProvider { get; set; }

    /// <summary>
    /// Loads the session the app saved under data/ (written at login and start-up); runs when the app starts.
    /// </summary>
    public static void Carregar()
    {
        Usuario = Ler<Usuario>("usuario.json");
        Instituicao = Ler<Instituicao>("instituicao.json");
        Segurados = Ler<List<Segurado>>("segurados.json");
        // The first active insured becomes current. If none is active, the first in the list is
        // used, and an empty or missing list gives null.
        SeguradoCorrente = Segurados?.FirstOrDefault(b => b.Ativo) ?? Segurados?.FirstOrDefault();
        Configuracao = Ler<Configuracao>("configuracao.json") ?? Configuracao.DefaultValues;
        AnoLetivo = DateTime.Today.Year;
    }

    private static T Ler<T>(string nome)
    {
        var arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", nome);
        return File.Exists(arquivo) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(arquivo)) : default;
    }
}
