/*
 * Defines a MAUI content page whose constructor just builds its XAML-declared layout.
 */
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls.Xaml;
using Priratro.ViewModels;

#pragma warning disable XFC006

namespace Priratro.Pages;

public partial class MuralPage : ContentPage
{
	public MuralPage()
	{
		InitializeComponent();
	}
}
