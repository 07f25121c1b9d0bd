/*
 * A MAUI content page whose constructor only loads its XAML-defined layout.
 */
using Microsoft.Maui.Controls;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class QuestoesEnemPage : ContentPage
{
    public QuestoesEnemPage()
    {
        InitializeComponent();
    }
}
