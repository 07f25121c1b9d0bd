// Stand-in for the apps' servers, which cannot be had here: the REST API the MAUI app calls and the SOAP
// service MileZa calls, on 127.0.0.1, over the seed data in dados.json.
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Diagnostics;

namespace Servidor;

public static class Programa
{
    public static WebApplication Criar(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        builder.Services.AddSingleton(Dados.Carregar(Path.Combine(AppContext.BaseDirectory, "dados.json")));

        var app = builder.Build();
        // Errors as the apps read them: 500 with ExceptionMessage, other codes with Details; never an empty body.
        app.UseExceptionHandler(e => e.Run(async ctx =>
        {
            ctx.Response.StatusCode = 500;
            await ctx.Response.WriteAsJsonAsync(new { Message = "An error has occurred.", ExceptionMessage = ctx.Features.Get<IExceptionHandlerFeature>()?.Error.Message });
        }));
        app.UseStatusCodePages(async ctx =>
        {
            int codigo = ctx.HttpContext.Response.StatusCode;
            await ctx.HttpContext.Response.WriteAsJsonAsync(new
            {
                Details = codigo switch { 404 => "Recurso não encontrado.", 405 => "Método não permitido.", 400 => "Requisição inválida.", _ => $"Erro {codigo}." }
            });
        });
        Api.Mapear(app);
        Soap.Mapear(app);
        return app;
    }

    public static void Main(string[] args) => Criar(args).Run();
}
