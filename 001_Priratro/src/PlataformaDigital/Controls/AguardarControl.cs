using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PlataformaDigital.Services;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Waiting notice over the whole window, a window child outside navigation so pages opened meanwhile
    /// go beneath it. Show while it is visible only changes the text; Hide without it does nothing.
    /// </summary>
    public static class AguardarControl
    {
        private static Aguardar aviso;

        public static void Show(string texto)
        {
            if (aviso != null)
            {
                aviso.Texto.Text = texto;
                return;
            }
            aviso = new Aguardar(texto);
            Janela.Atual.AddLogicalChild(aviso);
        }

        public static void Hide()
        {
            aviso?.Parent?.RemoveLogicalChild(aviso);
            aviso = null;
        }

        private sealed class Aguardar : Grid
        {
            public readonly Label Texto;

            public Aguardar(string texto)
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                Texto = new Label { Text = texto, HorizontalOptions = LayoutOptions.Center };
                Texto.SetDynamicResource(Label.TextColorProperty, "TextoAguardar");
                var indicador = new ActivityIndicator { IsRunning = true };
                indicador.SetDynamicResource(ActivityIndicator.ColorProperty, "TextoAguardar");
                Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 10, Children = { indicador, Texto } });
            }
        }
    }
}
