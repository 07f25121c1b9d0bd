/*
 * Popup code-behind whose constructor loads the layout declared in its paired XAML file.
 */
using CommunityToolkit.Maui.Views;
using Priratro.Models;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class AgendaPage : Popup
{
	public AgendaPage()
	{
		InitializeComponent();
	}
}
