/*
 * Page code-behind whose constructor only loads its markup-declared controls.
 */
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class CalendarioPage : ContentPage
{
    public CalendarioPage()
    {
        // Must run before any named control is used.
        InitializeComponent();
    }
}
