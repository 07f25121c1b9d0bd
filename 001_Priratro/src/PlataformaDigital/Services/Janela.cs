using Microsoft.Maui.Controls;

namespace PlataformaDigital.Services
{
    /// <summary>
    /// The app window: dialogs go on its modal stack and the waiting notice sits above everything.
    /// </summary>
    internal static class Janela
    {
        public static Window Atual => Application.Current.Windows[0];
    }
}
