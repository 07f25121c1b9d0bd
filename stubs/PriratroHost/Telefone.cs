// Stand-in for the Android phone: starts the app as the platform does, delivers the user's taps and typing, answers alerts.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace PriratroHost;

public sealed partial class Telefone : IDisposable
{
    static Saida saida;
    readonly Laco laco = new();
    MauiApp mauiApp;
    Window janela;
    Shell shellVisto;
    bool descartado;
    readonly List<Alerta> alertas = new();

    // An open alert, action sheet or prompt: its text, its buttons, and what an answer does.
    sealed record Alerta(string Texto, string[] Botoes, Func<string, bool> Responder);

    internal static Telefone Iniciar(Func<MauiApp> criar)
    {
        lock (typeof(Telefone))
            if (saida == null) Console.SetOut(saida = new Saida(Console.Out));
        saida.Tirar();
        var t = new Telefone();
        t.laco.AoFalhar = e => { Console.Error.WriteLine(e); Console.WriteLine($"[erro] {e.GetType().Name}: {e.Message}"); };
        try { t.laco.Invocar(() => { t.Montar(criar); return 0; }); }
        catch { t.laco.Parar(); throw; }
        t.Esperar(true);
        return t;
    }

    void Montar(Func<MauiApp> criar)
    {
        DispatcherProvider.SetCurrent(laco);
        new Aparelho(() => Application.Current?.GetType().Assembly);
        mauiApp = criar();
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        var servicos = new Servicos(mauiApp.Services.CreateScope().ServiceProvider, this);
        janela = (Window)app.CreateWindow(new ActivationState(new MauiContext(servicos)));
        janela.Handler = new JanelaHandler(new MauiContext(servicos));
        ((IWindow)janela).Created();
        ((IWindow)janela).Activated();
        var alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(janela);
        alertManager.GetType().GetMethod("Subscribe").Invoke(alertManager, null);
        Atualizar();
    }

    // What the platform keeps up on every navigation: Shell's current page made, shown pages enabled.
    void Atualizar()
    {
        if (janela.Page is Shell shell && shell != shellVisto)
        {
            shellVisto = shell;
            shell.Navigated += (_, _) => Atualizar();
        }
        if (shellVisto != null && shellVisto == janela.Page)
            (shellVisto.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
        foreach (var p in new[] { janela.Page, (janela.Page as Shell)?.CurrentPage }.Concat(janela.Navigation.ModalStack))
            if (p != null) p.IsPlatformEnabled = true;
        foreach (var w in shellVisto?.CurrentPage?.GetVisualTreeDescendants().OfType<WebView>() ?? [])
            w.Handler ??= new NavegadorHandler();
    }

    public static Telefone Iniciar() => Iniciar(CriarApp);

    public string Executar(string comando)
    {
        var partes = (comando ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verbo = partes.Length > 0 ? partes[0].ToLowerInvariant() : "wait";
        var aviso = laco.Invocar(() => { var r = Agir(verbo, partes); Atualizar(); return r; });
        Esperar(false);
        return aviso == null ? Tela() : $"({aviso})\n{Tela()}";
    }

    public T NoLaco<T>(Func<T> f) => laco.Invocar(f);

    public void Dispose()
    {
        if (descartado) return;
        descartado = true;
        try
        {
            laco.Invocar(() =>
            {
                foreach (var a in alertas.ToArray()) a.Responder(null);
                if (Application.Current == janela?.Parent) Application.Current = null;
                mauiApp?.Dispose();
                return 0;
            });
        }
        catch (Exception e) { Console.Error.WriteLine(e.Message); }
        laco.Parar();
    }

    string Agir(string verbo, string[] partes)
    {
        int.TryParse(partes.Length > 1 ? partes[1] : "", out var n);
        var texto = verbo is "answer" ? string.Join(' ', partes.Skip(1)) : partes.Length > 2 ? partes[2] : "";
        var alvo = n >= 1 && n <= alvos.Count ? alvos[n - 1] : null;
        var shell = janela.Page as Shell;
        var alerta = alertas.FirstOrDefault();
        if (alerta != null && verbo is "tap" or "type" or "pick" or "menu")
            return "um alerta está aberto: answer TEXTO ou back";
        switch (verbo)
        {
            case "wait": return null;
            case "tap":
                if (alvo?.Tocar == null) return $"nada para tocar em {n}";
                alvo.Tocar(); return null;
            case "type":
                if (alvo?.Digitar == null) return $"nada para digitar em {n}";
                alvo.Digitar(texto); return null;
            case "pick":
                if (alvo?.Escolher == null) return $"nada para escolher em {n}";
                return alvo.Escolher(texto) ? null : $"sem a opção \"{texto}\"";
            case "answer":
                if (alerta == null) return "nenhum alerta aberto";
                if (!alerta.Responder(texto)) return $"o alerta não tem \"{texto}\"";
                alertas.Remove(alerta); return null;
            case "menu":
                if (shell == null || janela.Navigation.ModalStack.Count > 0 || ((IFlyoutView)shell).FlyoutBehavior == FlyoutBehavior.Disabled)
                    return "sem menu nesta tela";
                shell.FlyoutIsPresented = true; return null;
            case "back":
                if (alerta != null) { alerta.Responder(null); alertas.Remove(alerta); return null; }
                if (shell?.FlyoutIsPresented == true) { shell.FlyoutIsPresented = false; return null; }
                var modal = janela.Navigation.ModalStack.LastOrDefault();
                if (modal != null) { if (!modal.SendBackButtonPressed()) _ = janela.Navigation.PopModalAsync(); return null; }
                return janela.Page?.SendBackButtonPressed() == true ? null : "nada para voltar (o Android fecharia o app)";
            default: return $"comando desconhecido: {verbo}";
        }
    }

    // Settled: nothing queued or due on the loop for a moment, and no async work running but the awaits of open dialogs.
    void Esperar(bool soFila)
    {
        var fim = DateTime.UtcNow.AddSeconds(60);
        for (int quieto = 0; quieto < 4 && DateTime.UtcNow < fim;)
        {
            Thread.Sleep(50);
            var livre = laco.Invocar(() =>
            {
                Atualizar();
                return laco.Pendentes == 0 && (soFila || laco.Operacoes <= 2 * EsperasUsuario());
            });
            quieto = livre ? quieto + 1 : 0;
        }
    }

    // Each open alert, dialog (PlataformaDigital's DialogoControl) or popup (the toolkit's ShowPopupAsync) holds the awaits
    // of the code that opened it: one, or two for an async command (the toolkit's AsyncRelayCommand watches its task too).
    int EsperasUsuario() => alertas.Count + janela.Navigation.ModalStack.Count(p => p.GetType().Name is "Dialogo" or "PaginaPopup");

    Task<T> Abrir<T>(string texto, string[] botoes, Func<string, T> resultado, bool livre = false)
    {
        var tcs = new TaskCompletionSource<T>();
        botoes = botoes.Where(b => !string.IsNullOrEmpty(b)).ToArray();
        alertas.Add(new Alerta(texto, botoes, r =>
        {
            var b = botoes.FirstOrDefault(x => string.Equals(x, r, StringComparison.OrdinalIgnoreCase));
            if (b == null && !livre && r != null) return false;
            tcs.TrySetResult(resultado(b ?? r));
            return true;
        }));
        return tcs.Task;
    }

    // The window's services, plus the phone's dialogs: MAUI's AlertManager asks for these keyed delegates.
    sealed class Servicos(IServiceProvider sp, Telefone tel) : IKeyedServiceProvider
    {
        public object GetService(Type tipo) => sp.GetService(tipo);
        public object GetRequiredKeyedService(Type tipo, object chave) =>
            GetKeyedService(tipo, chave) ?? throw new InvalidOperationException($"{tipo} {chave}");

        public object GetKeyedService(Type tipo, object chave) => chave switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>((_, a) =>
                tel.Abrir($"{a.Title}: {a.Message}", new[] { a.Accept, a.Cancel }, b => b != null && b == a.Accept)),
            "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>((_, a) =>
                tel.Abrir(a.Title, a.Buttons.Append(a.Destruction).Append(a.Cancel).ToArray(), b => b)),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>((_, a) =>
                tel.Abrir($"{a.Title}: {a.Message} [{a.Placeholder}]", new[] { "TEXTO", a.Cancel }, b => b == a.Cancel ? null : b, true)),
            _ => (sp as IKeyedServiceProvider)?.GetKeyedService(tipo, chave)
        };
    }

    // A web view's platform side: the page is shown as text and no script runs, so a script's value is null.
    sealed class NavegadorHandler : IViewHandler
    {
        public IMauiContext MauiContext { get; private set; }
        public object PlatformView => null;
        public object ContainerView => null;
        public bool HasContainer { get; set; }
        public IView VirtualView { get; private set; }
        IElement IElementHandler.VirtualView => VirtualView;
        public void SetMauiContext(IMauiContext c) => MauiContext = c;
        public void SetVirtualView(IElement v) => VirtualView = (IView)v;
        public void UpdateValue(string propriedade) { }
        /// <summary>
        /// Only EvaluateJavaScriptAsync requests get an answer, and that answer is null. Other
        /// commands, such as going back or reloading, do nothing here, where a device's web view
        /// would carry them out.
        /// </summary>
        public void Invoke(string comando, object argumentos = null) => (argumentos as EvaluateJavaScriptAsyncRequest)?.SetResult(null);
        public void DisconnectHandler() { }
        /// <summary>
        /// Nothing here is measured or arranged, unlike a device, where the handler sizes and
        /// places the native view.
        /// </summary>
        public Size GetDesiredSize(double largura, double altura) => Size.Zero;
        public void PlatformArrange(Rect quadro) { }
    }

    // The window's platform side: no native view, only the MauiContext pages are made with.
    sealed class JanelaHandler(IMauiContext contexto) : IElementHandler
    {
        public IMauiContext MauiContext { get; private set; } = contexto;
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public void SetMauiContext(IMauiContext c) => MauiContext = c;
        public void SetVirtualView(IElement v) => VirtualView = v;
        public void UpdateValue(string propriedade) { }
        /// <summary>
        /// Commands sent to the window are ignored, where a device's window handler would act on
        /// them.
        /// </summary>
        public void Invoke(string comando, object argumentos = null) { }
        public void DisconnectHandler() { }
    }
}
