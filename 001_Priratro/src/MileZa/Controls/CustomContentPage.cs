using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Página base do player de vídeo.
    /// </summary>
    public class CustomContentPage : ContentPage
    {
    }
}
