/*
 * Code-behind for a .NET MAUI page whose constructor only loads its XAML layout.
 */
namespace Priratro.Pages;

public partial class BoasVindasPage : ContentPage
{
	public BoasVindasPage()
	{
		// Builds the controls declared in the paired XAML file.
		InitializeComponent(); 
	}
}
