/*
 * Builds the page from its XAML, then gives the page's Camera and Quadro elements to its view
 * model.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class TirarFotoPage : ContentPage
{
    public TirarFotoPage()
    {
        // This must run first, because it creates the named Camera and Quadro fields that the
        // lines below read.
        InitializeComponent();
        (BindingContext as TirarFotoPageViewModel).Camera = Camera;
        (BindingContext as TirarFotoPageViewModel).Quadro = Quadro;
    }
}
