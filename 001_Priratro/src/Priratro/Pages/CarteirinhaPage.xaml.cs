namespace Priratro.Pages;

public partial class CarteirinhaPage : global::Microsoft.Maui.Controls.ContentPage
{
    public CarteirinhaPage()
    {
        InitializeComponent();
    }
}
