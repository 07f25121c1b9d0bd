// Stand-in for the Android phone: the app's start (MauiProgram.CreateMauiApp) and the user at the keyboard.
using Microsoft.Maui.Hosting;

namespace PriratroHost;

public sealed partial class Telefone
{
    static readonly Func<MauiApp> CriarApp = Priratro.MauiProgram.CreateMauiApp;
}

public static class Program
{
    public static void Main()
    {
        var tela = Console.Out;
        using var telefone = Telefone.Iniciar();
        tela.WriteLine(telefone.Tela());
        for (var comando = "wait"; comando != null && comando.Trim() != "quit"; comando = Console.ReadLine())
        {
            tela.WriteLine($"\n> {comando}");
            tela.WriteLine(telefone.Executar(comando));
        }
    }
}
