/*
 * Code-behind that only loads the login page's XAML layout.
 */
namespace Priratro.Pages;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        InitializeComponent();
    }
}
