/*
 * Tests start-up, login, profile completion, blocking, logout, broker mode and the menu by driving
 * the app through Ambiente. Each test starts the app on a prepared data folder before issuing
 * screen commands. The folder may be empty, hold raw JSON files or a legacy SQLite database, or
 * hold a copied logged-in session. Assertions check the rendered screen text and the files the app
 * leaves behind. Abaixo reads a field's validation message from the line under it, and Inserir
 * fills legacy tables positionally. All tests share the "App" collection's single server and data
 * folder. They therefore run one after another, and every Iniciar deletes the folder first.
 */
using Microsoft.Data.Sqlite;
using Priratro.Models;
using Xunit;
using static Priratro.Tests.Ambiente;

namespace Priratro.Tests;

/// <summary>Início do app, login, perfil, bloqueio, saída, modo do corretor e menu (P1–P8, P32, P37).</summary>
[Collection("App")]
public class InicioTests(Ambiente amb)
{
    /// <summary>
    /// Read once; the migration test writes agenda rows for this year and the previous one to see
    /// which ones survive.
    /// </summary>
    static readonly int ano = DateTime.Today.Year;

    // A linha da tela logo abaixo da primeira que contém o trecho (a mensagem de erro de um campo).
    static string Abaixo(string tela, string trecho)
    {
        // The screen text is expected to put a field's error message on the line right after the
        // field.
        var linhas = tela.Split('\n');
        return linhas[Array.FindIndex(linhas, l => l.Contains(trecho)) + 1].Trim();
    }

    static void Inserir(SqliteConnection c, string tabela, params object[] valores)
    {
        var cmd = c.CreateCommand();
        // Values bind by position as @p0, @p1, …; for three values the text is "INSERT INTO Agenda
        // VALUES (@p0,@p1,@p2)". The count of values must match the table's column count.
        cmd.CommandText = $"INSERT INTO {tabela} VALUES ({string.Join(",", valores.Select((_, i) => "@p" + i))})";
        for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void MigraBancoDoAppAntigoEAtualizaDoServidor()
    {
        // The callback runs after the folder is emptied and before the app starts; db.db3 goes in
        // Pasta itself, not in data/.
        using var t = amb.Iniciar(_ =>
        {
            // As MileZa writes it: its Usuarios has no TemPriratro/TemEducacional columns.
            using var c = new SqliteConnection($"Data Source={Path.Combine(amb.Pasta, "db.db3")};Pooling=False");
            c.Open();
            var cmd = c.CreateCommand();
            // The columns carry no declared types, so SQLite keeps whatever each inserted value
            // is.
            cmd.CommandText = "CREATE TABLE Usuarios (ID, Login, Senha, CodigoInstituicao, SiteInstituicao, Nome, Email, Telefone, Susep, Tipo, Logotipo, " +
                "ExibeSite, ExibeCantinaSegura, ExibeEnem, UsaCalendario, ExibeProtecoes, ExibeRede, ExibeDocumentosReembolso, ExibeSelfie, " +
                "ExibeLaminaBoasVindas, UsaCircular, UsaMaterial, UsaNotificacao, UsaFrequencia, UsaNotas, UsaVideos, UsaProvas, DataLaminaBoasVindas);" +
                "CREATE TABLE Alunos (ID, CodigoInstituicao, NomeInstituicao, Seguradora, Matricula, Nome, Turma, Nascimento, FrenteCarteirinha, " +
                "VersoCarteirinha, AnoCarteirinhaAtual, AnoCarteirinhaDisponivel, Ativo);" +
                "CREATE TABLE Agenda (Data, Texto, AvisarVespera, AvisarDia)";
            cmd.ExecuteNonQuery();
            // There are 11 explicit values plus 16 true flags and a final empty string, which
            // makes 28 values for the 28 Usuarios columns; matrícula 133 matches the "Aluno" entry
            // in Usuarios.
            Inserir(c, "Usuarios", new object[] { 1, "133", "", "919MF111", "https://example.org/colegio", "JOÃO DA SILVA", "joao@example.org", "(11)98765-4321", "", 1, "" }
                .Concat(Enumerable.Repeat<object>(true, 16)).Append("").ToArray());
            // There are 13 values for the 13 Alunos columns; the birth date matches the 12/04/2009
            // the Aluno login uses, and both card years are the current year.
            Inserir(c, "Alunos", 1, "919MF111", "", "SEG01", "133", "JOÃO DA SILVA", "3º ANO", "2009-04-12", "", "", ano, ano, true);
            // Only this row, dated this year, is expected in calendario_pessoal.json; the row
            // dated the previous year must be dropped.
            Inserir(c, "Agenda", $"{ano}-03-10", "Prova de matemática", false, true);
            Inserir(c, "Agenda", $"{ano - 1}-03-10", "Nota antiga", false, false);
        });

        Assert.Contains("=== CarteirinhaPage", t.Tela());
        // A successful migration leaves the database renamed to db_migrado.db3, so it is not
        // migrated again on the next start.
        Assert.True(File.Exists(Path.Combine(amb.Pasta, "db_migrado.db3")) && !File.Exists(Path.Combine(amb.Pasta, "db.db3")));
        var notas = File.ReadAllText(Path.Combine(amb.Dados, "calendario_pessoal.json"));
        Assert.Contains("Prova de matemática", notas);
        Assert.DoesNotContain("Nota antiga", notas);
        // The institution's name and the mural come from the server's refresh, not from the legacy row.
        var menu = t.Executar("menu");
        Assert.Contains("Colégio Demonstração Priratro", menu);
        Assert.Contains("Mural de Avisos", menu);
    }

    [Fact]
    public void BancoAntigoIlegivelLevaAoLogin()
    {
        // A file that SQLite cannot open must not stop the app from starting.
        using var t = amb.Iniciar(_ => File.WriteAllText(Path.Combine(amb.Pasta, "db.db3"), "isto não é um banco SQLite"));

        Assert.Contains("=== LoginPage", t.Tela());
        Assert.False(File.Exists(Path.Combine(amb.Dados, "usuario.json")));
        // Even an unreadable database is renamed, while no session file is written.
        Assert.True(File.Exists(Path.Combine(amb.Pasta, "db_migrado.db3")));
    }

    /// <summary>
    /// One case is a student (type 1) and one is a broker (type 4); the login doubles as matrícula
    /// and SUSEP code.
    /// </summary>
    [Theory]
    [InlineData(1, "135")]
    [InlineData(4, "100300")]
    public void SemSeguradoAtivoOuCorretorRecusadoBloqueia(int tipo, string login)
    {
        using var t = amb.Iniciar(d =>
        {
            Gravar(d, "usuario.json", new Usuario { Tipo = tipo, CodigoInstituicao = "919MF111", Login = login, Susep = login, Nome = "X", Email = "x@example.org", Telefone = "(11)90000-0000" });
            Gravar(d, "instituicao.json", new Instituicao { Codigo = "919MF111" });
            // In the broker case the matrícula is the 133 used elsewhere. The local file marks the
            // insured as active in both cases, so the block is not read from this file.
            Gravar(d, "segurados.json", new[] { new Segurado { CodigoInstituicao = "919MF111", Matricula = tipo == 1 ? login : "133", Nome = "X", DataNascimento = new DateTime(2011, 2, 3), Ativo = true } });
        });

        var tela = t.Tela();
        Assert.Contains("=== BloqueadoPage", tela);
        Assert.Contains("PRAZO DE VIGÊNCIA EXPIRADO", tela);
        // The blocked page offers no side menu.
        Assert.Contains("sem menu", t.Executar("menu"));
        // Leaving the blocked page must delete the stored session; a normal login then works from
        // the same screen.
        Assert.Contains("=== LoginPage", Tocar(t, "(Entrar com outro usuário)"));
        Assert.False(File.Exists(Path.Combine(amb.Dados, "usuario.json")));
        Assert.Contains("=== CarteirinhaPage", Entrar(t, "Aluno"));
    }

    /// <summary>
    /// Each case gives the type, the page it lands on, a menu item it must have, and an item
    /// belonging to another type that it must not have.
    /// </summary>
    [Theory]
    [InlineData("Aluno", "CarteirinhaPage", "Carteirinha Digital", "Dependentes")]
    [InlineData("Responsável", "DependentesPage", "Dependentes", "Produção")]
    [InlineData("Corretor", "PrincipalPage", "Produção", "Notícias Educacionais")]
    public void EntraPorTipoNaPaginaInicialDoTipo(string tipo, string inicio, string item, string itemDeOutroTipo)
    {
        using var t = amb.Iniciar();
        Assert.Contains("=== LoginPage", t.Tela());

        Assert.Contains($"=== {inicio}", Entrar(t, tipo));
        Assert.True(File.Exists(Path.Combine(amb.Dados, "segurados.json")));
        var menu = t.Executar("menu");
        // Matching "] title" up to the newline checks the whole menu line, so a longer title that
        // starts the same way does not count.
        Assert.Contains("] " + item + "\n", menu);
        Assert.DoesNotContain("] " + itemDeOutroTipo + "\n", menu);
    }

    [Fact]
    public void LoginValidaCamposPorTipoEMostraRecusaDoServidor()
    {
        using var t = amb.Iniciar();
        // An untouched form shows its required-field errors only after ENTRAR is tapped.
        var tela = Tocar(t, "(ENTRAR)");
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Código Priratro\""));
        Assert.Equal("Obrigatório", Abaixo(tela, "picker \"Tipo de usuário\""));
        Assert.Equal("Obrigatório", Abaixo(tela, "Li e concordo"));

        // Choosing Aluno adds the Matrícula field, which is already flagged because the form has
        // been validated once.
        tela = t.Executar($"pick {Num(tela, "picker")} Aluno");
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Matrícula\""));
        // 31/02 is no real date; the CPF differs from the valid one in Usuarios only in its last
        // digit.
        Digitar(t, "dd/mm/aaaa", "31/02/2009");
        Digitar(t, "CPF do aluno", "111.444.777-36");
        Digitar(t, "E-mail", "joao@");
        // A phone with too few digits reports Incompleto rather than Inválido.
        tela = Digitar(t, "(99)99999-9999", "1198765");
        Assert.Equal("Inválido", Abaixo(tela, "entry \"dd/mm/aaaa\""));
        Assert.Equal("Inválido", Abaixo(tela, "entry \"CPF do aluno\""));
        Assert.Equal("Inválido", Abaixo(tela, "entry \"E-mail\""));
        Assert.Equal("Incompleto", Abaixo(tela, "entry \"(99)99999-9999\""));

        // Switching to Responsável adds the guardian's name, CPF and legal-guardian checkbox, all
        // flagged at once.
        tela = t.Executar($"pick {Num(tela, "picker")} Responsável");
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Nome do responsável\""));
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"CPF do responsável\""));
        Assert.Equal("Obrigatório", Abaixo(tela, "Sou o responsável legal"));

        tela = t.Executar($"pick {Num(tela, "picker")} Corretor");
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Código SUSEP\""));
        Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Senha\""));

        // Fields the rules accept (an erased e-mail is no e-mail), data the server refuses: its message in the dialog, the form kept.
        Digitar(t, "E-mail", "");
        Digitar(t, "(99)99999-9999", "");
        // Only the birth date is off by one day from the valid Aluno data, so field checks pass
        // and the server's refusal is shown.
        tela = Entrar(t, "Aluno", new[] { "Matrícula", "133", "dd/mm/aaaa", "13/04/2009", "CPF do aluno", "" });
        Assert.Contains("=== Dialogo sobre LoginPage", tela);
        Assert.Contains("A data de nascimento não confere com a matrícula.", tela);
        Assert.Contains("entry \"Matrícula\": 133", Tocar(t, "(OK)"));
        // Only the date is re-typed; Matrícula keeps its 133, and the unknown institution code
        // draws a different server message.
        tela = Entrar(t, "Aluno", new[] { "dd/mm/aaaa", "12/04/2009" }, "XYZ999");
        Assert.Contains("Instituição não encontrada.", tela);

        // A proxy's empty reply: the unexpected-error message, then the form again.
        Tocar(t, "(OK)");
        // An empty 502 body leads to the generic unexpected-error dialog; ComoProxy also checks
        // that OK clears the waiting state.
        ComoProxy(t, "/login", "", () => Tocar(t, "(ENTRAR)"), "=== Dialogo sobre LoginPage ===\nOcorreu um erro inesperado:");
    }

    [Fact]
    public void TermosDeUsoNoLoginENoMenu()
    {
        using var t = amb.Iniciar();
        // Tapping the checkbox's text opens the terms page instead of ticking the box.
        var tela = Tocar(t, "Li e concordo");
        Assert.Contains("=== TermoUsoPage: Termos de Uso do Aplicativo", tela);
        Assert.Contains("web: Termos de Uso Este aplicativo dá acesso à carteirinha", tela);
        Assert.Contains("=== LoginPage", t.Executar("back"));

        Entrar(t, "Aluno");
        tela = Abrir(t, "Termos de Uso e Privacidade");
        Assert.Contains("=== TermoUsoPage: Termos de Uso do Aplicativo", tela);
        Assert.Contains("Os dados pessoais informados", tela);
    }

    [Fact]
    public void CompletarCadastroDepoisNuncaEConfirmar()
    {
        // The employee has no e-mail or phone: the welcome page asks to complete the profile.
        using (var t = amb.Iniciar("Funcionário"))
        {
            // Iniciar("Funcionário") lands on a fresh copy of the session, so this page shows on
            // every new start until the user answers for good.
            Assert.Contains("=== CompletarCadastroPage", t.Tela());
            Assert.Contains("=== CarteirinhaPage", Tocar(t, "(Farei depois)"));
        }
        // Reiniciar keeps the data folder, so after "Farei depois" the next start asks again; "Não
        // quero preencher" stops the question from that start on.
        using (var t = amb.Reiniciar())
            Assert.Contains("=== CarteirinhaPage", Tocar(t, "(Não quero preencher)"));
        using (var t = amb.Reiniciar())
            Assert.Contains("=== CarteirinhaPage", t.Tela());

        // A new Iniciar wipes the folder and copies the cached session again, so the earlier
        // refusal no longer applies.
        using (var t = amb.Iniciar("Funcionário"))
        {
            Digitar(t, "E-mail", "carlos@");
            var tela = Tocar(t, "(CONFIRMAR)");
            Assert.Equal("Inválido", Abaixo(tela, "entry \"E-mail\""));
            // Telefone is still empty here, so the message is Obrigatório rather than Inválido.
            Assert.Equal("Obrigatório", Abaixo(tela, "entry \"Telefone\""));
            Digitar(t, "E-mail", "carlos@example.org");
            Digitar(t, "Telefone", "11987654321");
            Assert.Contains("=== CarteirinhaPage", Tocar(t, "(CONFIRMAR)"));
        }
        // Stored by the server: the start-up refresh brings it back and no longer asks.
        using (var t = amb.Iniciar("Funcionário"))
        {
            Assert.Contains("=== CarteirinhaPage", t.Tela());
            Assert.Contains("carlos@example.org", File.ReadAllText(Path.Combine(amb.Dados, "usuario.json")));
        }
        // A guardian migrated from the old app (its login is the CPF as typed there) and with no phone.
        using (var t = amb.Iniciar("Responsável", d => Gravar(d, "usuario.json",
            new Usuario { Tipo = 3, CodigoInstituicao = "919MF111", Login = "123.456.789-09", Nome = "MARTA DA SILVA" })))
        {
            // The guardian only completes the profile, but lands on the Responsável home page,
            // DependentesPage.
            Digitar(t, "E-mail", "marta@example.org");
            Digitar(t, "Telefone", "11912345678");
            Assert.Contains("=== DependentesPage", Tocar(t, "(CONFIRMAR)"));
        }
    }

    [Fact]
    public void SairApagaASessaoEVoltaAoLoginLimpo()
    {
        using var t = amb.Iniciar();
        Entrar(t, "Aluno");
        // Sair first asks for confirmation; "Não" stays on the card page with nothing removed.
        Assert.Contains("=== Dialogo sobre CarteirinhaPage", Abrir(t, "Sair"));
        Assert.Contains("=== CarteirinhaPage", Tocar(t, "(Não)"));
        Abrir(t, "Sair");

        var tela = Tocar(t, "(Sim)");
        Assert.Contains("=== LoginPage", tela);
        Assert.DoesNotContain("Obrigatório", tela);
        // All three session files must be gone after confirming.
        Assert.Empty(new[] { "usuario.json", "instituicao.json", "segurados.json" }.Where(a => File.Exists(Path.Combine(amb.Dados, a))));
        // Another user, of another type, on the same form.
        Assert.DoesNotContain("Obrigatório", t.Executar($"pick {Num(tela, "picker")} Corretor"));
        Assert.Contains("=== PrincipalPage", Entrar(t, "Corretor"));
    }

    [Fact]
    public void CorretorVeNotificacoesPendentesETrocaDeModo()
    {
        using var t = amb.Iniciar("Corretor", d =>
        {
            // A pending notification stored before start is shown as a dialog on the first page.
            Gravar(d, "notificacoes_pendentes.json", new[] { new Notificacao { Titulo = "Renovação", Mensagem = "A apólice do próximo ano está disponível." } });
            // As the migration from the old app leaves a broker: its own code stands for the institution's.
            Gravar(d, "usuario.json", new Usuario { Tipo = 4, CodigoInstituicao = "100200", Login = "100200", Susep = "100200", Nome = "CORRETORA EXEMPLO LTDA" });
            Gravar(d, "instituicao.json", new Instituicao { Codigo = "100200" });
        });
        var tela = t.Tela();
        Assert.Contains("=== Dialogo sobre PrincipalPage", tela);
        Assert.Contains("A apólice do próximo ano está disponível.", tela);
        Assert.Contains("CORRETORA EXEMPLO LTDA", Tocar(t, "(OK)"));
        // Closing the dialog leaves the pending list empty rather than deleting the file.
        Assert.Equal("[]", File.ReadAllText(Path.Combine(amb.Dados, "notificacoes_pendentes.json")));

        // The menu header shows an institution name even though the stored institution code is the
        // broker's own.
        Assert.Contains("<imagem>\nColégio Demonstração Priratro\n", t.Executar("menu"));
        t.Executar("back");
        // Switching to the student app asks for confirmation, then the menu becomes the student's;
        // the reverse switch restores the broker items.
        Assert.Contains("Deseja entrar no modo de demostração", Abrir(t, "Aplicativo do Aluno"));
        Tocar(t, "(Sim)");
        var menu = t.Executar("menu");
        Assert.Contains("] Notícias Educacionais", menu);
        Assert.DoesNotContain("] Produção", menu);
        t.Executar("back");
        Assert.Contains("Deseja sair do modo de demostração", Abrir(t, "Aplicativo do Corretor"));
        Tocar(t, "(Sim)");
        Assert.Contains("] Produção", t.Executar("menu"));
    }

    [Fact]
    public void MenuSegueAsOpcoesDaInstituicao()
    {
        using var t = amb.Iniciar();
        // A different institution and student; the menu must show only the items that institution
        // turns on.
        Entrar(t, "Aluno", new[] { "Matrícula", "501", "dd/mm/aaaa", "15/01/2010" }, "ESC002");
        var menu = t.Executar("menu");
        Assert.Contains("<imagem>\nEscola Modelo Norte\n", menu);
        Assert.Contains("] Notas", menu);
        Assert.DoesNotContain("] Videoteca", menu);
        Assert.DoesNotContain("] Questões do Enem", menu);
        // The menu footer carries the app version line.
        Assert.Contains("Versão: 1.0 - 2026", menu);
    }
}
