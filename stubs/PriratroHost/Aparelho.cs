// Stand-in for the Android phone's device services (Essentials): storage, browser, launcher, app and device info, display.
using System.Reflection;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace PriratroHost;

sealed class Aparelho : IFileSystem, IBrowser, ILauncher, IAppInfo, IDeviceInfo, IDeviceDisplay
{
    public static string PastaDados =>
        Environment.GetEnvironmentVariable("APP_DADOS") is { Length: > 0 } p ? p
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telefone");

    readonly Func<Assembly> app;

    public Aparelho(Func<Assembly> app)
    {
        this.app = app;
        AppDataDirectory = Directory.CreateDirectory(PastaDados).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
        foreach (var (tipo, metodo) in new[] { (typeof(FileSystem), "SetCurrent"), (typeof(Browser), "SetDefault"),
            (typeof(Launcher), "SetDefault"), (typeof(AppInfo), "SetCurrent"), (typeof(DeviceInfo), "SetCurrent"), (typeof(DeviceDisplay), "SetCurrent") })
            tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { this });
    }

    // Storage: the app-data folder and the app's package files (Resources/Raw, copied beside the program).
    public string AppDataDirectory { get; }
    public string CacheDirectory { get; }
    static string Pacote(string nome) => Path.Combine(AppContext.BaseDirectory, "Raw", nome);
    public Task<Stream> OpenAppPackageFileAsync(string nome) => Task.FromResult<Stream>(File.OpenRead(Pacote(nome)));
    public Task<bool> AppPackageFileExistsAsync(string nome) => Task.FromResult(File.Exists(Pacote(nome)));

    // Browser and launcher: the effect is one line on the screen.
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions opcoes) { Console.WriteLine($"[browser] {uri}"); return Task.FromResult(true); }
    /// <summary>
    /// Every URI counts as openable here, whereas MAUI's CanOpenAsync asks the platform whether
    /// some app handles the URI's scheme.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Console.WriteLine($"[launcher] {uri}"); return Task.FromResult(true); }
    /// <summary>
    /// Always true here, whereas MAUI's TryOpenAsync gives false when no app can take the URI.
    /// </summary>
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public Task<bool> OpenAsync(OpenFileRequest pedido) { Console.WriteLine($"[launcher] {pedido.File.FullPath}"); return Task.FromResult(true); }

    // The app's own version, from its assembly.
    Version Versao => app()?.GetName().Version ?? new Version(1, 0, 0, 0);
    public string PackageName => app()?.GetName().Name.ToLowerInvariant();
    public string Name => app()?.GetName().Name;
    public string VersionString => Versao.ToString(2);
    public Version Version => Versao;
    public string BuildString => Math.Max(Versao.Build, 1).ToString();
    public void ShowSettingsUI() => Console.WriteLine("[configuracoes] " + Name);
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    // An Android phone, portrait.
    public string Model => "Telefone";
    public string Manufacturer => "PriratroHost";
    string IDeviceInfo.Name => "telefone";
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
    /// <summary>
    /// Only stored, unlike MAUI, where true keeps the screen from sleeping.
    /// </summary>
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    /// <summary>
    /// Handlers are dropped and the event never fires, unlike MAUI, which raises it when the
    /// display changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

// Console.Out: device lines ("[browser] …") are kept for the screen, other text goes on to the real output.
sealed class Saida : TextWriter
{
    readonly TextWriter real;
    readonly StringBuilder linha = new();
    readonly List<string> linhas = new();
    public Saida(TextWriter real) => this.real = real;
    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char c)
    {
        lock (linhas)
        {
            if (c == '\r') return;
            if (c != '\n') { linha.Append(c); return; }
            var l = linha.ToString(); linha.Clear();
            if (l.StartsWith('[')) linhas.Add(l); else real.WriteLine(l);
        }
    }

    public override void Write(string s) { lock (linhas) foreach (var c in s ?? "") Write(c); }

    public List<string> Tirar()
    {
        lock (linhas) { var r = new List<string>(linhas); linhas.Clear(); return r; }
    }
}
