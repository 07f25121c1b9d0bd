using CommunityToolkit.Mvvm.ComponentModel;

namespace PlataformaDigital.ViewModels
{
    /// <summary>
    /// Base de todos os view models: notificação de mudanças e o título da página.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        private string title;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
    }
}
