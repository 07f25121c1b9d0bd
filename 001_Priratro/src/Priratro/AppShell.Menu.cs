/*
 * Holds the shell's menu state and fills it from Global. PreparaMenu picks the visible flyout
 * items from the user's type, the ModoAluno switch, the institution's Exibe flags and the app
 * configuration. It then sets the header's name and logo and the footer's version. The properties
 * raise OnPropertyChanged, so the header and footer, which are bound to the shell itself, refresh
 * when the values change. The tap handlers open fixed addresses in the system browser.
 */
using Priratro.Models;

namespace Priratro;

public partial class AppShell
{
    private string legendaModoOperacao = "Aplicativo do Aluno";
    private string nomeInstituicao;
    private ImageSource logoInstituicao;
    private string versao;

    /// <summary>
    /// When this is set, a broker is treated as a student. The setter does not rebuild the menu, so
    /// the change shows only on the next PreparaMenu call.
    /// </summary>
    public bool ModoAluno { get; set; }

    public bool PaginaPrincipalCarregada { get; set; }

    public string LegendaModoOperacao { get => legendaModoOperacao; set { legendaModoOperacao = value; OnPropertyChanged(); } }

    public string NomeInstituicao { get => nomeInstituicao; set { nomeInstituicao = value; OnPropertyChanged(); } }

    public ImageSource LogoInstituicao { get => logoInstituicao; set { logoInstituicao = value; OnPropertyChanged(); } }

    public string Versao { get => versao; set { versao = value; OnPropertyChanged(); } }

    /// <summary>
    /// Shows the menu items of the user's type (a broker in the demo mode sees the student's), as the
    /// institution and the app configuration allow, and fills the menu header and footer.
    /// </summary>
    public void PreparaMenu()
    {
        // A missing user gives type 0, which matches no TipoUsuario value. That user gets the
        // student items, and the guardian and mode items stay hidden.
        var tipo = Global.Usuario?.Tipo ?? 0;
        // Without an institution an empty one is used, so the flag reads below need no null
        // checks.
        var inst = Global.Instituicao ?? new Instituicao();
        var conf = Global.Configuracao;
        // Example: a broker (type 4) with ModoAluno false gets the broker items. With ModoAluno
        // true the same user gets the student items, yet ItemModoOperacao stays visible because it
        // tests only the type.
        var corretor = tipo == (int)Login.TipoUsuario.Corretor && !ModoAluno;
        var aluno = !corretor;

        ItemPrincipal.FlyoutItemIsVisible = corretor;
        ItemCarteirinha.FlyoutItemIsVisible = aluno;
        ItemDependentes.FlyoutItemIsVisible = tipo == (int)Login.TipoUsuario.Responsável;
        ItemModoOperacao.FlyoutItemIsVisible = tipo == (int)Login.TipoUsuario.Corretor;
        ItemProducao.FlyoutItemIsVisible = corretor && inst.ExibeProducao;
        ItemCotacao.FlyoutItemIsVisible = corretor;
        ItemManualCorretor.FlyoutItemIsVisible = corretor;
        ItemTutorialInclusao.FlyoutItemIsVisible = corretor;
        ItemTirarFoto.FlyoutItemIsVisible = aluno && inst.ExibeSelfie;
        ItemNotificacoes.FlyoutItemIsVisible = aluno && inst.ExibeNotificacao;
        ItemAvisos.FlyoutItemIsVisible = aluno && inst.ExibeCircular;
        ItemMural.FlyoutItemIsVisible = aluno && inst.ExibeMural;
        ItemCalendario.FlyoutItemIsVisible = aluno && inst.ExibeCalendario;
        ItemNotas.FlyoutItemIsVisible = aluno && inst.ExibeNotas;
        ItemFrequencia.FlyoutItemIsVisible = aluno && inst.ExibeFrequencia;
        ItemMateriais.FlyoutItemIsVisible = aluno && inst.ExibeMaterial;
        ItemVideoteca.FlyoutItemIsVisible = aluno && inst.ExibeVideos;
        ItemTesteOnline.FlyoutItemIsVisible = aluno && inst.ExibeProvas;
        ItemQuestoesEnem.FlyoutItemIsVisible = aluno && inst.ExibeEnem;
        ItemNoticias.FlyoutItemIsVisible = aluno;
        // These items need both the institution flag and the configuration flag. Global.Carregar
        // falls back to DefaultValues, so conf is set after a normal start.
        ItemCantinaSegura.FlyoutItemIsVisible = aluno && inst.ExibeCantinaSegura && conf.ExibeCantinaSegura;
        ItemCoberturas.FlyoutItemIsVisible = aluno && inst.ExibeProtecoes;
        ItemRedeCredenciada.FlyoutItemIsVisible = aluno && inst.ExibeRede;
        ItemDocumentosReembolso.FlyoutItemIsVisible = aluno && inst.ExibeDocumentosReembolso && conf.ExibeDocumentosReembolso;
        ItemBoasVindas.FlyoutItemIsVisible = aluno && inst.ExibeBoasVindas && conf.ExibeBoasVindas;
        ItemSiteInstituicao.FlyoutItemIsVisible = aluno && inst.ExibeSite && !string.IsNullOrEmpty(inst.Site);
        ItemPriratroPresente.FlyoutItemIsVisible = aluno && inst.TemPriratro;

        NomeInstituicao = inst.Nome;
        // The logo is held as Base64 text, and the stream factory decodes it whenever the image
        // loads. A null or empty string gives no logo, and the header then hides the image.
        LogoInstituicao = string.IsNullOrEmpty(inst.Logo) ? null : ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(inst.Logo)));
        Versao = AppInfo.Current.VersionString;
    }

    private async void AbrirInstagram(object sender, TappedEventArgs e)
    {
        await Browser.Default.OpenAsync(new Uri("https://www.instagram.com/priratro"), BrowserLaunchMode.SystemPreferred);
    }

    private async void AbrirFacebook(object sender, TappedEventArgs e)
    {
        await Browser.Default.OpenAsync(new Uri("https://www.facebook.com/priratro"), BrowserLaunchMode.SystemPreferred);
    }

    private async void AbrirSite(object sender, TappedEventArgs e)
    {
        await Browser.Default.OpenAsync(new Uri("https://corretora.example"), BrowserLaunchMode.SystemPreferred);
    }
}
