// Stands in for the Android phone's part of Xamarin.Forms (what Forms.Init sets up): platform services on
// the main loop, the screen's metrics, system resources and the app's isolated storage.
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MileZaHost;

sealed class Servicos(Laco laco) : IPlatformServices
{
    public bool IsInvokeRequired => !laco.NoLaco;
    public string RuntimePlatform => Device.Android;
    /// <summary>
    /// Always the light theme, whatever the phone's setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public void BeginInvokeOnMainThread(Action action) => laco.Postar(action);
    public void StartTimer(TimeSpan interval, Func<bool> callback) => laco.Timer(interval, callback);
    public Ticker CreateTicker() => new Tique(laco);
    public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    /// <summary>
    /// Named colors are not resolved: every name gives Color.Default.
    /// </summary>
    public Color GetNamedColor(string name) => Color.Default;
    public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");
    public void QuitApplication() => Console.WriteLine("[app] encerrado");
    /// <summary>
    /// No view is measured: each reports the width it is offered and a height of 20.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(widthConstraint, 20));
    public IIsolatedStorageFile GetUserStoreForApplication() => new Armazenamento(Path.Combine(Telefone.Dados, "isolado"));
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

    // Android's sizes in sp
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => useOldSizes ? 12 : 14,
        NamedSize.Medium => useOldSizes ? 14 : 17,
        NamedSize.Large => useOldSizes ? 18 : 22,
        NamedSize.Body => 16,
        NamedSize.Caption => 12,
        NamedSize.Header => 96,
        NamedSize.Subtitle => 16,
        NamedSize.Title => 24,
        _ => 14,
    };
}

// Animation frames every 16 ms on the main loop.
sealed class Tique(Laco laco) : Ticker
{
    bool ligado;

    protected override void EnableTimer()
    {
        ligado = true;
        laco.Timer(TimeSpan.FromMilliseconds(16), () => { if (ligado) SendSignals(); return ligado; });
    }

    protected override void DisableTimer() => ligado = false;
}

// A 360 x 640 dp phone screen at 3x.
sealed class Visor : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 1920);
    public override Size ScaledScreenSize => new(360, 640);
    public override double ScalingFactor => 3;
}

sealed class Recursos : ISystemResourcesProvider
{
    /// <summary>
    /// An empty dictionary, so none of the system styles Android supplies are present.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

sealed class Armazenamento(string raiz) : IIsolatedStorageFile
{
    string Caminho(string p) => Path.Combine(raiz, p);
    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Caminho(path)));
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Caminho(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Caminho(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Caminho(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Caminho(path), mode, access, share));
}
