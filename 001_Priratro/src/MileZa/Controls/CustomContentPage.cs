using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Base page of the video player.
    /// </summary>
    public class CustomContentPage : ContentPage
    {
    }
}
