/*
 * Shows a message with buttons as a modal page and lets callers await which button was tapped.
 * Abrir builds a Dialogo, pushes it onto the window's modal stack and returns its Resultado task.
 * Fechar pops the page and completes that task with the button index; the back button and a
 * removal from outside complete it with null. The fechando flag makes the first of these paths the
 * only one that acts.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PlataformaDigital.Services;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Modal message with buttons. Returns the tapped button's 0-based index, or null when dismissed without
    /// a button (back). With no buttons, shows a single "OK". <c>animado</c> animates opening and closing.
    /// </summary>
    public static class DialogoControl
    {
        public static Task<int?> Open(string mensagem, string[] botoes, bool animado = false) => Abrir(null, mensagem, botoes, animado);

        public static Task<int?> Open(string mensagem, bool animado) => Abrir(null, mensagem, null, animado);

        public static Task<int?> Open(string titulo, string texto, bool animado) => Abrir(titulo, texto, null, animado);

        private static async Task<int?> Abrir(string titulo, string texto, string[] botoes, bool animado)
        {
            // A null or empty button array gets a single OK, so the dialog always has a button
            // that closes it with an index.
            var dialogo = new Dialogo(titulo, texto, botoes?.Length > 0 ? botoes : new[] { "OK" }, animado);
            await Janela.Atual.Navigation.PushModalAsync(dialogo, animado);
            // Completes only when Fechar or OnDisappearing sets the result, not when the push
            // finishes.
            return await dialogo.Resultado.Task;
        }

        private sealed class Dialogo : ContentPage
        {
            public readonly TaskCompletionSource<int?> Resultado = new TaskCompletionSource<int?>();
            private readonly bool animado;
            /// <summary>
            /// Set by the first close path, so a second tap or a back press during the pop
            /// animation is ignored.
            /// </summary>
            private bool fechando;

            public Dialogo(string titulo, string texto, string[] botoes, bool animado)
            {
                this.animado = animado;
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);

                var conteudo = new VerticalStackLayout();
                if (titulo != null)
                {
                    conteudo.Add(new Label { Text = titulo, StyleClass = new[] { "DialogoTitulo" } });
                    // With a title, texto becomes the subtext below it; without one, texto is the
                    // only text and uses a different style.
                    conteudo.Add(new Label { Text = texto, StyleClass = new[] { "DialogoSubtexto" } });
                }
                else
                    conteudo.Add(new Label { Text = texto, StyleClass = new[] { "DialogoTexto" } });

                var area = new StackLayout { StyleClass = new[] { "DialogoButtonsArea" } };
                for (var i = 0; i < botoes.Length; i++)
                {
                    // A copy per iteration, so each button reports its own index rather than the
                    // loop's final value.
                    var indice = i;
                    var botao = new Button { Text = botoes[i], StyleClass = new[] { "DialogoBotao" } };
                    botao.Clicked += (_, _) => Fechar(indice);
                    area.Add(botao);
                }
                conteudo.Add(area);

                // Frame, porque é o tipo do estilo DialogoFundo do App.xaml.
                Content = new Frame { Content = conteudo, StyleClass = new[] { "DialogoFundo" }, VerticalOptions = LayoutOptions.Center };
            }

            private async void Fechar(int? indice)
            {
                if (fechando)
                    return;
                fechando = true;
                try
                {
                    // Pops only while this page is still on top, so a page pushed above it is not
                    // removed.
                    if (Navigation.ModalStack.LastOrDefault() == this)
                        await Navigation.PopModalAsync(animado);
                }
                finally
                {
                    // In finally, so the awaiting caller is released even if the pop throws.
                    Resultado.TrySetResult(indice);
                }
            }

            protected override bool OnBackButtonPressed()
            {
                Fechar(null);
                // Returning true consumes the back press; Fechar does the pop itself.
                return true;
            }

            protected override void OnDisappearing()
            {
                base.OnDisappearing();
                // Retirado da pilha por fora, p. ex. por uma navegação do Shell: dispensado.
                if (!fechando && !Navigation.ModalStack.Contains(this))
                {
                    // Marks the dialog closed so a later Fechar neither pops nor completes the
                    // task again.
                    fechando = true;
                    Resultado.TrySetResult(null);
                }
            }
        }
    }
}
