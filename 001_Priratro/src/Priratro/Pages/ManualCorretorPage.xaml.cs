/*
 * Builds a MAUI content page from its XAML markup when constructed.
 */
using CommunityToolkit.Maui.Behaviors;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class ManualCorretorPage : ContentPage
{
    public ManualCorretorPage()
    {
        InitializeComponent();
    }
}
