/*
 * Code-behind for a compiled XAML page that only loads its markup.
 */
using CommunityToolkit.Maui.Behaviors;
using Priratro.Pages;
using Priratro.ViewModels;

namespace Priratro.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProducaoPage : ContentPage
{
    public ProducaoPage()
    {
        // Creates the XAML-declared controls; without it the page stays empty.
        InitializeComponent();
    }
}
