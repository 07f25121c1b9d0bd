namespace Priratro.Pages;

public partial class VideotecaPage : global::Microsoft.Maui.Controls.ContentPage
{
    public VideotecaPage() => InitializeComponent();
}
