/*
 * Loads the saved session into Global when the app starts, then opens one window that hosts the
 * shell.
 */
namespace Priratro;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        Global.Carregar();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell());
    }
}
