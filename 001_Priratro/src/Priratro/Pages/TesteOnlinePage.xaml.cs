using Priratro.ViewModels;

namespace Priratro.Pages
{
    public partial class TesteOnlinePage : ContentPage
    {
        public TesteOnlinePage()
        {
            // Builds the page's controls from its XAML markup; no binding context is assigned
            // here.
            InitializeComponent();                        
        }
    }
}
