// Stands in for MileZa's Android head (MainActivity): the screen size it hands the app, the
// DependencyService implementations a platform gives (toasts, the build number) and `new App()`.
using MileZa;
using MileZa.Interfaces;
using Xamarin.Forms;

namespace MileZaHost;

public sealed partial class Telefone
{
    public static Telefone Iniciar()
    {
        DependencyService.Register<IMessage, Aviso>();
        DependencyService.Register<IAppVersion, Versao>();
        return Iniciar(() =>
        {
            App.screenWidth = (int)Device.Info.ScaledScreenSize.Width;
            App.screenHeight = (int)Device.Info.ScaledScreenSize.Height;
            return new App();
        });
    }
}

sealed class Aviso : IMessage
{
    public void LongAlert(string message) => Console.WriteLine($"[toast] {message}");
    public void ShortAlert(string message) => Console.WriteLine($"[toast] {message}");
}

sealed class Versao : IAppVersion
{
    public int GetBuild() => typeof(App).Assembly.GetName().Version.Build;
}
