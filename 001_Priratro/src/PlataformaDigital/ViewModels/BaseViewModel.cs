using CommunityToolkit.Mvvm.ComponentModel;

namespace PlataformaDigital.ViewModels
{
    /// <summary>
    /// Base of all view models: change notification and the page title.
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
