/*
 * Tests of the student and guardian pages. Each test starts from a logged-in session through
 * Ambiente.Iniciar(tipo), reaches a page through the side menu and taps, then checks three things:
 * the screen text, the files left in the data folder, and objects read on the app's UI loop
 * through t.NoLaco. Those objects are the drawn card bitmap, page view models and the grade grid's
 * labels. Dates in the expected text are built from the current year, so they follow the day the
 * tests run. Some tests use Ambiente.ComoProxy or change the server's Dados to cover failure
 * replies and refused users.
 */
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.ViewModels;
using PriratroHost;
using SkiaSharp;
using Xunit;
using static Priratro.Tests.Ambiente;

namespace Priratro.Tests;

/// <summary>Os trabalhos do aluno e do responsável (P9–P19): do menu ao que o usuário vê.</summary>
[Collection("App")]
public class PaginasAlunoTests(Ambiente amb)
{
    /// <summary>
    /// Used by Dia and in expected dates, so date lines track the year the tests run in.
    /// </summary>
    static readonly int Ano = DateTime.Today.Year;

    /// <summary>O começo da linha de um dia do mês, com o dia da semana como o app (pt-BR) o escreve.</summary>
    static string Dia(int mes, int dia) => $"{dia:00} | {new DateTime(Ano, mes, dia).ToString("ddd", new CultureInfo("pt-BR"))} | ";

    /// <summary>A carteirinha desenhada na tela, lida como o aparelho a mostraria.</summary>
    static SKBitmap Cartao(Telefone t) => t.NoLaco(() =>
    {
        // Runs inside NoLaco on the UI loop; the current page must be the card page, or the casts
        // fail.
        var fonte = (StreamImageSource)((CarteirinhaPageViewModel)Shell.Current.CurrentPage.BindingContext).Carteirinha;
        // .Result blocks until the image stream is ready, because the whole lambda must return a
        // bitmap synchronously.
        var s = fonte.Stream(CancellationToken.None).Result;
        // Rewinds so decoding starts at the first byte even if the stream was read before.
        s.Position = 0;
        return SKBitmap.Decode(s);
    });

    /// <summary>
    /// Counts any pixel with a red channel below 0x80 as dark. It scans rows y0 to y1-1 and columns
    /// 24 to 323, so TemTexto(b, 140, 300) checks 160 rows by 300 columns.
    /// </summary>
    static bool TemTexto(SKBitmap b, int y0, int y1) =>
        Enumerable.Range(y0, y1 - y0).Any(y => Enumerable.Range(24, 300).Any(x => b.GetPixel(x, y).Red < 0x80));

    [Fact]
    public void Carteirinha_FrenteVersoENotificacoesPendentes()
    {
        using var t = amb.Iniciar("Aluno");
        var frente = Cartao(t);
        // The front is drawn at 640×400; its pixel colour is checked near the top-right corner and
        // text is looked for in the middle band.
        Assert.Equal((640, 400), (frente.Width, frente.Height));
        Assert.Equal(new SKColor(0xE7, 0x6D, 0x24), frente.GetPixel(620, 10));
        Assert.True(TemTexto(frente, 140, 300));

        // Tapping the card flips it to the back, and the screen then offers to show the front
        // again.
        var tela = Tocar(t, "<imagem>");
        Assert.Contains("ver a frente", tela);
        var verso = Cartao(t);
        Assert.Equal(new SKColor(0xE7, 0x6D, 0x24), verso.GetPixel(320, 380));
        Assert.Equal(SKColors.White, verso.GetPixel(320, 40));

        // A notificação que chegou por push fica em notificacoes_pendentes.json e aparece ao voltar ao cartão.
        Abrir(t, "Mural de Avisos");
        // Written while another page is open, as an arriving push would; returning to the card is
        // what shows it.
        File.WriteAllText(Path.Combine(amb.Dados, "notificacoes_pendentes.json"),
            JsonConvert.SerializeObject(new[] { new Notificacao { Titulo = "Aviso urgente", Mensagem = "Não haverá aula amanhã." } }));
        tela = t.Executar("back");
        Assert.Contains("Dialogo sobre CarteirinhaPage", tela);
        Assert.Contains("Não haverá aula amanhã.", tela);
        Assert.Contains("=== CarteirinhaPage", Tocar(t, "(OK)"));
        // Dismissing the dialog leaves an empty JSON array in the file.
        Assert.Equal("[]", File.ReadAllText(Path.Combine(amb.Dados, "notificacoes_pendentes.json")));
    }

    [Fact]
    public void Dependentes_IncluirEEscolherUm()
    {
        // O responsável como o app antigo o guarda: o login é o CPF digitado, com a máscara.
        using var t = amb.Iniciar("Responsável", d => Gravar(d, "usuario.json", new Usuario
            { Tipo = 3, CodigoInstituicao = "919MF111", Login = "123.456.789-09", Nome = "MARTA DA SILVA", Email = "marta@example.org", Telefone = "(11)91234-5678" }));
        Assert.Matches(@"\[1\] JOÃO DA SILVA \| 133 \| <ícone estrela>", t.Tela());
        Tocar(t, "(Incluir Filho/Dependente)");
        Digitar(t, "Matrícula", "134");
        Digitar(t, "Data de Nascimento", "20/09/2013");
        Digitar(t, "CPF do aluno", "987.654.321-00");
        var tela = Tocar(t, "(Incluir)");
        Assert.Contains("=== DependentesPage", tela);
        Assert.Contains("MARIA DE SOUZA | 134", tela);
        // The new dependent is saved to segurados.json as well as shown in the list.
        Assert.Contains("MARIA DE SOUZA", File.ReadAllText(Path.Combine(amb.Dados, "segurados.json")));

        tela = Tocar(t, "MARIA DE SOUZA");
        Assert.Contains("=== CarteirinhaPage", tela);
        // Read on the UI loop so the current insured is checked right after the tap.
        Assert.Equal("134", t.NoLaco(() => Global.SeguradoCorrente.Matricula));
        Assert.Matches(@"MARIA DE SOUZA \| 134 \| <ícone estrela>", t.Executar("back"));
    }

    [Fact]
    public void IncluirDependente_ErrosDosCamposEDoServidor()
    {
        using var t = amb.Iniciar("Responsável");
        Tocar(t, "(Incluir Filho/Dependente)");
        var tela = Tocar(t, "(Incluir)");
        Assert.Contains("entry \"Matrícula\":\nObrigatório", tela);
        // The duplicate check runs while typing, before Incluir is tapped.
        Assert.Contains("Já adicionada", Digitar(t, "Matrícula", "133"));
        Digitar(t, "Matrícula", "135");
        Digitar(t, "Data de Nascimento", "03/02/2011");
        tela = Tocar(t, "(Incluir)");
        Assert.Contains("Dialogo sobre IncluirDependentePage", tela);
        Assert.Contains("Matrícula não encontrada.", tela);

        // A reply that is not JSON: the page's own message.
        Tocar(t, "(OK)");
        // A non-JSON 502 body gets this page's own wording rather than the generic message the
        // login page shows.
        ComoProxy(t, "/dependentes", PaginaDoProxy, () => Tocar(t, "(Incluir)"), "===\nOcorreu um erro inesperado tentando incluir o dependente.");
    }

    [Fact]
    public void Selfie_TiraEnviaENaoPermiteOutra()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "'Selfie' do Aluno");
        Assert.Contains("câmera: Câmera traseira", tela);
        tela = Tocar(t, "(Foto)");
        Assert.Contains("<imagem>", tela);
        // The photo must be in the view model before sending, so the retry below can send without
        // taking another picture.
        var foto = t.NoLaco(() => (Shell.Current.CurrentPage.BindingContext as TirarFotoPageViewModel).Imagem);
        Assert.NotNull(foto);
        // After the failed send the page stays open, and tapping Enviar again succeeds with the
        // same photo.
        ComoProxy(t, "/enviarfoto", PaginaDoProxy, () => Tocar(t, "(Enviar)"), "===\nOcorreu um erro inesperado:");
        tela = Tocar(t, "(Enviar)");
        Assert.Contains("Sua foto foi enviada.", tela);
        Assert.Contains("=== CarteirinhaPage", Tocar(t, "(OK)"));

        tela = Abrir(t, "'Selfie' do Aluno");
        // Once sent, the selfie page refuses a second photo.
        Assert.Contains("Não é possível enviar a foto. A foto já foi enviada", tela);
    }

    [Fact]
    public void Avisos_AbreCadaUmNoSeuVisualizador()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Comunicados & Circulares");
        Assert.Contains($"Cardápio de dezembro | 12/12/{Ano} 08:00", tela);
        Assert.DoesNotContain("Passeio ao museu", tela);
        // Circulars open by kind: a PDF downloaded under data/ opens in PdfPage, others as web
        // text or as an image.
        Assert.Matches(@"=== PdfPage: Reunião de pais ===\npdf: .*aviso_circular_00001.pdf \(\d+ bytes, 1 páginas\)", Tocar(t, "Reunião de pais"));
        t.Executar("back");
        Assert.Contains("web: Festa de fim de ano", Tocar(t, "Festa de fim de ano"));
        t.Executar("back");
        Assert.Contains("=== ImagemPage: Cardápio de dezembro ===\nweb: <imagem>", Tocar(t, "Cardápio de dezembro"));
        // The image circular is also kept as a file in data/.
        Assert.True(File.Exists(Path.Combine(amb.Dados, "aviso_circular_00003.jpg")));
    }

    [Fact]
    public void Materiais_ListaEAbre()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Materiais Complementares");
        Assert.Contains($"Mapa do Brasil | 17/11/{Ano} 14:00", tela);
        Assert.DoesNotContain("Células", tela);
        Assert.Contains("web: Resumo de História O Brasil Colônia", Tocar(t, "Resumo de História"));
    }

    [Fact]
    public void Mural_MostraAsMensagens()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Mural de Avisos");
        Assert.Contains("Recuperação | As provas de recuperação serão de 14 a 16/12.", tela);
    }

    [Fact]
    public void Notificacoes_AbreUma()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Notificações");
        Assert.Contains($"Frequência registrada | 16/12/{Ano} 07:01", tela);
        tela = Tocar(t, "Frequência registrada");
        Assert.Contains("Dialogo sobre NotificacoesPage", tela);
        Assert.Contains("João chegou à escola às 07:01.", tela);
    }

    /// <summary>
    /// Picks the grade grid's cell labels by their binding context's type name containing "Anon",
    /// leaving out the page's other labels.
    /// </summary>
    static List<Label> Celulas(Telefone t) => t.NoLaco(() =>
        Shell.Current.CurrentPage.GetVisualTreeDescendants().OfType<Label>().Where(l => l.BindingContext?.GetType().Name.Contains("Anon") == true).ToList());

    [Fact]
    public void Notas_GradeComCabecalhoEmNegrito()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Notas");
        Assert.Contains("Disciplinas\n1º Bimestre", tela);
        // Subject name and grades appear in row order on consecutive screen lines, with a comma as
        // the decimal separator.
        Assert.Contains("Matemática\n8,5\n7,0", tela);
        var celulas = Celulas(t);
        var cabecalho = celulas.First(l => l.Text == "1º Bimestre");
        Assert.Equal((FontAttributes.Bold, TextAlignment.Center), (cabecalho.FontAttributes, cabecalho.HorizontalTextAlignment));
        var nota = celulas.First(l => l.Text == "8,5");
        // The first bimester's grade sits in grid column 1; column 0 holds the subject name.
        Assert.Equal((FontAttributes.None, TextAlignment.Center, 1), (nota.FontAttributes, nota.HorizontalTextAlignment, Grid.GetColumn(nota)));
        Assert.Equal(TextAlignment.Start, celulas.First(l => l.Text == "Matemática").HorizontalTextAlignment);
    }

    [Fact]
    public void Frequencia_PorMes()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Frequência");
        var picker = Num(tela, "picker");
        tela = t.Executar($"pick {picker} Janeiro");
        Assert.Contains($"- {Dia(1, 2)}Presente | 07:00\n- {Dia(1, 3)}Falta\n", tela);
        // A 7-day range from 4 January always holds one Saturday; for example, if the 4th is a
        // Thursday, the 6th is picked.
        var sabado = Enumerable.Range(4, 7).First(d => new DateTime(Ano, 1, d).DayOfWeek == DayOfWeek.Saturday);
        Assert.Contains($"- {Dia(1, sabado)}Sábado", tela);
        // The month's attendance is saved as frequencia_<month>_<year>.json, which SemServidor
        // below relies on.
        Assert.True(File.Exists(Path.Combine(amb.Dados, $"frequencia_1_{Ano}.json")));
    }

    [Fact]
    public void Calendario_LembreteSalvoEditadoEExcluido()
    {
        using var t = amb.Iniciar("Aluno");
        Abrir(t, "Calendário & Agenda");
        var tela = t.Executar($"pick {Num(t.Tela(), "picker")} Dezembro");
        Tocar(t, Dia(12, 18) + "Confraternização");
        tela = Tocar(t, "<ícone lápis>");
        // A day without a reminder opens the popup with no Excluir button.
        Assert.Contains($"PaginaPopup sobre CalendarioPage ===\n18/12/{Ano}", tela);
        Assert.DoesNotContain("(Excluir)", tela);
        Digitar(t, "Lembrete", "Levar bolo");
        tela = Tocar(t, "(Salvar)");
        Assert.Contains(Dia(12, 18) + "Confraternização\nLevar bolo", tela);
        var arquivo = Path.Combine(amb.Dados, "calendario_pessoal.json");
        Assert.Contains("Levar bolo", File.ReadAllText(arquivo));

        Tocar(t, "<ícone lápis>");
        Digitar(t, "Lembrete", "Levar suco");
        // Editing replaces the text of the same reminder instead of adding a second one.
        Assert.Contains("Confraternização\nLevar suco", Tocar(t, "(Salvar)"));
        Tocar(t, "<ícone lápis>");
        tela = Tocar(t, "(Excluir)");
        Assert.DoesNotContain("Levar", tela);
        // Deleting the only reminder leaves an empty JSON array in the file.
        Assert.Equal("[]", File.ReadAllText(arquivo));
    }

    /// <summary>Com o servidor recusando o aluno, notas e frequência vêm da última cópia salva e o download falha com mensagem.</summary>
    [Fact]
    public void SemServidor_NotasEFrequenciaDaCopiaEAvisoComMensagem()
    {
        using var t = amb.Iniciar("Aluno");
        // These visits save local copies of grades, January attendance and circulars before the
        // server starts refusing.
        Abrir(t, "Notas");
        Abrir(t, "Frequência");
        t.Executar($"pick {Num(t.Tela(), "picker")} Janeiro");
        Abrir(t, "Comunicados & Circulares");
        // Changes the server's in-memory data directly; the finally makes the student active again
        // for the tests that follow in this collection.
        var aluno = amb.DadosDoServidor.Segurados.First(s => s.CodigoInstituicao == "919MF111" && s.Matricula == "133");
        aluno.Ativo = false;
        try
        {
            Assert.Contains("Matemática\n8,5\n7,0", Abrir(t, "Notas"));
            Abrir(t, "Frequência");
            Assert.Contains($"- {Dia(1, 2)}Presente | 07:00", t.Executar($"pick {Num(t.Tela(), "picker")} Janeiro"));
            Assert.Contains("Cardápio de dezembro", Abrir(t, "Comunicados & Circulares"));
            var tela = Tocar(t, "Reunião de pais");
            // The list comes from the saved copy, but the PDF was never downloaded, so opening it
            // fails with a message.
            Assert.Contains("Infelizmente não foi possível baixar este conteúdo", tela);
        }
        finally { aluno.Ativo = true; }
    }
}
