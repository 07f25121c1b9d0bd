// Stands in for CommunityToolkit.Maui's start-up calls and XAML namespace (the package is not served).
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
	/// <summary>Nothing to register: the behaviors, converters and popups here need no handlers.</summary>
	public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

	/// <summary>Registers the camera stand-in as <see cref="ICameraProvider"/>.</summary>
	public static MauiAppBuilder UseMauiCommunityToolkitCamera(this MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<ICameraProvider, CameraProvider>();
		return builder;
	}
}
