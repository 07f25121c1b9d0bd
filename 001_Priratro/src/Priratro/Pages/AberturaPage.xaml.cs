/*
 * Builds the page from its XAML, then stores the injected camera provider in the shared Global
 * state for later use.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Priratro.Interfaces;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class AberturaPage : ContentPage
{
    public AberturaPage(ICameraProvider cameraProvider)
	{
        InitializeComponent();
        Global.CameraProvider = cameraProvider;
    }
}
