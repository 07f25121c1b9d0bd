/*
 * Builds the app: registers App as the root, the community toolkit with its camera, the PDF
 * viewer, the fonts under the aliases used by XAML and code, and AberturaPage in the service
 * container.
 */
using CommunityToolkit.Maui;
using Maui.PDFView;
using Priratro.Pages;

namespace Priratro;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitCamera()
            .UseMauiPdfView()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("SegoeUI-Bold.ttf", "SegoeUIBold");
                fonts.AddFont("SegoeUI-Regular.ttf", "SegoeUIRegular");
                // Code refers to the icon fonts by these aliases, for example Font Awesome Brands
                // in the menu footer.
                fonts.AddFont("FontAwesome-Solid.otf", "Font Awesome Solid");
                fonts.AddFont("FontAwesome-Regular.otf", "Font Awesome Regular");
                fonts.AddFont("FontAwesome-Brands.otf", "Font Awesome Brands");
            });

        builder.Services.AddTransient<AberturaPage>();

        return builder.Build();
    }
}
