using Microsoft.Maui.Controls;

namespace PlataformaDigital.Services
{
    /// <summary>
    /// A janela do aplicativo, onde os diálogos entram na pilha modal e o aviso de espera fica sobre tudo.
    /// </summary>
    internal static class Janela
    {
        public static Window Atual => Application.Current.Windows[0];
    }
}
