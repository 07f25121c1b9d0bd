using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using PriratroHost;
using Xunit;

namespace Priratro.Tests;

[CollectionDefinition("App")]
public class ColecaoApp : ICollectionFixture<Ambiente> { }

/// <summary>
/// O servidor (stubs/Servidor) num porto livre, um só por execução (ApiPriratro lê PRIRATRO_API uma vez),
/// e o telefone (stubs/PriratroHost) iniciado a cada teste com a pasta de dados limpa ou preparada.
/// </summary>
public sealed class Ambiente
{
    static readonly Lazy<WebApplication> servidor = new(Subir);
    static readonly Dictionary<string, string> sessoes = new();

    public static readonly Dictionary<string, string[]> Usuarios = new()
    {
        ["Aluno"] = new[] { "Matrícula", "133", "dd/mm/aaaa", "12/04/2009" },
        ["Funcionário"] = new[] { "Matrícula", "F200", "dd/mm/aaaa", "01/07/1985" },
        ["Responsável"] = new[] { "Matrícula", "133", "dd/mm/aaaa", "12/04/2009", "CPF do aluno", "111.444.777-35",
            "Nome do responsável", "MARTA DA SILVA", "CPF do responsável", "123.456.789-09" },
        ["Corretor"] = new[] { "Código SUSEP", "100200", "Senha", "priratro" },
    };

    /// <summary>O que o servidor guarda: o seu serviço Dados.</summary>
    public Servidor.Dados DadosDoServidor => servidor.Value.Services.GetRequiredService<Servidor.Dados>();

    /// <summary>Quando dado, o servidor falha (500) nas chamadas cujo caminho o contém.</summary>
    public static string Falhar;

    /// <summary>Quando dado, a falha é a de um proxy: 502 com este corpo, que não é JSON (ou vazio).</summary>
    public static string CorpoDaFalha;

    public const string PaginaDoProxy = "<html>502 Bad Gateway</html>";

    /// <summary>Com as chamadas em caminho respondidas como por um proxy (corpo), a ação leva ao diálogo com a mensagem, e o OK tira o "Aguarde".</summary>
    public static void ComoProxy(Telefone t, string caminho, string corpo, Func<string> acao, string mensagem)
    {
        (Falhar, CorpoDaFalha) = (caminho, corpo);
        try
        {
            Assert.Contains(mensagem, acao());
            Assert.DoesNotContain("Aguarde", Tocar(t, "(OK)"));
        }
        finally { (Falhar, CorpoDaFalha) = (null, null); }
    }

    /// <summary>A pasta de dados do telefone (APP_DADOS) e a sua subpasta data/.</summary>
    public string Pasta { get; } = Path.Combine(Path.GetTempPath(), "priratro-testes-" + Environment.ProcessId);
    public string Dados => Path.Combine(Pasta, "data");

    public Ambiente()
    {
        _ = servidor.Value;
        Environment.SetEnvironmentVariable("APP_DADOS", Pasta);
    }

    static WebApplication Subir()
    {
        var app = Servidor.Programa.Criar(new[] { "--urls", "http://127.0.0.1:0" });
        app.Use(async (HttpContext c, RequestDelegate proximo) =>
        {
            if (Falhar != null && c.Request.Path.Value.Contains(Falhar))
            {
                if (CorpoDaFalha == null) throw new InvalidOperationException("Falha forçada no servidor.");
                c.Response.StatusCode = 502;
                await c.Response.WriteAsync(CorpoDaFalha);
                return;
            }
            await proximo(c);
        });
        app.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("PRIRATRO_API", app.Urls.First().TrimEnd('/') + "/site/api/aplicativo");
        return app;
    }

    /// <summary>Inicia o app com a pasta de dados limpa (preparar pode gravar arquivos em data/ antes) e espera a tela assentar.</summary>
    public Telefone Iniciar(Action<string> preparar = null)
    {
        if (Directory.Exists(Pasta)) Directory.Delete(Pasta, true);
        Directory.CreateDirectory(Dados);
        preparar?.Invoke(Dados);
        return Reiniciar();
    }

    /// <summary>Inicia o app de novo sobre a pasta de dados como ficou (o usuário fecha e abre o app).</summary>
    public Telefone Reiniciar()
    {
        // A new app process would hold no pooled SQLite connection (to a db.db3 since renamed).
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        var t = Telefone.Iniciar();
        t.Executar("wait");
        return t;
    }

    /// <summary>Grava data/nome como o app grava os seus arquivos (Newtonsoft).</summary>
    public static void Gravar(string dados, string nome, object valor) =>
        File.WriteAllText(Path.Combine(dados, nome), Newtonsoft.Json.JsonConvert.SerializeObject(valor));

    /// <summary>Inicia o app já entrado como tipo: com os arquivos que o login desse tipo grava (feito uma vez pela tela de login), e preparar depois.</summary>
    public Telefone Iniciar(string tipo, Action<string> preparar = null)
    {
        if (!sessoes.TryGetValue(tipo, out var copia))
        {
            using (var t = Iniciar()) Entrar(t, tipo);
            copia = Directory.CreateTempSubdirectory("priratro-sessao-").FullName;
            foreach (var nome in new[] { "usuario.json", "instituicao.json", "segurados.json" })
                File.Copy(Path.Combine(Dados, nome), Path.Combine(copia, nome));
            sessoes[tipo] = copia;
        }
        return Iniciar(d =>
        {
            foreach (var f in Directory.GetFiles(copia)) File.Copy(f, Path.Combine(d, Path.GetFileName(f)));
            preparar?.Invoke(d);
        });
    }

    /// <summary>Preenche a tela de login com o usuário do tipo (ou os campos dados: placeholder, valor…), marca os termos e toca ENTRAR.</summary>
    public static string Entrar(Telefone t, string tipo, string[] campos = null, string codigo = "919MF111")
    {
        Digitar(t, "Código Priratro", codigo);
        t.Executar($"pick {Num(t.Tela(), "picker \"Tipo de usuário\"")} {tipo}");
        campos ??= Usuarios[tipo];
        for (int i = 0; i < campos.Length; i += 2) Digitar(t, campos[i], campos[i + 1]);
        if (tipo == "Responsável") Marcar(t, "Sou o responsável legal");
        Marcar(t, "Li e concordo");
        return Tocar(t, "(ENTRAR)");
    }

    /// <summary>Abre um item do menu lateral pelo seu título.</summary>
    public static string Abrir(Telefone t, string item)
    {
        var menu = t.Executar("menu");
        return t.Executar($"tap {Num(menu, "] " + item, true)}");
    }

    public static string Digitar(Telefone t, string placeholder, string texto) =>
        t.Executar($"type {Num(t.Tela(), $"entry \"{placeholder}\"")} {texto}");

    public static string Tocar(Telefone t, string texto) => t.Executar($"tap {Num(t.Tela(), texto)}");

    /// <summary>Marca a caixa da linha antes do texto dado (se ainda desmarcada).</summary>
    public static string Marcar(Telefone t, string texto)
    {
        var linhas = t.Tela().Split('\n');
        var i = Array.FindIndex(linhas, l => l.Contains(texto));
        return linhas[i - 1].Contains("[ ]") ? t.Executar($"tap {Num(linhas[i - 1], "[ ]")}") : t.Tela();
    }

    /// <summary>O número [n] da primeira linha da tela que contém o texto (ou que termina nele, se exato).</summary>
    public static int Num(string tela, string texto, bool exato = false)
    {
        foreach (var l in tela.Split('\n'))
        {
            var m = Regex.Match(l, @"^\s*\[(\d+)\]");
            if (m.Success && (exato ? l.TrimEnd().EndsWith(texto) : l.Contains(texto))) return int.Parse(m.Groups[1].Value);
        }
        throw new InvalidOperationException($"\"{texto}\" não está na tela:\n{tela}");
    }
}
