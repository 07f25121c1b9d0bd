/*
 * Shows one video by handing it to the page's view model.
 */
namespace Priratro.Pages;

using PlataformaDigital.Converters;
using Priratro.ViewModels;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VideoPage : ContentPage
{
    public VideoPage(Models.Video Video)
    {
        // Runs first, so BindingContext is a VideoPageViewModel before the cast below.
        InitializeComponent();
        (BindingContext as VideoPageViewModel).Video = Video;
    }
}
