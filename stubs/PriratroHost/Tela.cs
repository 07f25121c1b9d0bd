// Stand-in for the Android phone's screen: the current page drawn as text, its elements numbered for the user's commands.
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PriratroHost;

public sealed partial class Telefone
{
    sealed record Alvo(Action Tocar, Action<string> Digitar = null, Func<string, bool> Escolher = null);
    readonly List<Alvo> alvos = new();
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itensFeitos = new();
    StringBuilder sb;
    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);

    public string Tela() => laco.Invocar(Desenhar);

    string Desenhar()
    {
        Atualizar();
        alvos.Clear();
        sb = new StringBuilder();
        var shell = janela.Page as Shell;
        var modal = janela.Navigation.ModalStack.LastOrDefault();
        var pagina = modal ?? shell?.CurrentPage ?? janela.Page;
        if (modal == null && shell?.FlyoutIsPresented == true)
            Menu(shell);
        else if (pagina != null)
        {
            var secao = shell?.CurrentItem?.CurrentItem;
            var abaixo = modal == null ? null : secao == null ? janela.Page
                : secao.Stack.Count > 1 ? secao.Stack[^1] : (secao.CurrentItem as IShellContentController)?.Page;
            sb.AppendLine($"=== {pagina.GetType().Name}{(string.IsNullOrEmpty(pagina.Title) ? "" : ": " + pagina.Title)}{(abaixo != null ? " sobre " + abaixo.GetType().Name : "")} ===");
            foreach (var t in pagina.ToolbarItems)
                Linha(0, Num(new Alvo(((IMenuItemController)t).Activate)), $"({t.Text})");
            Ver(pagina, 0);
        }
        // Views laid over the whole window (PlataformaDigital's AguardarControl).
        foreach (var v in ((IElementController)janela).LogicalChildren.OfType<View>()) Ver(v, 0);
        foreach (var l in saida.Tirar()) sb.AppendLine(l);
        foreach (var a in alertas) sb.AppendLine($"! {a.Texto} — answer: {string.Join(" | ", a.Botoes)}");
        return sb.ToString().TrimEnd();
    }

    void Menu(Shell shell)
    {
        sb.AppendLine("=== menu ===");
        var controle = (IShellController)shell;
        if (controle.FlyoutHeader is View cabecalho) Ver(cabecalho, 0);
        foreach (var grupo in controle.GenerateFlyoutGrouping())
            foreach (var item in grupo)
                Linha(0, Num(new Alvo(() => { shell.FlyoutIsPresented = false; controle.OnFlyoutItemSelected(item); })), (item as BaseShellItem)?.Title ?? (item as MenuItem)?.Text);
        if (controle.FlyoutFooter is View rodape) Ver(rodape, 0);
    }

    void Ver(Element e, int nivel)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var tocar = Toque(e);
        switch (e)
        {
            case Label l: Linha(nivel, tocar == null ? null : Num(tocar), Texto(l)); return;
            case Button b: Linha(nivel, Num(new Alvo(b.SendClicked)), $"({b.Text}){(b.IsEnabled ? "" : " desabilitado")}"); return;
            case ImageButton ib: Linha(nivel, Num(new Alvo(ib.SendClicked)), $"({Imagem(ib.Source)})"); return;
            case InputView iv:
                // Typing replaces the whole text in one assignment, so TextChanged fires once with
                // the final text and Completed is never raised. On a device, the text changes key
                // by key.
                Linha(nivel, Num(new Alvo(null, t => iv.Text = t)),
                    $"entry \"{iv.Placeholder}\": {(iv is Entry { IsPassword: true } ? new string('•', iv.Text?.Length ?? 0) : iv.Text)}");
                return;
            case Switch s: Linha(nivel, Num(new Alvo(() => s.IsToggled = !s.IsToggled)), $"switch: {(s.IsToggled ? "ligado" : "desligado")}"); return;
            case CheckBox c: Linha(nivel, Num(new Alvo(() => c.IsChecked = !c.IsChecked)), c.IsChecked ? "[x]" : "[ ]"); return;
            case Picker p:
                // Choosing sets SelectedIndex directly, and no picker dialog opens as it would on
                // a device.
                Linha(nivel, Num(new Alvo(null, null, t => Escolher(p.Items, t, i => p.SelectedIndex = i))),
                    $"picker \"{p.Title}\": {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")} {Opcoes(p.Items)}");
                return;
            case WebView w:
                Linha(nivel, null, "web: " + Web(w.Source));
                // A link in the page: tapping it is the user's tap in the web view (the app may cancel it), else the view goes there.
                foreach (var a in Regex.Matches((w.Source as HtmlWebViewSource)?.Html ?? "", "(?i)<a [^>]*href=\"([^\"]+)\"").Select(m => m.Groups[1].Value))
                    Linha(nivel + 1, Num(new Alvo(() => { if (!((IWebView)w).Navigating(WebNavigationEvent.NewPage, a)) w.Source = a; })), "link: " + a);
                return;
            case Image i: Linha(nivel, tocar == null ? null : Num(tocar), Imagem(i.Source) is string nome ? $"<{nome}>" : null); return;
            case ItemsView iv: Itens(iv, nivel); return;
        }
        if (e.GetType().Name == "CameraView")
        {
            Linha(nivel, null, $"câmera: {Prop(Prop(e, "SelectedCamera"), "Name") ?? "nenhuma"}");
            return;
        }
        if (e.GetType().Name == "PdfView")
        {
            var arquivo = Prop(e, "Uri") as string;
            Linha(nivel, null, $"pdf: {arquivo} ({(File.Exists(arquivo) ? $"{new FileInfo(arquivo).Length} bytes, {Prop(e, "Paginas")} páginas" : "arquivo não encontrado")})");
            return;
        }
        if (tocar != null) { Bloco(e, tocar, nivel); return; }
        foreach (var f in Filhos(e)) Ver(f, nivel);
    }

    // A tappable container or a list item: one line of its texts, or its parts below it when it holds controls.
    void Bloco(Element e, Alvo alvo, int nivel)
    {
        if (!Filhos(e).Any(Interativo))
            Linha(nivel, alvo == null ? null : Num(alvo), (alvo == null ? "- " : "") + string.Join(" | ", Textos(e).Where(t => !string.IsNullOrWhiteSpace(t))));
        else if (alvo == null)
            foreach (var f in Filhos(e)) Ver(f, nivel);
        else
        {
            var textos = new List<string>();
            var controles = new List<Element>();
            Separar(e, textos, controles);
            Linha(nivel, Num(alvo), "▸ " + string.Join(" | ", textos.Where(t => !string.IsNullOrWhiteSpace(t))));
            foreach (var c in controles) Ver(c, nivel + 1);
        }
    }

    static void Separar(Element e, List<string> textos, List<Element> controles)
    {
        foreach (var f in Filhos(e).Where(f => f is not VisualElement { IsVisible: false }))
            if (Controle(f)) controles.Add(f);
            else if (Filhos(f).Any(Interativo)) Separar(f, textos, controles);
            else textos.AddRange(Textos(f));
    }

    void Itens(ItemsView iv, int nivel)
    {
        var itens = iv.ItemsSource?.Cast<object>().ToList() ?? new();
        if (iv is GroupableItemsView { IsGrouped: true })
            itens = itens.SelectMany(g => (g as IEnumerable)?.Cast<object>() ?? new[] { g }).ToList();
        if (itens.Count == 0)
        {
            if (iv.EmptyView is View vazio) Ver(vazio, nivel); else Linha(nivel, null, iv.EmptyView?.ToString());
            return;
        }
        // Item views are made once per item object and kept for the life of the ItemsView, keyed
        // by the item, rather than recycled as MAUI's CollectionView does. Items that are equal to
        // one another share one view, and a template changed later does not reach views already
        // made.
        var feitos = itensFeitos.GetOrCreateValue(iv);
        foreach (var item in itens)
        {
            if (!feitos.TryGetValue(item, out var v))
            {
                var t = iv.ItemTemplate;
                t = (t as DataTemplateSelector)?.SelectTemplate(item, iv) ?? t;
                v = t?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                v.BindingContext = item;
                v.Parent = iv;
                feitos[item] = v;
            }
            if (!v.IsVisible) continue;
            Alvo alvo = Toque(v);
            if (iv is SelectableItemsView { SelectionMode: not SelectionMode.None } sv)
                alvo = new Alvo(() => { if (sv.SelectionMode == SelectionMode.Multiple) sv.SelectedItems.Add(item); else sv.SelectedItem = item; });
            Bloco(v, alvo, nivel);
        }
    }

    Alvo Toque(Element e)
    {
        // Only recognizers needing at most one tap are offered, so a double-tap recognizer cannot
        // be reached from the screen.
        var toques = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToArray();
        return toques is { Length: > 0 } ? new Alvo(() => { foreach (var g in toques) sendTapped.Invoke(g, new object[] { e, null }); }) : null;
    }

    static IEnumerable<Element> Filhos(Element e)
    {
        var filhos = ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList();
        return filhos.Count == 0 && e is ContentView { Content: View c } ? new[] { c } : filhos;
    }

    static bool Controle(Element e) =>
        e is Button or ImageButton or InputView or Switch or CheckBox or Picker or ItemsView || (e as View)?.GestureRecognizers.Count > 0;

    static bool Interativo(Element e) => e is VisualElement { IsVisible: true } && (Controle(e) || Filhos(e).Any(Interativo));

    static IEnumerable<string> Textos(Element e) => e is VisualElement { IsVisible: false } ? [] :
        e is Label l ? [Texto(l)] : e is Image i && Imagem(i.Source) is string n ? [$"<{n}>"] : Filhos(e).SelectMany(Textos);

    static string Texto(Label l)
    {
        var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
        if (l.TextType == TextType.Html) t = Limpar(t);
        return !string.IsNullOrEmpty(t) && t.All(c => c >= '\uE000' && c <= '\uF8FF') ? $"<{Icone(t)}>" : t;
    }

    static string Imagem(ImageSource s) => s switch
    {
        FileImageSource f => Path.GetFileName(f.File),
        UriImageSource u => u.Uri?.ToString(),
        FontImageSource f => Icone(f.Glyph ?? ""),
        null => null,
        _ => "imagem"
    };

    // Icon-font glyphs (Font Awesome) by their names.
    static readonly Dictionary<char, string> icones = new()
    {
        ['\uF16D'] = "instagram", ['\uF082'] = "facebook", ['\uF0AC'] = "globo", ['\uF040'] = "lápis",
        ['\uF005'] = "estrela", ['\uF56D'] = "baixar arquivo", ['\uF00D'] = "fechar"
    };

    static string Icone(string glifos) =>
        "ícone " + string.Join(" ", glifos.Select(c => icones.TryGetValue(c, out var n) ? n : ((int)c).ToString("x")));

    static string Web(WebViewSource s)
    {
        var html = (s as HtmlWebViewSource)?.Html;
        var t = html == null ? (s as UrlWebViewSource)?.Url : Limpar(html);
        if (html != null && t.Length == 0 && html.Contains("<img", StringComparison.OrdinalIgnoreCase)) t = "<imagem>";
        if (html != null && t.Length == 0 && Regex.Match(html, "(?i)<iframe [^>]*src=\"([^\"]*)\"") is { Success: true } f) t = $"<vídeo {f.Groups[1].Value}>";
        return t?.Length > 300 ? t[..300] + "…" : t;
    }

    static string Limpar(string html)
    {
        html = Regex.Replace(html ?? "", @"(?is)<(script|style)[^>]*>.*?</\1>", " ");
        html = Regex.Replace(html, @"<[^>]*>", " ");
        return Regex.Replace(WebUtility.HtmlDecode(html), @"\s+", " ").Trim();
    }

    static string Opcoes(IList<string> itens) =>
        $"{{{string.Join(" | ", itens.Take(12))}{(itens.Count > 12 ? $" | … +{itens.Count - 12}" : "")}}}";

    // The user's pick: the option with that text, else the only one containing it.
    static bool Escolher(IList<string> opcoes, string texto, Action<int> selecionar)
    {
        var i = opcoes.ToList().FindIndex(o => string.Equals(o?.Trim(), texto.Trim(), StringComparison.OrdinalIgnoreCase));
        var parecidas = opcoes.Select((o, j) => (o, j)).Where(x => x.o?.Contains(texto.Trim(), StringComparison.OrdinalIgnoreCase) == true).ToList();
        if (i < 0 && parecidas.Count == 1) i = parecidas[0].j;
        if (i < 0) return false;
        selecionar(i);
        return true;
    }

    static object Prop(object o, string nome) => o?.GetType().GetProperty(nome)?.GetValue(o);

    int Num(Alvo a) { alvos.Add(a); return alvos.Count; }

    void Linha(int nivel, int? numero, string texto)
    {
        if (string.IsNullOrWhiteSpace(texto) && numero == null) return;
        var recuo = new string(' ', 2 * nivel);
        sb.Append(recuo).Append(numero != null ? $"[{numero}] " : "").AppendLine((texto ?? "").Trim().Replace("\n", "\n" + recuo));
    }
}
