using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PlataformaDigital.Services
{
    /// <summary>
    /// Página modal transparente onde o aguarde e os diálogos aparecem, um sobre o outro, acima da página
    /// atual. Ela entra na pilha modal da janela com o primeiro elemento e sai com o último, uma operação
    /// de cada vez, na ordem pedida.
    /// </summary>
    internal sealed class CamadaModal : ContentPage
    {
        private static CamadaModal atual;
        private static Task fila = Task.CompletedTask;

        private readonly Grid grade = new Grid();

        private CamadaModal()
        {
            BackgroundColor = Colors.Transparent;
            Content = grade;
        }

        public static Task Adicionar(View elemento, bool animado)
        {
            atual ??= new CamadaModal();
            atual.grade.Children.Add(elemento);
            return Atualizar(animado);
        }

        public static Task Remover(View elemento, bool animado) =>
            atual != null && atual.grade.Children.Remove(elemento) ? Atualizar(animado) : Task.CompletedTask;

        private static Task Atualizar(bool animado)
        {
            var camada = atual;
            return fila = fila.ContinueWith(async _ =>
            {
                var navegacao = Application.Current.Windows[0].Navigation;
                var aberta = navegacao.ModalStack.Contains(camada);
                if (camada.grade.Children.Count > 0 && !aberta)
                    await navegacao.PushModalAsync(camada, animado);
                else if (camada.grade.Children.Count == 0 && aberta && navegacao.ModalStack[^1] == camada)
                    await navegacao.PopModalAsync(animado);
            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Retirada por fora, p. ex. por uma navegação do Shell: o que ficou nela é dispensado.
            if (Application.Current.Windows[0].Navigation.ModalStack.Contains(this))
                return;
            var elementos = grade.Children.OfType<IDispensavel>().ToList();
            grade.Children.Clear();
            foreach (var elemento in elementos)
                elemento.Dispensar();
        }

        protected override bool OnBackButtonPressed()
        {
            // O voltar dispensa o elemento de cima (um diálogo); o aguarde não se dispensa.
            (grade.Children.LastOrDefault() as IDispensavel)?.Dispensar();
            return true;
        }
    }

    internal interface IDispensavel
    {
        void Dispensar();
    }
}
