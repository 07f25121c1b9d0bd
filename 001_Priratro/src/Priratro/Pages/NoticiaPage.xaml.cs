/*
 * Hands the received model to the view model bound to this page.
 */
namespace Priratro.Pages
{
    public partial class NoticiaPage : ContentPage
    {
        public NoticiaPage(Models.Noticia Noticia)
        {
            // Runs before the cast below; a missing or different BindingContext makes that
            // assignment throw.
            InitializeComponent();

            (BindingContext as ViewModels.NoticiaPageViewModel).Noticia = Noticia;
        }
    }
}
