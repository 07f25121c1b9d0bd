namespace Priratro.Pages
{
    // Classe que representa a página de notas.
    public partial class NotasPage : ContentPage
    {
        // Construtor da página de notas.
        public NotasPage()
        {
            InitializeComponent();
        }
    }
}
