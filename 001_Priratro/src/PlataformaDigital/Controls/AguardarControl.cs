using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PlataformaDigital.Services;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Aviso de espera sobre a janela inteira enquanto o aplicativo trabalha. Fica fora da navegação, como filho
    /// da janela, para que as páginas abertas enquanto ele aparece entrem por baixo dele. Show com o aviso já
    /// visível troca só o texto; Hide sem aviso não faz nada.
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
            (aviso?.Parent as Element)?.RemoveLogicalChild(aviso);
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
