/*
 * Code-behind for a XAML content page whose constructor only loads its markup-defined UI.
 */
using Priratro.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace Priratro.Pages;

public partial class FrequenciaPage : ContentPage
{
    public FrequenciaPage()
    {
        InitializeComponent();
    }
}
