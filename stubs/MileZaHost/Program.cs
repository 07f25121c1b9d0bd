// Stands in for the Android phone running MileZa: the user's commands from standard input, the screen on
// standard output.
namespace MileZaHost;

static class Program
{
    static void Main()
    {
        var saida = Console.Out;
        using var telefone = Telefone.Iniciar();
        saida.WriteLine(telefone.Tela());
        for (var linha = Console.ReadLine(); linha != null && linha.Trim() != "quit"; linha = Console.ReadLine())
            if (linha.Trim() != "") saida.WriteLine(telefone.Executar(linha));
    }
}
