/*
 * Defines a content page whose constructor only builds its XAML-declared controls.
 */
namespace Priratro.Pages;

public partial class TutorialInclusaoPage : ContentPage
{
	public TutorialInclusaoPage()
	{
		InitializeComponent();
    }
}
