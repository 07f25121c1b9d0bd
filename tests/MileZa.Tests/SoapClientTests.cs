/*
 * Exercises SoapClient.PostAsyncAsString against a one-shot HttpListener on loopback. Chamada
 * picks a free port, starts the listener, runs the given client call against it, and returns three
 * things: the string the client produced, plus the body and SOAPAction header the server received.
 * Each test then parses the captured envelope with LINQ to XML to check the header, parameter
 * order and value serialization. It also checks what the call returns on success and on an HTTP
 * 500. Parallel test runs are disabled for the assembly because Chamada briefly rewrites the
 * process-wide MILEZA_SOAP variable.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using MileZa.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MileZa.Tests;

public class SoapClientTests
{
    /// <summary>
    /// The SOAP 1.1 envelope namespace, used to find Envelope, Header and Body in the captured
    /// request and to build replies.
    /// </summary>
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    /// <summary>
    /// Needed to read the xsi:nil attribute that a null parameter is expected to carry.
    /// </summary>
    static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
    /// <summary>
    /// The service namespace handed to the client; operation, parameter and header elements are
    /// looked up in it, and the expected SOAPAction is built from it.
    /// </summary>
    static readonly XNamespace Ns = "http://servicos.example/";

    // Serves one request on 127.0.0.1: records its body and SOAPAction, answers with the given status and text.
    static async Task<(string Resposta, string Corpo, string Acao)> Chamada(Func<Uri, Task<string>> chamar, int status, string resposta)
    {
        // Port 0 lets the OS pick a free port; the listener is stopped right after reading it so
        // HttpListener can bind the same number.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int porta = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        using var http = new HttpListener();
        // HttpListener requires each prefix to end with a slash; a root prefix accepts the
        // /aplicativo/... path used below.
        http.Prefixes.Add($"http://127.0.0.1:{porta}/");
        http.Start();
        // Started before the client call so GetContextAsync is already waiting; it serves exactly
        // one request, so each Chamada supports one client call.
        var servidor = Task.Run(async () =>
        {
            var contexto = await http.GetContextAsync();
            string corpo = await new StreamReader(contexto.Request.InputStream).ReadToEndAsync();
            // The raw header value, quotes included, which is what the SOAPAction assertion
            // compares against.
            string acao = contexto.Request.Headers["SOAPAction"];
            // Set before the body is written, since the status line goes out with the first write.
            contexto.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(resposta);
            await contexto.Response.OutputStream.WriteAsync(bytes);
            // Closing ends the response so the client's read of the reply completes.
            contexto.Response.Close();
            return (corpo, acao);
        });
        // The MileZa collection's fixture points MILEZA_SOAP at the server stand-in for the whole process.
        var soap = Environment.GetEnvironmentVariable("MILEZA_SOAP");
        // Cleared only while chamar runs; the finally puts the saved value back even when the
        // client throws, as in the failing test.
        Environment.SetEnvironmentVariable("MILEZA_SOAP", null);
        try
        {
            string retorno = await chamar(new Uri($"http://127.0.0.1:{porta}/aplicativo/v2/aplicativo.asmx"));
            // Awaited only after the client returns; if chamar throws, this is skipped and
            // disposing the listener ends the pending wait.
            var (c, a) = await servidor;
            return (retorno, c, a);
        }
        finally
        {
            Environment.SetEnvironmentVariable("MILEZA_SOAP", soap);
        }
    }

    /// <summary>
    /// Builds a SOAP reply with acao+"Response" and acao+"Result" in Ns, inserting resultado
    /// unescaped as XML. For example, Resposta("Login", "&lt;Sucesso&gt;true&lt;/Sucesso&gt;")
    /// yields Body/LoginResponse/LoginResult/Sucesso.
    /// </summary>
    static string Resposta(string acao, string resultado) =>
        $"<soap:Envelope xmlns:soap=\"{Soap}\"><soap:Body><{acao}Response xmlns=\"{Ns}\"><{acao}Result>{resultado}</{acao}Result></{acao}Response></soap:Body></soap:Envelope>";

    [Fact]
    public async Task EnviaEnvelopeSoap11ELeRespostaSemNamespace()
    {
        // The parameters cover a string, an int, a nullable DateTime, a null and a list of
        // strings; the header entry is a KeyValuePair, which should become a named child element.
        var (retorno, corpo, acao) = await Chamada(uri => new SoapClient().PostAsyncAsString(uri, SoapClient.SoapVersion.Soap11, Ns.NamespaceName, "Login",
            new Dictionary<string, object>
            {
                { "Codigo", "919MF999" }, { "Tipo", 3 }, { "Nascimento", (DateTime?)new DateTime(2010, 5, 31) },
                { "Senha", null }, { "Matriculas", new List<string> { "1001", "1002" } }
            },
            new Dictionary<string, object> { { "Authentication", new KeyValuePair<string, string>("Token", "TOKEN") } },
            throwExceptions: false, timeout: 90000), 200, Resposta("Login", "<Sucesso>true</Sucesso><Dados><Nome>Maria</Nome></Dados>"));

        // The action is the namespace followed by the method name, sent in double quotes.
        Assert.Equal("\"http://servicos.example/Login\"", acao);
        var envelope = XElement.Parse(corpo);
        Assert.Equal("TOKEN", envelope.Element(Soap + "Header").Element(Ns + "Authentication").Element(Ns + "Token").Value);
        var login = envelope.Element(Soap + "Body").Element(Ns + "Login");
        // Parameters must appear in the dictionary's insertion order, as child elements of the
        // operation element.
        Assert.Equal(new[] { "Codigo", "Tipo", "Nascimento", "Senha", "Matriculas" }, login.Elements().Select(e => e.Name.LocalName));
        Assert.Equal("3", login.Element(Ns + "Tipo").Value);
        Assert.Equal("2010-05-31T00:00:00", login.Element(Ns + "Nascimento").Value);
        // A null value becomes an element flagged xsi:nil="true" rather than being left out.
        Assert.Equal("true", login.Element(Ns + "Senha").Attribute(Xsi + "nil").Value);
        // A List<string> is written as one child element named string per item, in Ns.
        Assert.Equal(new[] { "1001", "1002" }, login.Element(Ns + "Matriculas").Elements(Ns + "string").Select(e => e.Value));

        // The returned text is the response element with namespaces stripped, so plain names such
        // as LoginResult match.
        var resultado = XElement.Parse(retorno);
        Assert.Equal("LoginResponse", resultado.Name.ToString());
        Assert.Equal("Maria", resultado.Element("LoginResult").Element("Dados").Element("Nome").Value);
    }

    [Fact]
    public async Task SemParametrosEnviaCorpoVazioESemCabecalhoNaoTemHeader()
    {
        // Null parameters and a null header dictionary are both accepted.
        var (_, corpo, _) = await Chamada(uri => new SoapClient().PostAsyncAsString(uri, SoapClient.SoapVersion.Soap11, Ns.NamespaceName, "AnosEnem", null, null),
            200, Resposta("AnosEnem", "<Sucesso>true</Sucesso>"));

        var envelope = XElement.Parse(corpo);
        // With no header entries, no soap:Header element is written at all.
        Assert.Null(envelope.Element(Soap + "Header"));
        Assert.Empty(envelope.Element(Soap + "Body").Element(Ns + "AnosEnem").Elements());
    }

    [Fact]
    public async Task FalhaSemExcecaoDevolveNullEComExcecaoLanca()
    {
        // With throwExceptions false, a 500 reply yields null instead of an exception.
        var (retorno, _, _) = await Chamada(uri => new SoapClient().PostAsyncAsString(uri, SoapClient.SoapVersion.Soap11, Ns.NamespaceName, "Versao", null, null, false, 90000),
            500, "erro interno");
        Assert.Null(retorno);

        // With the optional arguments omitted, the same 500 reply surfaces as HttpRequestException
        // out of Chamada.
        await Assert.ThrowsAsync<HttpRequestException>(() => Chamada(uri => new SoapClient().PostAsyncAsString(uri, SoapClient.SoapVersion.Soap11, Ns.NamespaceName, "Versao", null, null),
            500, "erro interno"));
    }
}
