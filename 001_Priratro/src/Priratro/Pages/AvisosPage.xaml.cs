/*
 * A MAUI content page whose constructor only loads its XAML-defined layout.
 */
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Converters;
using Priratro;

namespace Priratro.Pages;

public partial class AvisosPage : ContentPage {
	public AvisosPage(){
		// Named XAML elements stay null until this call runs.
		InitializeComponent();
	}
}
