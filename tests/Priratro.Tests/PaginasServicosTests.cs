/*
 * Drives the app through a session from Ambiente the way a user would. Each test starts a session
 * for a profile ("Aluno" or "Corretor"), opens a menu item with Abrir, and taps controls by their
 * visible text with Tocar. It then asserts on the screen text those calls return. Failures are
 * injected through the static Falhar and CorpoDaFalha values and through the server data in
 * amb.DadosDoServidor. The tests here that change these restore them in a finally block, because
 * the "App" collection shares one environment and the assembly runs its tests one at a time.
 */
using Xunit;
using static Priratro.Tests.Ambiente;

namespace Priratro.Tests;

/// <summary>Os serviços do menu (P20–P31, P33–P36): cada um aberto pelo menu do app, como o usuário o abre.</summary>
[Collection("App")]
public class PaginasServicosTests(Ambiente amb)
{
    /// <summary>
    /// The video list shows dates in the current year, so the expected text is built from the clock
    /// rather than from a fixed year.
    /// </summary>
    static readonly int Ano = DateTime.Today.Year;

    [Fact]
    public void QuestoesDoEnem_FiltraPorAnoEAreaEPercorreAsQuestoes()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Questões do Enem");
        Assert.Contains("picker \"Ano\":  {2023 | 2022}", tela);
        // Tapping Exibir before choosing anything yields "Obrigatório" twice: splitting on the
        // word gives three pieces, and three minus one leaves two errors, one for Ano and one for
        // Área.
        Assert.Equal(2, Tocar(t, "(Exibir)").Split("Obrigatório").Length - 1);

        // The pick command addresses a picker by the number that Num reads beside its label in the
        // screen text.
        t.Executar($"pick {Num(tela, "picker \"Ano\"")} 2023");
        t.Executar($"pick {Num(tela, "picker \"Área")} Matemática");
        tela = Tocar(t, "(Exibir)");
        Assert.Contains("=== QuestaoEnemPage", tela);
        Assert.Contains("Matemática e suas tecnologias\nAno da Questão\n2023\nNúmero da Questão\n136", tela);
        Assert.Contains("Alternativa C\n- CORRETA\nweb: 7", tela);
        Assert.Contains("1 de 2", tela);

        // Question 136 is "1 de 2" and 137 is "2 de 2". Tapping Próxima again on the last one
        // still shows "2 de 2", so navigation stops at the end instead of wrapping, and Anterior
        // goes back to "1 de 2".
        tela = Tocar(t, "(Próxima)");
        Assert.Contains("137", tela);
        Assert.Contains("A área de um quadrado", tela);
        Assert.Contains("2 de 2", Tocar(t, "(Próxima)"));
        Assert.Contains("1 de 2", Tocar(t, "(Anterior)"));
    }

    [Fact]
    public void TestesOnline_MenuAvisaDaAvaliacaoPrevia()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Testes Online");
        // Instead of opening a test page, the menu item shows a warning over CarteirinhaPage, and
        // OK leaves the user there.
        Assert.Contains("=== Dialogo sobre CarteirinhaPage", tela);
        Assert.Contains("requer uma avaliação prévia da TI", tela);
        Assert.Contains("=== CarteirinhaPage", Tocar(t, "(OK)"));
    }

    [Fact]
    public void VideotecaENoticias_AbremOItemTocado()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Videoteca");
        Assert.Contains($"Brasil Colônia | 10/11/{Ano} 14:00", tela);
        Assert.DoesNotContain("Células", tela);
        tela = Tocar(t, "Aula de Funções");
        Assert.Contains("=== VideoPage: Aula de Funções", tela);
        Assert.Contains("web: <vídeo https://www.youtube.com/embed/aulafuncoes>", tela);
        // The close icon on a video returns to the list, not to the menu.
        Assert.Contains("=== VideotecaPage", Tocar(t, "<ícone fechar>"));

        tela = Abrir(t, "Notícias Educacionais");
        Assert.Contains("<imagem_boleteen.png> | Como montar um cronograma de estudos", tela);
        tela = Tocar(t, "Como montar um cronograma");
        Assert.Contains("=== NoticiaPage", tela);
        Assert.Contains("web: Cronograma de estudos Reserve horários fixos para cada matéria.", tela);
    }

    [Fact]
    public void CantinaSegura_LinkExternoSoAbreNoNavegadorAposConfirmar()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Cantina Segura");
        Assert.Contains("Saldo: R$ 42,50", tela);
        // An external link first asks for confirmation. Answering Não must not reach the browser,
        // while Sim opens it and leaves the page and its balance on screen.
        Assert.Contains("Não", Tocar(t, "link: https://example.org/cantina"));
        Assert.DoesNotContain("[browser]", Tocar(t, "(Não)"));
        Tocar(t, "link: https://example.org/cantina");
        tela = Tocar(t, "(Sim)");
        Assert.Contains("[browser] https://example.org/cantina", tela);
        Assert.Contains("Saldo: R$ 42,50", tela);
    }

    [Fact]
    public void CoberturasEBoasVindas_MostramOConteudoDoSeguro()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Coberturas");
        Assert.Contains("web: Coberturas do seguro escolar Morte acidental: R$ 20.000,00", tela);
        // The content is checked against today's date in dd/MM/yy form and must also be saved as
        // coberturas.html in the data folder.
        Assert.Contains($"Atualizado em {DateTime.Now:dd/MM/yy}", tela);
        Assert.True(File.Exists(Path.Combine(amb.Dados, "coberturas.html")));

        tela = Abrir(t, "Boas-vindas ao Priratro");
        Assert.Contains($"pdf: {Path.Combine(amb.Dados, "boas_vindas.pdf")}", tela);
        Assert.Contains("1 páginas", tela);
    }

    [Fact]
    public void RedeCredenciada_EstadoCidadeCredenciadosEDetalhe()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Rede Credenciada");
        Assert.Contains("picker \"Estado\":  {Rio de Janeiro | São Paulo}", tela);
        // Cidade stays empty until an Estado is chosen. Choosing São Paulo then offers two cities,
        // and choosing the city lists only that city's providers, so the Campinas one is absent.
        Assert.Contains("picker \"Cidade\":  {}", tela);
        tela = t.Executar($"pick {Num(tela, "picker \"Estado\"")} São Paulo");
        Assert.Contains("picker \"Cidade\":  {Campinas | São Paulo}", tela);
        tela = t.Executar($"pick {Num(tela, "picker \"Cidade\"")} São Paulo");
        Assert.Contains("Clínica Bem Estar | Clínica", tela);
        Assert.Contains("Hospital Central Paulista | Hospital", tela);
        Assert.DoesNotContain("Pronto-Socorro Campinas", tela);
        tela = Tocar(t, "Hospital Central Paulista");
        Assert.Contains("Hospital Central Paulista\nHospital - São Paulo/SP", tela);

        // Replies that are not JSON: the page's own message, and nothing of the earlier search left.
        Tocar(t, "(OK)");
        (Falhar, CorpoDaFalha) = ("/credenciados", PaginaDoProxy);
        // Every request whose path matches "/credenciados" now gets the proxy page instead of
        // JSON. The finally block clears both values even when an assertion fails, because later
        // tests share them.
        try
        {
            // t.Tela() is used because tela still holds the provider detail from before OK was
            // tapped.
            tela = t.Executar($"pick {Num(t.Tela(), "picker \"Cidade\"")} Campinas");
            Assert.Contains("===\nOcorreu um erro inesperado tentando acessar o servidor.", tela);
            tela = Tocar(t, "(OK)");
            // After a failed reload, the results of the earlier search must be gone rather than
            // left stale.
            Assert.DoesNotContain("Hospital Central Paulista", tela);
            tela = t.Executar($"pick {Num(tela, "picker \"Estado\"")} Rio de Janeiro");
            Assert.Contains("===\nOcorreu um erro inesperado tentando acessar o servidor.", tela);
            tela = Tocar(t, "(OK)");
            // A failed Estado change keeps the city list from the last successful load and removes
            // the "Aguarde" indicator.
            Assert.Contains("picker \"Cidade\":  {Campinas | São Paulo}", tela);
            Assert.DoesNotContain("Aguarde", tela);
        }
        finally { (Falhar, CorpoDaFalha) = (null, null); }
    }

    [Fact]
    public void DocumentosParaReembolso_BaixaOArquivoEEntregaAoAparelho()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Documentos para Reembolso");
        Assert.Contains("Declaração médica (modelo)", tela);
        tela = Tocar(t, "Formulário de solicitação de reembolso");
        // The download lands in the session folder's Downloads directory, is handed to the
        // launcher, and must be a real PDF, as its "%PDF" header shows.
        var arquivo = Path.Combine(amb.Pasta, "Downloads", "formulario_reembolso.pdf");
        Assert.Contains($"[launcher] {arquivo}", tela);
        Assert.StartsWith("%PDF", File.ReadAllText(arquivo));
    }

    [Fact]
    public void Sites_AbremNoNavegadorSoAposConfirmar_ORodapeAbreDireto()
    {
        using var t = amb.Iniciar("Aluno");
        var tela = Abrir(t, "Site da Instituição");
        Assert.Contains("aberto o site da instituição", tela);
        // Site items ask before opening: Sim on the institution site opens its address, and Não on
        // Priratro Presente opens nothing.
        Assert.Contains("[browser] https://example.org/colegio", Tocar(t, "(Sim)"));
        Assert.Contains("site do Priratro", Abrir(t, "Priratro Presente"));
        Assert.DoesNotContain("[browser]", Tocar(t, "(Não)"));
        Assert.Contains("site do Priratro", Abrir(t, "Site Priratro"));
        Assert.Contains("[browser] https://corretora.example/", Tocar(t, "(Sim)"));

        // In contrast, the footer icons in the menu open the browser directly, without a dialog.
        t.Executar("menu");
        Assert.Contains("[browser] https://www.instagram.com/priratro", Tocar(t, "<ícone instagram>"));
        Assert.Contains("[browser] https://www.facebook.com/priratro", Tocar(t, "<ícone facebook>"));
        Assert.Contains("[browser] https://corretora.example/", Tocar(t, "<ícone globo>"));
    }

    [Fact]
    public void Corretor_ProducaoCotacaoManualETutorial()
    {
        using var t = amb.Iniciar("Corretor");
        // The expected code parameter is the Base64 of the UTF-8 bytes of "100200", and it appears
        // in both the Produção and the Cotação addresses.
        var codigo = Convert.ToBase64String("100200"u8.ToArray());
        Assert.Contains($"web: https://www.corretora-portal.example/site/corretor/producaoapp?codigo={codigo}", Abrir(t, "Produção"));
        Assert.Contains($"web: https://www.corretora-portal.example/site/corretor/cotacaoapp?codigo={codigo}", Abrir(t, "Cotação"));
        var tela = Abrir(t, "Manual do Corretor");
        Assert.Contains($"pdf: {Path.Combine(amb.Dados, "manual_corretor.pdf")}", tela);
        tela = Abrir(t, "Tutorial de Inclusão");
        Assert.Contains("=== TutorialInclusaoPage: Tutorial de Inclusão", tela);
        Assert.Contains($"pdf: {Path.Combine(amb.Dados, "tutorial_inclusao.pdf")}", tela);
    }

    /// <summary>Um proxy responde com uma página que não é JSON: cada página mostra a sua mensagem de falha e tira o "Aguarde".</summary>
    [Fact]
    public void RespostaQueNaoEJson_MostraAMensagemDaPagina()
    {
        using var t = amb.Iniciar("Aluno");
        // Each row gives the server path to break, the menu item that reaches it and the end of
        // the page's own failure message. ComoProxy runs one row at a time on the same session.
        foreach (var (caminho, item, mensagem) in new[] {
            ("/credenciados/estados", "Rede Credenciada", "tentando acessar o servidor."),
            ("/enem/anos", "Questões do Enem", "tentando acessar o servidor."),
            ("/documentosreembolso", "Documentos para Reembolso", "tentando baixar o documento.") })
            ComoProxy(t, caminho, PaginaDoProxy, () => Abrir(t, item), "===\nOcorreu um erro inesperado " + mensagem);
    }

    /// <summary>O servidor recusa (404 com Details) ou falha (500 com ExceptionMessage): a página mostra a mensagem no diálogo.</summary>
    [Fact]
    public void ErrosDoServidor_ViramMensagemNoDialogo_CantinaUsaACopiaDoApp()
    {
        using var t = amb.Iniciar("Aluno");
        // The test changes the shared server data directly: it removes the institution, makes
        // "/enem/disciplinas" fail and clears the student's Cantina Segura content. The finally
        // block puts each of these back, reinserting the institution at the head of the list.
        var d = amb.DadosDoServidor;
        var inst = d.Instituicao("919MF111");
        var aluno = d.Segurado("919MF111", "133");
        var cantina = aluno.CantinaSegura;
        try
        {
            d.Instituicoes.Remove(inst);
            Falhar = "/enem/disciplinas";
            aluno.CantinaSegura = null;

            var tela = Abrir(t, "Rede Credenciada");
            Assert.Contains("=== Dialogo sobre RedeCredenciadaPage ===\nInstituição não encontrada.", tela);
            // Once the "not found" dialog is dismissed, the Estado picker is left empty.
            Assert.Contains("picker \"Estado\":  {}", Tocar(t, "(OK)"));

            tela = Abrir(t, "Questões do Enem");
            // The failure only shows after both Ano and Área are chosen, which suggests the
            // disciplines are requested at that point.
            t.Executar($"pick {Num(tela, "picker \"Ano\"")} 2023");
            tela = t.Executar($"pick {Num(tela, "picker \"Área")} Matemática");
            Assert.Contains("=== Dialogo sobre QuestoesEnemPage ===\nOcorreu um erro inesperado: Falha forçada no servidor.", tela);
            Tocar(t, "(OK)");

            // With no Cantina content on the server, the page shows its own message and writes no
            // cantina_segura.html.
            Assert.Contains("Não foi possível consultar a Cantina Segura agora.", Abrir(t, "Cantina Segura"));
            Assert.False(File.Exists(Path.Combine(amb.Dados, "cantina_segura.html")));
        }
        finally
        {
            d.Instituicoes.Insert(0, inst);
            Falhar = null;
            aluno.CantinaSegura = cantina;
        }
    }
}
