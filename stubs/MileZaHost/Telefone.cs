// Stands in for the Android phone running a Xamarin.Forms app: starts it as a platform head does (no
// Forms.Init here), raises Appearing/Disappearing as renderers do, shows alerts and takes the user's commands.
using System.Diagnostics.Metrics;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MileZaHost;

public sealed partial class Telefone : IDisposable
{
    internal static string Dados => Environment.GetEnvironmentVariable("APP_DADOS") is string d && d != ""
        ? d : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telefone");

    static readonly TimeSpan Curto = TimeSpan.FromSeconds(1), Longo = TimeSpan.FromSeconds(60), Maximo = TimeSpan.FromSeconds(120);

    readonly Laco laco = new();
    readonly TextWriter console = Console.Out;
    readonly List<string> linhas = new();
    readonly List<Dialogo> dialogos = new();
    readonly HashSet<Cell> celulas = new();
    List<Page> visiveis = new();
    Application app;
    int abertos;

    record Dialogo(string Texto, string[] Botoes, Action<string> Responder, bool Livre = false);

    // The app's HTTP requests in flight and when the last one ended, read from System.Net.Http's own meter.
    static int pedidos;
    static DateTime ultimoPedido;
    static readonly MeterListener rede = new()
    {
        InstrumentPublished = (i, o) => { if (i.Meter.Name == "System.Net.Http" && i.Name == "http.client.active_requests") o.EnableMeasurementEvents(i); }
    };

    static Telefone()
    {
        rede.SetMeasurementEventCallback<long>((_, n, _, _) => { Interlocked.Add(ref pedidos, (int)n); ultimoPedido = DateTime.UtcNow; });
        rede.Start();
    }

    internal static Telefone Iniciar(Func<Application> criar)
    {
        var t = new Telefone();
        Console.SetOut(new Saida(t));
        try
        {
            Device.PlatformServices = new Servicos(t.laco);
            Device.Info = new Visor();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, Recursos>();
            t.laco.Aguardando = () => Volatile.Read(ref t.abertos) > 0;
            t.NoLaco(() =>
            {
                t.Assinar();
                t.app = criar();
                t.app.SendStart();
                return 0;
            });
            t.Assentar(Curto);
            return t;
        }
        catch
        {
            t.Dispose();
            throw;
        }
    }

    public T NoLaco<T>(Func<T> f) => laco.Invocar(f);

    public string Tela() => NoLaco(() => Desenhar(new List<Item>()));

    public string Executar(string comando)
    {
        comando = comando.Trim();
        lock (linhas) linhas.Clear();
        string erro;
        try { erro = NoLaco(() => Agir(comando)); }
        catch (Exception e) { erro = $"{e.GetType().Name}: {e.Message}"; }
        Assentar(comando == "wait" ? Longo : Curto, comando == "wait");
        return (erro == null ? "" : $"! {erro}\n") + Tela();
    }

    public void Dispose()
    {
        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        laco.Parar();
        Ticker.SetDefault(null);
        Console.SetOut(console);
    }

    internal void Anotar(string linha)
    {
        lock (linhas) linhas.Add(linha);
    }

    void Assinar()
    {
        // An alert with no accept button offers only its cancel button, and a typed answer must
        // match a button's text, ignoring case.
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
            Abrir(new Dialogo(Juntar(a.Title, a.Message), a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel },
                r => a.SetResult(r == a.Accept))));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
            Abrir(new Dialogo(a.Title, a.Buttons.Append(a.Destruction).Append(a.Cancel).Where(b => b != null).ToArray(), a.SetResult)));
        // A prompt takes any text as its answer, where Android shows an input field; answering
        // with the accept button returns the initial value, and the cancel button returns null.
        MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) =>
            Abrir(new Dialogo(Juntar(a.Title, a.Message) + $" (texto \"{a.Placeholder}\": {a.InitialValue})", new[] { a.Accept, a.Cancel },
                r => a.SetResult(r == a.Cancel ? null : r == a.Accept ? a.InitialValue : r), true)));
    }

    void Abrir(Dialogo d)
    {
        dialogos.Add(d);
        abertos = dialogos.Count;
    }

    // A list dialog, as the pickers' renderers open it.
    void AbrirLista(string titulo, IList<string> opcoes, Action<int> escolher) =>
        Abrir(new Dialogo(string.IsNullOrEmpty(titulo) ? "Escolha" : titulo, opcoes.Append("Cancelar").ToArray(), r => { var i = opcoes.IndexOf(r); if (i >= 0) escolher(i); }));

    string Responder(string texto)
    {
        var d = dialogos.LastOrDefault();
        if (d == null) return "nenhum alerta aberto";
        var botao = d.Botoes.FirstOrDefault(b => string.Equals(b, texto, StringComparison.OrdinalIgnoreCase));
        if (botao == null && !d.Livre) return $"botões: {string.Join(" | ", d.Botoes)}";
        dialogos.Remove(d);
        abertos = dialogos.Count;
        d.Responder(botao ?? texto);
        return null;
    }

    string Agir(string comando)
    {
        var partes = comando.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verbo = partes.FirstOrDefault() ?? "";
        if (verbo == "answer") return Responder(comando.Length > 7 ? comando[7..].Trim() : "");
        if (verbo == "wait") return null;
        if (verbo == "back") return Voltar();
        if (verbo is not ("menu" or "tap" or "type" or "pick")) return $"comando desconhecido: {comando}";
        if (dialogos.Count > 0) return $"alerta aberto: answer {string.Join(" | ", dialogos[^1].Botoes)}";
        if (verbo == "menu")
        {
            var menu = Cadeia(Camadas().Base).OfType<FlyoutPage>().FirstOrDefault();
            if (menu == null) return "esta tela não tem menu";
            menu.IsPresented = true;
            return null;
        }
        var itens = new List<Item>();
        Desenhar(itens);
        var item = partes.Length > 1 && int.TryParse(partes[1], out var n) && n >= 1 && n <= itens.Count ? itens[n - 1] : null;
        if (item == null) return $"não há elemento {partes.ElementAtOrDefault(1)}";
        var texto = partes.ElementAtOrDefault(2) ?? "";
        switch (verbo)
        {
            case "tap" when item.Tocar != null:
                item.Tocar();
                return null;
            case "type" when item.Digitar != null:
                item.Digitar(texto);
                return null;
            case "pick" when item.Opcoes != null:
                var i = item.Opcoes.ToList().FindIndex(o => string.Equals(o, texto, StringComparison.OrdinalIgnoreCase));
                if (i < 0) return $"opções: {string.Join(" | ", item.Opcoes)}";
                item.Escolher(i);
                return null;
        }
        return $"o elemento {partes[1]} não aceita {verbo}";
    }

    // Android's back button: closes the alert, the popup or modal page, the side menu, else the page goes back.
    string Voltar()
    {
        if (dialogos.Count > 0) return Responder(dialogos[^1].Botoes[^1]);
        var pilha = app.NavigationProxy.ModalStack;
        if (pilha.Count > 0)
        {
            if (!pilha[^1].SendBackButtonPressed()) _ = app.NavigationProxy.PopModalAsync();
            return null;
        }
        var menu = Cadeia(app.MainPage).OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
        if (menu != null) menu.IsPresented = false;
        else if (app.MainPage?.SendBackButtonPressed() != true) return "nada a voltar";
        return null;
    }

    static void Digitar(InputView campo, string texto)
    {
        IElementController c = campo;
        c.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        campo.Text = "";
        // Text is set one letter at a time, so TextChanged fires once per letter, and an Entry
        // always gets Completed, as if the keyboard's done key were pressed.
        foreach (var letra in texto) campo.Text += letra;
        (campo as Entry)?.SendCompleted();
        c.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
    }

    // The base page (MainPage or the top non-popup modal) and the Rg popups shown over it.
    (Page Base, List<Page> Popups) Camadas()
    {
        var pilha = app.NavigationProxy.ModalStack;
        var i = pilha.Count - 1;
        while (i >= 0 && pilha[i] is PopupPage) i--;
        return (i >= 0 ? pilha[i] : app.MainPage, pilha.Skip(i + 1).ToList());
    }

    static IEnumerable<Page> Cadeia(Page p)
    {
        if (p == null) yield break;
        yield return p;
        var filhas = p switch
        {
            FlyoutPage f => (f.IsPresented ? Cadeia(f.Flyout) : []).Concat(Cadeia(f.Detail)),
            IPageContainer<Page> c => Cadeia(c.CurrentPage),
            _ => [],
        };
        foreach (var f in filhas) yield return f;
    }

    static Page Folha(Page p) => p switch
    {
        FlyoutPage f => Folha(f.IsPresented ? f.Flyout : f.Detail),
        IPageContainer<Page> c when c.CurrentPage != null => Folha(c.CurrentPage),
        _ => p,
    };

    // After each action, as renderers do: Disappearing on pages that left the screen, Appearing on those
    // that came (outer first), ItemAppearing on list rows shown for the first time.
    bool Sincronizar()
    {
        var (b, popups) = Camadas();
        var agora = Cadeia(b).Concat(popups).ToList();
        var mudou = false;
        foreach (var p in visiveis.Where(p => !agora.Contains(p)).Reverse())
        {
            p.SendDisappearing();
            mudou = true;
        }
        var antes = visiveis;
        visiveis = agora;
        novas.Clear();
        Desenhar(new List<Item>());
        foreach (var p in agora.Except(antes))
        {
            p.IsPlatformEnabled = true;
            p.SendAppearing();
            mudou = true;
        }
        // Each cell raises ItemAppearing once for the phone's lifetime, where Android raises it
        // again whenever a row scrolls back into view.
        foreach (var (lista, celula) in novas.ToList())
            if (celulas.Add(celula))
            {
                lista.SendCellAppearing(celula);
                mudou = true;
            }
        return mudou;
    }

    // With `comRede`, also until no request is in flight and none ended in the last 400 ms (its reply
    // may still be stored and shown from a background task the loop doesn't see).
    void Assentar(TimeSpan horizonte, bool comRede = false)
    {
        var fim = DateTime.UtcNow + Maximo;
        do
        {
            for (var estavel = 0; estavel < 3 && DateTime.UtcNow < fim; Thread.Sleep(10))
                estavel = laco.Ocioso(horizonte) && (!comRede || Volatile.Read(ref pedidos) == 0 && DateTime.UtcNow - ultimoPedido > TimeSpan.FromMilliseconds(400))
                    ? estavel + 1 : 0;
        }
        while (NoLaco(Sincronizar) && DateTime.UtcNow < fim);
    }

    static string Juntar(params string[] partes) => string.Join(": ", partes.Where(p => !string.IsNullOrEmpty(p)));

    // Console.Out of the app: lines starting with '[' are the phone's device effects, shown on the screen.
    sealed class Saida(Telefone t) : TextWriter
    {
        readonly StringBuilder atual = new();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char c)
        {
            if (c != '\n')
            {
                atual.Append(c);
                return;
            }
            var linha = atual.ToString().TrimEnd('\r');
            atual.Clear();
            if (linha.StartsWith('[')) t.Anotar(linha);
            else t.console.WriteLine(linha);
        }
    }
}
