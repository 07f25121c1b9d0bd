// Stands in for the Android phone's screen: draws the shown page as numbered lines of text, the way its
// renderers would show each view, with what a tap, typing or a choice does on each.
using System.Text;
using MileZa.Controls;
using Xamarin.Forms;

namespace MileZaHost;

sealed class Item
{
    public Action Tocar;
    public Action<string> Digitar;
    public IList<string> Opcoes;
    public Action<int> Escolher;
}

public sealed partial class Telefone
{
    readonly List<(ListView, Cell)> novas = new();
    readonly HashSet<Pickerbox> ligados = new();
    StringBuilder sb;
    List<Item> itens;
    string marca = "";

    string Desenhar(List<Item> lista)
    {
        (sb, itens) = (new StringBuilder(), lista);
        var (b, popups) = Camadas();
        var folha = Folha(b);
        sb.AppendLine($"== {(string.IsNullOrEmpty(folha?.Title) ? folha?.GetType().Name : folha.Title)} ==");
        if (popups.Count > 0) sb.AppendLine("-- popup --");
        var topo = popups.LastOrDefault() ?? folha;
        if (topo != null) foreach (var e in topo.LogicalChildren) Andar(e, "", null);
        lock (linhas) foreach (var l in linhas) sb.AppendLine(l);
        foreach (var d in dialogos) sb.AppendLine($"-- {d.Texto} --").AppendLine($"   answer: {string.Join(" | ", d.Botoes)}");
        return sb.ToString().TrimEnd();
    }

    void Linha(string recuo, string texto, Action tocar = null, Action<string> digitar = null, IList<string> opcoes = null, Action<int> escolher = null)
    {
        itens.Add(new Item { Tocar = tocar, Digitar = digitar, Opcoes = opcoes, Escolher = escolher });
        sb.AppendLine($"{recuo}[{itens.Count}] {marca}{texto?.ReplaceLineEndings(" ")}");
        marca = "";
    }

    void Andar(Element e, string recuo, Action tocarPai)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var tocar = tocarPai;
        // Only the first tap recognizer of a view is fired, and its NumberOfTapsRequired is
        // ignored.
        if (e is View v && v.IsEnabled && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } toque)
            tocar = () => toque.SendTapped(v);
        switch (e)
        {
            case Label l:
                var rotulo = l.Text ?? l.FormattedText?.ToString();
                if (!string.IsNullOrWhiteSpace(rotulo) || tocar != tocarPai) Linha(recuo, rotulo, tocar);
                break;
            case Button b:
                Linha(recuo, $"({b.Text})", b.IsEnabled ? b.SendClicked : null);
                break;
            case ImageButton ib:
                Linha(recuo, "(imagem)", ib.IsEnabled ? ib.SendClicked : null);
                break;
            case InputView c and (Entry or Editor):
                var texto = c is Entry { IsPassword: true } ? new string('*', c.Text?.Length ?? 0) : c.Text;
                Linha(recuo, $"{(c is Entry ? "entry" : "editor")}{Rotulo(c.Placeholder)}: {texto}{(c.IsEnabled ? "" : " (desativado)")}",
                    tocar, c.IsEnabled ? t => Digitar(c, t) : null);
                break;
            case Switch s:
                Linha(recuo, $"switch: {(s.IsToggled ? "ligado" : "desligado")}", s.IsEnabled ? () => s.IsToggled = !s.IsToggled : null);
                break;
            case CheckBox c:
                Linha(recuo, $"checkbox: {(c.IsChecked ? "[x]" : "[ ]")}", c.IsEnabled ? () => c.IsChecked = !c.IsChecked : null);
                break;
            case Picker p:
                Escolha(recuo, p.Title, p.Items, p.SelectedIndex, i => p.SelectedIndex = i);
                break;
            case Pickerbox p:
                if (ligados.Add(p)) p.PropertyChanged += (_, a) => { if (a.PropertyName == Pickerbox._triggleTapProperty.PropertyName) AbrirLista(p.Placeholder, Opcoes(p), i => p.SelectedIndex = i); };
                Escolha(recuo, p.Placeholder, Opcoes(p), p.SelectedIndex, i => p.SelectedIndex = i);
                break;
            case WebView w:
                Linha(recuo, w.Source switch
                {
                    UrlWebViewSource u => $"web: {u.Url}",
                    HtmlWebViewSource h => $"web html: {(h.Html.Length > 80 ? h.Html[..80] + "…" : h.Html)}",
                    _ => "web: (vazio)",
                }, tocar);
                // Links are listed as lines of their own; a page loaded from the web is not read,
                // so only inline HTML and local .html files give links.
                foreach (var link in Links(w)) Linha(recuo + "  ", $"link: {link}", () => Seguir(w, link));
                break;
            case PDFView pdf:
                Linha(recuo, $"pdf: {pdf.Uri} ({(File.Exists(pdf.Uri) ? new FileInfo(pdf.Uri).Length + " bytes" : "arquivo ausente")})", tocar);
                break;
            case Image i:
                Linha(recuo, $"imagem {(i.Source as FileImageSource)?.File ?? (i.Source as UriImageSource)?.Uri?.ToString()}".TrimEnd(), tocar);
                break;
            case ActivityIndicator { IsRunning: true }:
                Linha(recuo, "(carregando…)");
                break;
            case ListView lista:
                // Every row of the list is drawn and counts as shown, with no scrolling, where
                // Android shows only the rows that fit on the screen.
                for (var i = 0; i < lista.TemplatedItems.Count; i++)
                {
                    var (celula, k) = (lista.TemplatedItems[i], i);
                    novas.Add((lista, celula));
                    Action linha = celula.IsEnabled ? () => lista.NotifyRowTapped(k, celula) : null;
                    marca = "- ";
                    if (celula is TextCell t) Linha(recuo, Juntar(t.Text, t.Detail), linha);
                    else if (celula is ViewCell { View: { } vista }) Andar(vista, recuo + "  ", linha);
                    marca = "";
                }
                break;
            default:
                if (tocar != tocarPai)
                {
                    Linha(recuo, "(toque)", tocar);
                    recuo += "  ";
                }
                foreach (var filho in e.LogicalChildren) Andar(filho, recuo, tocar);
                break;
        }
    }

    // The links of the page a web view shows (HTML text or a local file); a tap follows one as the browser engine does.
    static IEnumerable<string> Links(WebView w)
    {
        var html = w.Source switch
        {
            HtmlWebViewSource h => h.Html,
            UrlWebViewSource { Url: { } u } when u.StartsWith("file:") && u.EndsWith(".html") && File.Exists(new Uri(u).LocalPath) => File.ReadAllText(new Uri(u).LocalPath),
            _ => "",
        };
        return System.Text.RegularExpressions.Regex.Matches(html, "href=\"([^\"]+)\"").Select(m => m.Groups[1].Value).Distinct();
    }

    static void Seguir(WebView w, string link)
    {
        var a = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, w.Source, link);
        w.SendNavigating(a);
        if (!a.Cancel) w.Source = new UrlWebViewSource { Url = link };
    }

    static string Rotulo(string texto) => string.IsNullOrEmpty(texto) ? "" : $" \"{texto}\"";

    static IList<string> Opcoes(Pickerbox p) => (p.ItemsSource ?? p.Items).Cast<object>().Select(o => o?.ToString()).ToList();

    void Escolha(string recuo, string titulo, IList<string> opcoes, int indice, Action<int> escolher) =>
        Linha(recuo, $"picker{Rotulo(titulo)}: {(indice >= 0 && indice < opcoes.Count ? opcoes[indice] : "")}  {{{string.Join(" | ", opcoes)}}}",
            () => AbrirLista(titulo, opcoes, escolher), null, opcoes, escolher);
}
