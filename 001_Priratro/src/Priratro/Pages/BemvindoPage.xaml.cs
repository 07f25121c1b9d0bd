/*
 * A MAUI page whose constructor only builds the layout declared in its XAML.
 */
using Microsoft.Extensions.DependencyInjection;
using Priratro.ViewModels;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Behaviors;

namespace Priratro.Pages
{
    public partial class BemvindoPage : ContentPage
    {
          public BemvindoPage()
    {
        // Must run first; named XAML elements stay null until this call creates them.
        InitializeComponent();
    }
    }
}
