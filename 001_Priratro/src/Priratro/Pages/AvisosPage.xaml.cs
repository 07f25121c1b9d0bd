using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Converters;
using Priratro;

namespace Priratro.Pages;

// Parte C#: Codebehind e Construtor

//Comunicados...


public partial class AvisosPage : ContentPage {
	public AvisosPage(){
		InitializeComponent();
	}
}
