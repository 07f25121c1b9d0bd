/*
 * Wraps the application's HTTP API as static methods that each fetch or post one resource and
 * return it deserialised from JSON. The base address comes from the PRIRATRO_API environment
 * variable, or a built-in default when that is unset. The hand-written methods share one static
 * HttpClient, while the Refit-generated Service gets its own client with the same 20-second
 * timeout. Each method sends its request, turns a caught WebException into a synthetic 408
 * response, and throws a Refit ApiException built from the real response on any non-success
 * status, so callers handle failures through one exception type. Successful bodies are read as
 * strings and deserialised with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Priratro.Interfaces;
using Priratro.Models;
using System.Net;
using System.Text;

namespace Priratro.Services;

static class ApiPriratro
{
    /// <summary>
    /// Read once, when the class is first used. Every route below is appended as "/1.0/...", so a
    /// base B yields B/1.0/configuracao.
    /// </summary>
    private static readonly string Endereco = Environment.GetEnvironmentVariable("PRIRATRO_API") ?? "https://matricula-app.example/site/api/aplicativo";

    /// <summary>
    /// Refit client for IApiPriratro, assigned once in the static constructor. The static methods
    /// in this class do not call it; they build their requests by hand.
    /// </summary>
    public static readonly IApiPriratro Service;

    /// <summary>
    /// Shared by every hand-written method, so connections are reused between calls. The 20-second
    /// Timeout applies to each request.
    /// </summary>
    private static HttpClient client = new HttpClient()
    {
        Timeout = TimeSpan.FromSeconds(20)
    };

    /// <summary>
    /// Runs after the field initialisers and before any member is used, so Endereco is already set
    /// when Service is created here.
    /// </summary>
    static ApiPriratro()
    {
        // A separate client whose BaseAddress is Endereco, so Refit resolves the interface's
        // relative routes against it.
        Service = Refit.RestService.For<IApiPriratro>(new HttpClient()
        {
            BaseAddress = new Uri(Endereco),
            Timeout = TimeSpan.FromSeconds(20)
        });
    }

    /// <summary>
    /// Fetches the configuration from B/1.0/configuracao. It returns the deserialised object or
    /// throws ApiException; a failed response is never returned to the caller.
    /// </summary>
    public static async Task<Configuracao> GetConfiguracao()
    {
        Configuracao? Configuracao = null;

        HttpResponseMessage? Result = null;

        try
        {
            // Only WebException is caught. Any other exception from GetAsync reaches the caller
            // unchanged.
            Result = await client.GetAsync(Endereco + "/1.0/configuracao");
        }
        catch (WebException ex)
        {
            // Synthetic 408 response with a JSON body carrying localizedMessage, message,
            // httpStatusCode, timedOut and error. Callers reading the ApiException content
            // therefore see a fixed shape.
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            // A request message is rebuilt with the same method and URL, because no response
            // object exists when sending failed. ApiException.Create returns a task, hence the
            // await.
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Get, Endereco + "/1.0/configuracao"),
                HttpMethod.Get,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        // Result is non-null here, because the only path that leaves it unassigned throws above.
        if (Result.IsSuccessStatusCode)
        {
            // Newtonsoft returns null for an empty or JSON null body, and that null is what the
            // method returns.
            Configuracao = JsonConvert.DeserializeObject<Configuracao>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            // On a non-success status, the exception is built from the actual request and
            // response, so it carries the server's status code and body. The creation task is
            // waited on with .Result before the throw.
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Configuracao!;
    }

    /// <summary>
    /// Posts the credential to the login route and returns the Usuario from the response. For
    /// example, plataforma 2 and versao "1.4" post to B/1.0/login?plataforma=2&amp;versao=1.4.
    /// </summary>
    public static async Task<Usuario> PostCredencial(Credencial credencial, int plataforma, string versao)
    {
        Usuario? Usuario = null;

        HttpResponseMessage? Result = null;

        try
        {
            // The body is the credential serialised with Newtonsoft defaults and sent as UTF-8
            // with the application/json media type.
            StringContent Content = new StringContent(JsonConvert.SerializeObject(credencial),
                Encoding.UTF8,
                "application/json");

            Result = await client.PostAsync($"{Endereco}/1.0/login?plataforma={plataforma}&versao={versao}",
                Content);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            // Same 408 conversion as in GetConfiguracao, here using POST and the login URL with
            // its query string.
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Post, $"{Endereco}/1.0/login?plataforma={plataforma}&versao={versao}"),
                HttpMethod.Post,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        if (Result.IsSuccessStatusCode)
        {
            Usuario = JsonConvert.DeserializeObject<Usuario>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            // A rejected login surfaces as this ApiException carrying the server's status and
            // body, not as a null Usuario.
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Usuario!;
    }

    /// <summary>
    /// Posts the credential to the acesso route of one user within one institution. It returns
    /// nothing, so a completed task means the server answered with a success status.
    /// </summary>
    public static async Task PostAcesso(string instituicao, string usuario, Credencial credencial, int plataforma, string versao)
    {
        HttpResponseMessage? Result = null;

        try
        {
            StringContent Content = new StringContent(JsonConvert.SerializeObject(credencial),
                Encoding.UTF8,
                "application/json");

            // instituicao and usuario become path segments. For example, "A1" and "42" give
            // B/1.0/instituicoes/A1/usuarios/42/acesso?plataforma=...&versao=...
            Result = await client.PostAsync($"{Endereco}/1.0/instituicoes/{instituicao}/usuarios/{usuario}/acesso?plataforma={plataforma}&versao={versao}",
                Content);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Post, $"{Endereco}/1.0/instituicoes/{instituicao}/usuarios/{usuario}/acesso?plataforma={plataforma}&versao={versao}"),
                HttpMethod.Post,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        // Only the failure branch exists, because a successful response body is not read.
        if (!Result.IsSuccessStatusCode)
        {
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }
    }

    /// <summary>
    /// Looks up an institution at B/1.0/instituicoes/{codigo}, concatenating codigo into the path
    /// as given.
    /// </summary>
    public static async Task<Instituicao> GetInstituicao(string codigo)
    {
        Instituicao? Instituicao = null;

        HttpResponseMessage? Result = null;

        try
        {
            Result = await client.GetAsync(Endereco + "/1.0/instituicoes/" + codigo);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Get, Endereco + "/1.0/instituicoes/" + codigo),
                HttpMethod.Get,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        if (Result.IsSuccessStatusCode)
        {
            // The same null rule applies: an empty or JSON null body makes the method return null.
            Instituicao = JsonConvert.DeserializeObject<Instituicao>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Instituicao!;
    }

    /// <summary>
    /// Fetches the Segurado stored under one institution code and Matricula. For example, "A1" and
    /// "1234" request B/1.0/instituicoes/A1/segurados/1234.
    /// </summary>
    public static async Task<Segurado> GetSegurado(string CodigoInstituicao, string Matricula)
    {
        Segurado? Segurado = null;

        HttpResponseMessage? Result = null;

        try
        {
            Result = await client.GetAsync(Endereco + "/1.0/instituicoes/" + CodigoInstituicao + "/segurados/" + Matricula);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            // The rebuilt request repeats the URL concatenation above, so the exception reports
            // the same address that was attempted.
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Get, Endereco + "/1.0/instituicoes/" + CodigoInstituicao + "/segurados/" + Matricula),
                HttpMethod.Get,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        if (Result.IsSuccessStatusCode)
        {
            Segurado = JsonConvert.DeserializeObject<Segurado>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Segurado!;
    }

    /// <summary>
    /// Uses the same path as PostAcesso without the /acesso suffix, and reads the Usuario stored
    /// under that institution and code.
    /// </summary>
    public static async Task<Usuario> GetUsuario(string instituicao, string codigo)
    {
        Usuario? Usuario = null;

        HttpResponseMessage? Result = null;

        try
        {
            Result = await client.GetAsync(Endereco + "/1.0/instituicoes/" + instituicao + "/usuarios/" + codigo);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Get, Endereco + "/1.0/instituicoes/" + instituicao + "/usuarios/" + codigo),
                HttpMethod.Get,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        // Reached only when GetAsync returned a response; timeouts and transport errors have
        // already thrown above.
        if (Result.IsSuccessStatusCode)
        {
            Usuario = JsonConvert.DeserializeObject<Usuario>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Usuario!;
    }

    /// <summary>
    /// Reads from B/1.0/corretores/{codigo}, a top-level route with no institution segment. The
    /// body is still deserialised into the same Usuario model that login and GetUsuario return.
    /// </summary>
    public static async Task<Usuario> GetCorretor(string codigo)
    {
        Usuario? Usuario = null;

        HttpResponseMessage? Result = null;

        try
        {
            Result = await client.GetAsync(Endereco + "/1.0/corretores/" + codigo);
        }
        catch (WebException ex)
        {
            var response = new HttpResponseMessage(HttpStatusCode.RequestTimeout)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { localizedMessage = "Timed out", message = "Timed out", httpStatusCode = 408, timedOut = "Timed out", error = (string?)null }))
            };
            throw await Refit.ApiException.Create(
                "",
                new HttpRequestMessage(HttpMethod.Get, Endereco + "/1.0/corretores/" + codigo),
                HttpMethod.Get,
                response,
                new Refit.RefitSettings(),
                null
            );
        }

        if (Result.IsSuccessStatusCode)
        {
            Usuario = JsonConvert.DeserializeObject<Usuario>(await Result.Content.ReadAsStringAsync());
        }
        else
        {
            // A non-success status, for example 404 for an unknown code, is thrown as ApiException
            // rather than returned as null.
            throw Refit.ApiException.Create(
                        "",
                        Result.RequestMessage,
                        Result.RequestMessage.Method,
                        Result,
                        new Refit.RefitSettings(),
                        null
            ).Result;
        }

        return Usuario!;
    }

    public static async Task PostFirebaseToken(string instituicao, string usuario, string token)
    {
    }
}
