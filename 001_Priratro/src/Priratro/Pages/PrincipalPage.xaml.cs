/*
 * Main page code-behind; its constructor only loads the XAML-defined layout.
 */
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class PrincipalPage : ContentPage
{
    public PrincipalPage()
	{
		InitializeComponent();
	}
}
