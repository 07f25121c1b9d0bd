/*
 * Each test here logs in the seed student through the fixture and moves past the advert. It then
 * opens one side-menu page by finding the item's number in the "menu" listing, not in the page
 * behind it. From there it drives the page with commands and checks the screen text, the rows in
 * Database.Connection and, for test answers, what the server's Dados recorded. FalhaAoCarregar
 * ends several tests: it corrupts the section's stored rows and reopens the page to check the
 * failure path. Expected dates are built from Ano, so they follow the current year.
 */
using System.Text.RegularExpressions;
using MileZa.Models;
using MileZaHost;
using Xunit;
using static MileZa.Tests.Ambiente;

namespace MileZa.Tests;

// The side menu's pages (M11–M19, M23), each run as the seed student uses it after logging in.
[Collection(Colecao.Nome)]
public class PaginasTests(Ambiente a)
{
    /// <summary>
    /// Read once when the class loads. It builds shown dates such as 10/12/{Ano} and Agenda keys
    /// such as {Ano}-12-10.
    /// </summary>
    static readonly int Ano = DateTime.Today.Year;

    // The seed student logged in, past the advert, with the side menu's page `item` open.
    Telefone Abrir(string item, out string tela)
    {
        var t = a.Entrar(Usuario.Tipos.Aluno);
        t.Executar($"tap {Numero(t.Tela(), "(Avançar)")}");
        // The menu listing is passed as the screen to search, so the item is found among the side
        // menu's lines.
        tela = Tocar(t, item, t.Executar("menu"));
        return t;
    }

    /// <summary>
    /// With tela null the current screen is read. 'depois' narrows the search to lines after that
    /// text.
    /// </summary>
    static string Tocar(Telefone t, string texto, string tela = null, string depois = null) =>
        t.Executar($"tap {Numero(tela ?? t.Tela(), texto, depois)}");

    // Every stored row of T changed (a date the page cannot read), then the side menu's page `item`
    // opened again: the waiting popup closes and the page says it could not update.
    static void FalhaAoCarregar<T>(Telefone t, string item, Action<T> mudar) where T : new()
    {
        // Update writes each changed row back by its primary key.
        foreach (var linha in Database.Connection.Table<T>().ToList()) { mudar(linha); Database.Connection.Update(linha); }
        // The page is opened from the menu again, so it reads the corrupted rows while refreshing.
        var tela = Tocar(t, item, t.Executar("menu"));
        Assert.DoesNotContain("-- popup --", tela);
        Assert.Contains("[toast] Não foi possível atualizar o conteúdo", tela);
    }

    [Fact]
    public void Calendario_mostra_eventos_do_mes_e_edita_anotacao()
    {
        using var t = Abrir("Calendário", out var tela);
        tela = t.Executar($"pick {Numero(tela, "picker")} Dezembro");
        Assert.Contains("Confraternização", tela);
        // Taps the "- 10" day of December, then the image button on that screen, which opens the
        // day's note editor.
        tela = Tocar(t, "(imagem)", Tocar(t, "- 10", tela));
        Assert.Contains($"10/12/{Ano}", tela);
        tela = t.Executar($"type {Numero(tela, "editor")} Prova de física");
        // The switch is turned on before saving, and it is stored as AvisarVespera on the row
        // keyed by that day.
        tela = Tocar(t, "(Salvar)", t.Executar($"tap {Numero(tela, "switch")}"));
        Assert.Contains("Prova de física", tela);
        Assert.True(Database.Connection.Find<Agenda>($"{Ano}-12-10").AvisarVespera);

        // An emptied note, once saved, deletes the day's row instead of storing empty text.
        tela = t.Executar($"type {Numero(Tocar(t, "(imagem)", tela), "editor")} ");
        Assert.DoesNotContain("Prova de física", Tocar(t, "(Salvar)", tela));
        Assert.Null(Database.Connection.Find<Agenda>($"{Ano}-12-10"));
    }

    [Fact]
    public void Notificacoes_busca_as_suas_e_abre_uma()
    {
        using var t = a.Entrar(Usuario.Tipos.Aluno);
        // Quieto lets the sync started by the login finish first, so it cannot write notifications
        // back after they are deleted. ResetDatas for that section makes the page fetch them from
        // the server again, which the "Nota lançada" check shows.
        a.Quieto();
        Database.Connection.DeleteAll<Notificacao>();
        UpdateData.Instance.ResetDatas(UpdateData.Elementos.Notificacoes);
        t.Executar($"tap {Numero(t.Tela(), "(Avançar)")}");
        var tela = Tocar(t, "Notificações", t.Executar("menu"));
        Assert.Contains("Nota lançada", tela);
        tela = Tocar(t, "Frequência registrada", tela);
        Assert.Contains("-- Frequência registrada: João chegou à escola às 07:01. --", tela);
        t.Executar("answer Fechar");
        // The notification keyed 1 is expected to be the one just opened. Opening it clears its
        // Novo flag.
        Assert.False(Database.Connection.Find<Notificacao>(1).Novo);
        FalhaAoCarregar<Notificacao>(t, "Notificações", n => n.Data = "ontem");
    }

    [Fact]
    public void Notas_em_grade_por_avaliacao()
    {
        using var t = Abrir("Notas", out var tela);
        Assert.Contains("JOÃO DA SILVA", tela);
        Assert.Contains("4º BIMESTRE", tela);
        Assert.Contains("8,5", tela);
        var menu = t.Executar("menu");
        // Once the grades have been seen, the menu stops showing a new-count for Notas.
        Assert.DoesNotContain("Notas:", menu);
        Tocar(t, "Videoteca", menu);
        // Going to Videoteca and back must not repeat the grid: the subject appears exactly once.
        Assert.Single(Regex.Matches(t.Executar("back"), "MATEMÁTICA"));
    }

    [Fact]
    public void Frequencia_por_mes()
    {
        using var t = Abrir("Frequência", out var tela);
        // The picker starts on the current month. Its pt-BR name (for example "outubro") is
        // compared ignoring case.
        Assert.Contains(new DateTime(Ano, DateTime.Today.Month, 1).ToString("MMMM", new System.Globalization.CultureInfo("pt-BR")), tela, StringComparison.OrdinalIgnoreCase);
        tela = t.Executar($"pick {Numero(tela, "picker")} Janeiro");
        Assert.Contains("Faltou", tela);
        Assert.Contains("07:00", tela);
        Assert.DoesNotContain("Atrasado", tela);
    }

    [Fact]
    public void Materiais_baixa_e_abre_pdf_ou_pagina()
    {
        using var t = Abrir("Materiais", out var tela);
        tela = Tocar(t, "Lista de exercícios", tela);
        Assert.Contains("deseja fazê-lo agora", tela);
        // Sim downloads the file into the app's arquivos folder. The PDF viewer line shows its
        // path and size in bytes.
        Assert.Matches(@"pdf: \S+arquivos/material_00001\.pdf \(735 bytes\)", t.Executar("answer Sim"));
        Tocar(t, "Mapa do Brasil", t.Executar("back"));
        Assert.Contains("web: file://", t.Executar("answer Sim"));
        // After the download, tapping the same material opens the stored PDF.
        Assert.Contains("material_00001.pdf", Tocar(t, "Lista de exercícios", t.Executar("back")));
        FalhaAoCarregar<Material>(t, "Materiais", m => m.Data = "ontem");
    }

    [Fact]
    public void Conteudo_pergunta_antes_de_abrir_link_externo()
    {
        using var t = Abrir("Materiais", out var tela);
        Tocar(t, "Resumo de História", tela);
        tela = t.Executar("answer Sim");
        Assert.Contains("material_00002.html", tela);
        // Links inside downloaded HTML content are external. "Não" keeps the browser closed;
        // tapping again and answering "Sim" opens it.
        tela = Tocar(t, "link: https://example.org/historia", tela);
        Assert.Contains("Deseja continuar?", tela);
        Assert.DoesNotContain("[browser]", t.Executar("answer Não"));
        Tocar(t, "link:");
        Assert.Contains("[browser] https://example.org/historia", t.Executar("answer Sim"));
        // The institution's site opens in the in-app web view, not in the browser.
        Assert.Contains("web: https://example.org/colegio", Tocar(t, "Site da Instituição", t.Executar("menu")));
    }

    [Fact]
    public void Videos_toca_pelo_youtube()
    {
        using var t = Abrir("Videoteca", out var tela);
        // A video opens its YouTube embed address in the in-app web view.
        Assert.Contains("web: https://www.youtube.com/embed/aulafuncoes", Tocar(t, "Aula de Funções", tela));
        FalhaAoCarregar<Video>(t, "Videoteca", v => v.Data = "ontem");
    }

    [Fact]
    public void Provas_verifica_prazo_inicia_e_envia_respostas()
    {
        using var t = Abrir("Testes Online", out var tela);
        // The history test's deadline is in the past, so opening it only shows when it closed.
        // "answer Fechar" dismisses that message.
        Assert.Contains($"O prazo para responder este teste terminou em 05/10/{Ano - 1}", Tocar(t, "Simulado de História", tela));
        tela = Tocar(t, "Simulado de Matemática", t.Executar("answer Fechar"));
        Assert.Contains("Deseja iniciá-lo agora?", tela);
        tela = t.Executar("answer Sim");
        Assert.Contains("Qual é a área de um retângulo de 3 cm por 5 cm?", tela);
        tela = Tocar(t, "(C)", tela);
        Assert.Contains("Sua resposta: C", tela);
        Tocar(t, "(Enviar Respostas)", tela);
        // Sending asks for confirmation first. "Sim" sends and shows the success alert, and "Ok"
        // returns to the list.
        Assert.Contains("Respostas enviadas com sucesso.", t.Executar("answer Sim"));
        Assert.Contains("- Simulado de Matemática", t.Executar("answer Ok"));
        // Dados keeps every submission across tests in the shared fixture, so Last takes the
        // newest one for the seed student's login 133.
        Assert.Equal(["C"], a.Dados.RespostasProva.Last(r => r.Login == "133").Respostas);
        // The test row keyed 4 gets a finish date stored once its answers are sent.
        Assert.NotNull(Database.Connection.Find<Prova>(4).DataTermino);
        FalhaAoCarregar<Prova>(t, "Testes Online", p => p.DataLimite = "ontem");
    }

    [Fact]
    public void Credenciados_estado_cidade_e_detalhe()
    {
        using var t = Abrir("Rede Credenciada", out var tela);
        tela = t.Executar($"pick {Numero(tela, "picker")} SP");
        // The city picker is found after the "Cidade" line. Picking São Paulo removes other
        // cities' entries such as Campinas.
        tela = t.Executar($"pick {Numero(tela, "picker", "Cidade")} São Paulo");
        Assert.DoesNotContain("Campinas/SP", tela);
        Assert.Contains("-- Clínica Bem Estar\nClínica\n Moema - São Paulo/SP --", Tocar(t, "Clínica Bem Estar", tela));
    }

    [Fact]
    public void Enem_filtra_e_percorre_questoes()
    {
        using var t = Abrir("Questões Enem", out var tela);
        // Without a year, Exibir only shows the validation message.
        Assert.Contains("Selecione um 'Ano'.", Tocar(t, "(Exibir)", tela));
        tela = t.Executar($"pick {Numero(tela, "picker")} 2023");
        tela = t.Executar($"pick {Numero(tela, "picker", "Área")} Matemática e suas tecnologias");
        tela = Tocar(t, "(Exibir)", tela);
        Assert.Contains("Questão 136", tela);
        // "1 de 2" is the position among the filtered questions. The answer stays hidden until Ver
        // Resposta is tapped.
        Assert.Contains("1 de 2", tela);
        tela = Tocar(t, "(Próxima)", tela);
        Assert.Contains("Questão 137", tela);
        Assert.DoesNotContain("Resposta:", tela);
        Assert.Matches("Resposta: [A-E]", Tocar(t, "(Ver Resposta)", tela));
    }

    // Without the server the pages keep what is stored and say the refresh failed; a download fails with an alert.
    [Fact]
    public void Sem_servidor_mantem_o_guardado_e_avisa()
    {
        using var t = a.Entrar(Usuario.Tipos.Aluno);
        var soap = Environment.GetEnvironmentVariable("MILEZA_SOAP");
        // Waiting first keeps a sync already in flight from finishing against the working server.
        // The address then points at port 9 on loopback, where these checks expect the connection
        // to fail.
        a.Quieto();
        Environment.SetEnvironmentVariable("MILEZA_SOAP", "http://127.0.0.1:9/aplicativo/v2/aplicativo.asmx");
        try
        {
            // With no section arguments, every section is reset, so each page tries to refresh
            // when opened.
            UpdateData.Instance.ResetDatas();
            t.Executar($"tap {Numero(t.Tela(), "(Avançar)")}");
            var tela = Tocar(t, "Notas", t.Executar("menu"));
            Assert.Contains("8,5", tela);
            Assert.Contains("[toast] Não foi possível atualizar o conteúdo", tela);
            Tocar(t, "Mapa do Brasil", Tocar(t, "Materiais", t.Executar("menu")));
            Assert.Contains("Falha na conexão", t.Executar("answer Sim"));
            // The failed download leaves no file in the arquivos folder.
            Assert.False(File.Exists(Path.Combine(a.Pasta, "arquivos", "material_00003.jpg")));
        }
        finally
        {
            // Restored so that later tests reach the fixture's server again.
            Environment.SetEnvironmentVariable("MILEZA_SOAP", soap);
        }
    }
}
