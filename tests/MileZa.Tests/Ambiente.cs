using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MileZa.Models;
using MileZaHost;
using Xunit;

namespace MileZa.Tests;

[CollectionDefinition(Nome)]
public class Colecao : ICollectionFixture<Ambiente>
{
    public const string Nome = "MileZa";
}

// The server stand-in in-process on a free loopback port, MileZa's setting pointed at it, and the phone
// started from a clean state (every table empty, no setting file, a fresh UpdateData) for each test.
public sealed class Ambiente : IDisposable
{
    public readonly WebApplication Servidor;
    public global::Servidor.Dados Dados => Servidor.Services.GetRequiredService<global::Servidor.Dados>();
    public readonly string Pasta = Path.Combine(Path.GetTempPath(), "mileza-testes-" + Guid.NewGuid().ToString("N"));
    // When set, rewrites the server's replies (a test's fault in one section).
    public Func<string, string> Alterar;
    int chamadas;
    DateTime ultima = DateTime.UtcNow;

    public Ambiente()
    {
        Environment.SetEnvironmentVariable("APP_DADOS", Pasta);
        Servidor = global::Servidor.Programa.Criar(new[] { "--urls", "http://127.0.0.1:0" });
        Servidor.Use(async (HttpContext c, RequestDelegate proximo) =>
        {
            Interlocked.Increment(ref chamadas);
            var (alterar, corpo, copia) = (Alterar, c.Response.Body, new MemoryStream());
            if (alterar != null) c.Response.Body = copia;
            try
            {
                await proximo(c);
                if (alterar == null) return;
                var texto = Encoding.UTF8.GetBytes(alterar(Encoding.UTF8.GetString(copia.ToArray())));
                c.Response.Body = corpo;
                c.Response.ContentLength = texto.Length;
                await corpo.WriteAsync(texto);
            }
            finally { ultima = DateTime.UtcNow; Interlocked.Decrement(ref chamadas); }
        });
        Servidor.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("MILEZA_SOAP", Servidor.Urls.First() + "/aplicativo/v2/aplicativo.asmx");
    }

    // Waits until the app's background syncs have left the server alone for a moment.
    public void Quieto()
    {
        for (var fim = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < fim; Thread.Sleep(50))
            if (Volatile.Read(ref chamadas) == 0 && DateTime.UtcNow - ultima > TimeSpan.FromMilliseconds(400)) return;
    }

    // A phone with nothing stored: the Login page.
    public Telefone Novo()
    {
        Quieto();
        var db = Database.Connection;
        if (db.IsInTransaction) db.Rollback();
        foreach (var tabela in db.TableMappings.Where(m => m.MappedType.Namespace == "MileZa.Models")) db.Execute($"DELETE FROM \"{tabela.TableName}\"");
        foreach (var arquivo in Directory.GetFiles(Pasta).Where(a => !Path.GetFileName(a).StartsWith("db.db3")))
            File.Delete(arquivo);
        if (Directory.Exists(Path.Combine(Pasta, "arquivos"))) Directory.Delete(Path.Combine(Pasta, "arquivos"), true);
        return Iniciar();
    }

    // A new process: Setting read again from its file, a fresh UpdateData, then the app.
    static Telefone Iniciar()
    {
        typeof(Database).Assembly.GetType("MileZa.Setting").GetField("setting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(UpdateData).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return Telefone.Iniciar();
    }

    // The same phone started again (the app closed and opened), keeping what it stored.
    public Telefone Reabrir(Telefone t)
    {
        t.Dispose();
        Quieto();
        return Iniciar();
    }

    // A seed user of the given type logged in through the Login page; the phone shows what follows
    // (the advert for the seed institution).
    public Telefone Entrar(Usuario.Tipos tipo)
    {
        var t = Novo();
        var tela = Preencher(t, tipo);
        tela = t.Executar($"tap {Numero(tela, "(Entrar)")}");
        while (tela.Contains("   answer: Ok")) tela = t.Executar("answer Ok");
        Assert.DoesNotContain("== Login ==", tela);
        return t;
    }

    // Fills the Login page for a seed user of the given type (terms accepted) and returns the screen.
    public static string Preencher(Telefone t, Usuario.Tipos tipo)
    {
        var corretor = tipo == Usuario.Tipos.Corretor;
        var tela = t.Executar($"type {Numero(t.Tela(), "entry", "Código Priratro")} {(corretor ? "100200" : "919MF111")}");
        var nome = tipo switch { Usuario.Tipos.Funcionario => "Funcionário", Usuario.Tipos.Responsavel => "Responsável", _ => tipo.ToString() };
        tela = t.Executar($"pick {Numero(tela, "picker")} {nome}");
        var campos = tipo switch
        {
            Usuario.Tipos.Aluno => new[] { ("Matrícula do", "133"), ("Nascimento do", "12042009") },
            Usuario.Tipos.Funcionario => new[] { ("Matrícula do", "F200"), ("Nascimento do", "01071985") },
            Usuario.Tipos.Responsavel => new[] { ("Nome", "Maria Souza"), ("CPF", "12345678909"), ("Matrícula do", "133"), ("Nascimento do", "12042009") },
            _ => new[] { ("Senha", "priratro"), ("SUSEP", "100200") },
        };
        foreach (var (rotulo, valor) in campos.Append(("E-mail", "teste@escola.example")))
            tela = t.Executar($"type {Numero(tela, "entry", rotulo)} {valor}");
        return t.Executar($"tap {Numero(tela, "switch")}");
    }

    public static string Toque(Telefone t, string texto) => t.Executar($"tap {Numero(t.Tela(), texto)}");

    // The number of the first element whose line holds `texto`, after the line that holds `depois`.
    public static int Numero(string tela, string texto, string depois = null)
    {
        var linhas = tela.Split('\n');
        var i = depois == null ? 0 : Array.FindIndex(linhas, l => l.Contains(depois));
        var m = linhas.Skip(Math.Max(i, 0)).Select(l => Regex.Match(l, @"^\s*\[(\d+)\] (.*)$")).First(m => m.Success && m.Groups[2].Value.Contains(texto));
        return int.Parse(m.Groups[1].Value);
    }

    public void Dispose()
    {
        Quieto();
        Servidor.StopAsync().GetAwaiter().GetResult();
        try { Directory.Delete(Pasta, true); } catch (IOException) { }
    }
}
