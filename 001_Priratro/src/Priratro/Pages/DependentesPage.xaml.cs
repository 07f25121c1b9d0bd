/*
 * Page code-behind whose constructor only builds the layout declared in its XAML markup.
 */
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class DependentesPage : ContentPage
{
    public DependentesPage()
	{
		InitializeComponent();
	}
}
