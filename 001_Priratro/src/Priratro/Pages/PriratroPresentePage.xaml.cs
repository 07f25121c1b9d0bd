/*
 * Page code-behind whose constructor only loads its XAML-defined layout.
 */
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class PriratroPresentePage : ContentPage
{
	public PriratroPresentePage()
	{
		InitializeComponent();
	}
}
