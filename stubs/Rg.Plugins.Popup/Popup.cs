// Stands in for the Rg.Plugins.Popup package (not served): PopupPage and PopupNavigation,
// shown as modal pages of Application.Current.MainPage, so a host sees them on the modal stack.
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Navegacao();

        class Navegacao : IPopupNavigation
        {
            static INavigation Navigation => Application.Current.MainPage.Navigation;

            /// <summary>
            /// Pushed as a modal page, while the library keeps popups on its own stack.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true) => Navigation.PushModalAsync(page, animate);

            public async Task PopAsync(bool animate = true)
            {
                // Does nothing when no popup is on top, where the library throws.
                if (Navigation.ModalStack.LastOrDefault() is PopupPage)
                    await Navigation.PopModalAsync(animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                while (Navigation.ModalStack.LastOrDefault() is PopupPage)
                    await Navigation.PopModalAsync(animate);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
    }
}
