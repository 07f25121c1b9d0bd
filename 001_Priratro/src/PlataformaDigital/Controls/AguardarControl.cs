using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PlataformaDigital.Services;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Aviso de espera sobre a tela inteira enquanto o aplicativo trabalha. Show com o aviso já visível troca só
    /// o texto; Hide sem aviso não faz nada.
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
            _ = CamadaModal.Adicionar(aviso, false);
        }

        public static void Hide()
        {
            if (aviso == null)
                return;
            _ = CamadaModal.Remover(aviso, false);
            aviso = null;
        }

        private sealed class Aguardar : Grid, IDispensavel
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

            // A camada saiu da tela por fora: o aviso já não está visível.
            public void Dispensar()
            {
                if (aviso == this)
                    aviso = null;
            }
        }
    }
}
