/*
 * Code-behind for a MAUI content page whose constructor only builds the interface declared in
 * XAML.
 */
namespace Priratro.Pages;

using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Maui.PDFView;
using Microsoft.Maui.Layouts;
using Priratro.ViewModels;

public partial class BloqueadoPage : ContentPage
{
    public BloqueadoPage()
    {
        // Creates the XAML-declared elements; named elements are null until this runs.
        InitializeComponent();
    }
}
