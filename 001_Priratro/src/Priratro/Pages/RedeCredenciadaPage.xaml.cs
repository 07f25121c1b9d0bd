/*
 * Code-behind for a MAUI content page whose constructor only builds the XAML-declared layout.
 */
using CommunityToolkit.Maui.Behaviors;
using Priratro.ViewModels;
using PlataformaDigital.Controls;

namespace Priratro.Pages;

public partial class RedeCredenciadaPage : ContentPage
{
    public RedeCredenciadaPage()
    {
        // Elements named in the XAML stay null until this generated call runs.
        InitializeComponent();
    }
}
