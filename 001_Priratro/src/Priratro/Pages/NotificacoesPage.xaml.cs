/*
 * MAUI page whose constructor only builds the layout declared in its XAML.
 */
using Microsoft.Maui.Controls;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class NotificacoesPage : ContentPage
{
    public NotificacoesPage()
    {
        InitializeComponent();
    }
}
