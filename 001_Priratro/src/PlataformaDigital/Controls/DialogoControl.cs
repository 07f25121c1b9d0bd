using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PlataformaDigital.Services;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Mensagem modal com botões. Devolve o índice (a partir de 0) do botão tocado, ou null quando a mensagem
    /// é dispensada sem botão (voltar). Sem botões, mostra um único "OK". <c>animado</c> anima a entrada e a saída.
    /// </summary>
    public static class DialogoControl
    {
        public static Task<int?> Open(string mensagem, string[] botoes, bool animado = false) => Abrir(null, mensagem, botoes, animado);

        public static Task<int?> Open(string mensagem, bool animado) => Abrir(null, mensagem, null, animado);

        public static Task<int?> Open(string titulo, string texto, bool animado) => Abrir(titulo, texto, null, animado);

        private static Task<int?> Abrir(string titulo, string texto, string[] botoes, bool animado)
        {
            var dialogo = new Dialogo(titulo, texto, botoes?.Length > 0 ? botoes : new[] { "OK" }, animado);
            _ = CamadaModal.Adicionar(dialogo, animado);
            return dialogo.Resultado.Task;
        }

        private sealed class Dialogo : Grid, IDispensavel
        {
            public readonly TaskCompletionSource<int?> Resultado = new TaskCompletionSource<int?>();
            private readonly bool animado;

            public Dialogo(string titulo, string texto, string[] botoes, bool animado)
            {
                this.animado = animado;
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);

                var conteudo = new VerticalStackLayout();
                if (titulo != null)
                {
                    conteudo.Add(new Label { Text = titulo, StyleClass = new[] { "DialogoTitulo" } });
                    conteudo.Add(new Label { Text = texto, StyleClass = new[] { "DialogoSubtexto" } });
                }
                else
                    conteudo.Add(new Label { Text = texto, StyleClass = new[] { "DialogoTexto" } });

                var area = new StackLayout { StyleClass = new[] { "DialogoButtonsArea" } };
                for (var i = 0; i < botoes.Length; i++)
                {
                    var indice = i;
                    var botao = new Button { Text = botoes[i], StyleClass = new[] { "DialogoBotao" } };
                    botao.Clicked += (_, _) => Fechar(indice);
                    area.Add(botao);
                }
                conteudo.Add(area);

                // Frame, porque é o tipo do estilo DialogoFundo do App.xaml.
                Add(new Frame { Content = conteudo, StyleClass = new[] { "DialogoFundo" }, VerticalOptions = LayoutOptions.Center });
            }

            public void Dispensar() => Fechar(null);

            private async void Fechar(int? indice)
            {
                if (Resultado.Task.IsCompleted)
                    return;
                try
                {
                    await CamadaModal.Remover(this, animado);
                }
                finally
                {
                    Resultado.TrySetResult(indice);
                }
            }
        }
    }
}
