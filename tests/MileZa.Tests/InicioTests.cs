using MileZa.Models;
using MileZaHost;
using Xunit;
using static MileZa.Tests.Ambiente;

namespace MileZa.Tests;

// Start, login, terms, the home pages and the blocked page (M1–M10, M20, M21), as their users run them.
[Collection(Colecao.Nome)]
public class InicioTests(Ambiente a)
{
    /// <summary>
    /// Toque's returned screen is dropped, so callers that need the page after the advert read it
    /// with t.Tela().
    /// </summary>
    static Telefone Avancar(Telefone t)
    {
        Toque(t, "(Avançar)");
        return t;
    }

    /// <summary>
    /// InsertOrReplace is keyed by the row's primary key, so an existing row with the same key is
    /// overwritten. Callers reopen the phone afterwards so the app picks the row up at start.
    /// </summary>
    static void Guardar(object linha) => Database.Connection.InsertOrReplace(linha);

    [Fact]
    public void Inicio_sem_usuario_abre_o_login_e_com_usuario_a_propaganda()
    {
        using (var t = a.Novo())
            Assert.StartsWith("== Login ==", t.Tela());
        // Reabrir closes the logged-in phone and starts a new one, so this checks the start path
        // with a stored user, not the screen shown right after login.
        using (var t = a.Reabrir(a.Entrar(Usuario.Tipos.Funcionario)))
        {
            Assert.Contains("(Avançar)", t.Tela());
            // Single also checks that exactly one user row was stored; F200 is the employee
            // registration Preencher types.
            Assert.Equal("F200", Database.Connection.Table<Usuario>().Single().Login);
        }
    }

    [Fact]
    public void Login_valida_os_campos_de_cada_tipo()
    {
        using var t = a.Novo();
        // Nothing has been filled in, and the one screen is expected to list every missing field
        // at once.
        var tela = Toque(t, "(Entrar)");
        Assert.Contains("Preencha o 'Código Priratro'.", tela);
        Assert.Contains("Preencha o 'Tipo de Usuário'.", tela);
        Assert.Contains("É obrigatório concordar", tela);
        // For each type, the messages are joined by '|' and split back apart below. The picker
        // changes type on the same page without filling that type's fields.
        foreach (var (tipo, mensagens) in new[] { ("Aluno", "Preencha a 'Matrícula'.|Preencha a 'Data de Nascimento'"),
            ("Responsável", "Preencha o 'Nome'.|Preencha o 'CPF'|Preencha a 'Matrícula'."), ("Corretor", "Preencha a 'Senha'.|Preencha o 'SUSEP'") })
        {
            t.Executar($"pick {Numero(t.Tela(), "picker")} {tipo}");
            tela = Toque(t, "(Entrar)");
            Assert.All(mensagens.Split('|'), m => Assert.Contains(m, tela));
        }
        // A broker with every field but the password stays on the page, asking for it.
        tela = Preencher(t, Usuario.Tipos.Corretor);
        // The command ends with a space and no value, which empties the password Preencher typed.
        tela = t.Executar($"type {Numero(tela, "entry", "Senha")} ");
        tela = Toque(t, "(Entrar)");
        Assert.Contains("Preencha a 'Senha'.", tela);
        // No popup means the app never reached the login answer dialog, and no user row was
        // stored.
        Assert.DoesNotContain("-- popup --", tela);
        Assert.Empty(Database.Connection.Table<Usuario>().ToList());
    }

    [Fact]
    public void Termo_abre_e_pergunta_antes_do_navegador()
    {
        using var t = a.Novo();
        var tela = Toque(t, "(Ver Termo e Condições de Uso)");
        Assert.Contains("Termo e Condições de Uso\n", tela);
        Assert.Contains("Deseja continuar?", Toque(t, "link: https://"));
        Assert.Contains("[browser] https://www.seguradora-escolar.example/", t.Executar("answer Sim"));
        Assert.DoesNotContain("-- popup --", Toque(t, "(Fechar)"));
    }

    [Fact]
    public void Principal_mostra_menu_com_novidades()
    {
        // The "novo(s)" counts in the side menu come from the sections synced at login.
        using var t = Avancar(a.Entrar(Usuario.Tipos.Aluno));
        var menu = t.Executar("menu");
        Assert.Contains("- Notas: 5 novo(s)", menu);
        Assert.Contains("- Frequência: 9 novo(s)", menu);
        Assert.Contains("- Site da Instituição", menu);
    }

    [Fact]
    public void Renovacao_da_carteirinha_confere_o_nascimento()
    {
        var t = a.Entrar(Usuario.Tipos.Aluno);
        var aluno = Database.Connection.Table<Aluno>().Single();
        // With the current card year one below the available one, the app offers the renewal when
        // it starts again.
        aluno.AnoCarteirinhaAtual--;
        Guardar(aluno);
        using (t = Avancar(a.Reabrir(t)))
        {
            var tela = t.Tela();
            Assert.Contains($"A carteirinha {aluno.AnoCarteirinhaDisponivel} de JOÃO DA SILVA está disponível", tela);
            // Dates are typed as ddMMyyyy digits. This one differs from the seed birth date
            // 12042009 that Preencher used, so the check must fail.
            t.Executar($"type {Numero(tela, "entry")} 01012009");
            Assert.Contains("não confere", Toque(t, "(Confirmar)"));
            t.Executar($"type {Numero(t.Tela(), "entry")} 12042009");
            Assert.DoesNotContain("Renovação", Toque(t, "(Confirmar)"));
            // A matching date makes the app store the available year as the current one.
            Assert.Equal(aluno.AnoCarteirinhaDisponivel, Database.Connection.Table<Aluno>().Single().AnoCarteirinhaAtual);
        }
    }

    [Fact]
    public void Lembretes_de_hoje_e_amanha_e_desligar_um()
    {
        var t = a.Entrar(Usuario.Tipos.Aluno);
        // Agenda rows are keyed by their yyyy-MM-dd date string, which is why Find uses amanha
        // below. Today's row asks for a same-day reminder and tomorrow's for an eve reminder; both
        // show on the start page.
        var amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        Guardar(new Agenda { Data = DateTime.Today.ToString("yyyy-MM-dd"), Texto = "Levar o trabalho", AvisarDia = true });
        Guardar(new Agenda { Data = amanha, Texto = "Prova de química", AvisarVespera = true });
        using (t = Avancar(a.Reabrir(t)))
        {
            var tela = t.Tela();
            Assert.Contains("Lembrete para hoje\n", tela);
            Assert.Contains("Prova de química", tela);
            // The 'depois' argument makes Numero pick the first switch after the "Prova de
            // química" line, so this turns off tomorrow's reminder, not today's.
            t.Executar($"tap {Numero(tela, "switch", "Prova de química")}");
            Assert.DoesNotContain("-- popup --", Toque(t, "(Fechar)"));
            Assert.False(Database.Connection.Find<Agenda>(amanha).AvisarVespera);
        }
    }

    [Fact]
    public void Carteirinha_vira_frente_e_verso()
    {
        using var t = Avancar(a.Entrar(Usuario.Tipos.Aluno));
        var tela = t.Tela();
        Assert.Contains("[toast] Toque na carteirinha", tela);
        Assert.Contains("[1] imagem", tela);
        // The first tap on the card turns it to its back, which carries the ATENÇÃO text. The
        // second tap turns it to the front again.
        Assert.Contains("ATENÇÃO: As coberturas", Toque(t, "imagem"));
        Assert.DoesNotContain("ATENÇÃO", Toque(t, "imagem"));
    }

    [Fact]
    public void Filhos_inclui_dependente_e_abre_sua_carteirinha()
    {
        using var t = Avancar(a.Entrar(Usuario.Tipos.Responsavel));
        Assert.Contains("- JOÃO DA SILVA", t.Tela());
        var tela = Toque(t, "(Incluir Filho/Dependente)");
        // The first entry is the registration. The birth date entry is found only after the line
        // holding "Nascimento".
        t.Executar($"type {Numero(tela, "entry")} 134");
        t.Executar($"type {Numero(tela, "entry", "Nascimento")} 20092013");
        tela = Toque(t, "(Incluir)");
        Assert.Contains("- MARIA DE SOUZA", tela);
        // Adding a dependent subscribes to a push topic of M_ followed by the registration, which
        // the push stub prints.
        Assert.Contains("[push] inscrito: M_134", tela);
        tela = Toque(t, "- MARIA DE SOUZA");
        Assert.Contains("[1] imagem", tela);
        Assert.Equal("134", Database.Connection.Table<Aluno>().ToList().Single(x => x.Nome == "MARIA DE SOUZA").Matricula);
        // The new student row also gets its card front image stored.
        Assert.NotEmpty(Database.Connection.Table<Aluno>().ToList().Single(x => x.Matricula == "134").FrenteCarteirinha);
    }

    [Fact]
    public void Inicio_do_corretor_liga_e_escreve()
    {
        using var t = Avancar(a.Entrar(Usuario.Tipos.Corretor));
        Assert.Contains("CORRETORA EXEMPLO LTDA", t.Tela());
        // Tapping the phone number and the e-mail address opens tel: and mailto: links through the
        // Browser stub.
        Assert.Contains("[browser] tel:0800 000 0000", Toque(t, "0800"));
        Assert.Contains("[browser] mailto:contato@empresa.example", Toque(t, "contato@"));
    }

    [Fact]
    public void Corretor_bloqueado_ve_o_aviso_e_nao_revalida()
    {
        using var t = a.Novo();
        var tela = Preencher(t, Usuario.Tipos.Corretor);
        // The test overwrites Preencher's 100200 with 100300 in both code fields. This user is
        // expected to land on the expired notice, without the resend button, and to fail
        // revalidation.
        t.Executar($"type {Numero(tela, "entry", "Código Priratro")} 100300");
        t.Executar($"type {Numero(tela, "entry", "SUSEP")} 100300");
        Toque(t, "(Entrar)");
        // Dismisses the alert the app shows after this login before it moves on.
        t.Executar("answer Ok");
        tela = Avancar(t).Tela();
        Assert.Contains("PRAZO DE VIGÊNCIA EXPIRADO", tela);
        Assert.DoesNotContain("(Reenviar Email)", tela);
        Assert.Contains("Não foi possível revalidar", Toque(t, "(Revalidar Acesso)"));
    }

    [Fact]
    public void Bloqueado_mostra_os_botoes_de_cada_codigo()
    {
        // A build older than the lowest the server accepts: the store.
        var t = a.Entrar(Usuario.Tipos.Aluno);
        // The lock guards Dados, which server threads read while answering. Setting the minimum
        // build to 99 puts the app below it, so its blocked page offers the store. Resetting it to
        // 0 in finally keeps later tests sharing the fixture from being blocked.
        lock (a.Dados) a.Dados.VersaoMinima = 99;
        try
        {
            var tela = Avancar(t).Tela();
            Assert.Contains("NOVA VERSÃO DISPONÍVEL", tela);
            Assert.DoesNotContain("(Revalidar Acesso)", tela);
            Assert.Contains("[browser] https://play.google.com/", Toque(t, "(Ir para Loja)"));
        }
        finally { lock (a.Dados) a.Dados.VersaoMinima = 0; }
        // A stored BLOQUEADO parameter makes the blocked page show the resend and revalidate
        // buttons, not the store, once the phone reopens.
        Guardar(new Parametro { Nome = "BLOQUEADO", Valor = "1" });
        using (t = a.Reabrir(t))
        {
            Assert.DoesNotContain("(Ir para Loja)", t.Tela());
            Assert.Contains("reenviado com sucesso", Toque(t, "(Reenviar Email)"));
            t.Executar("answer Ok");
            Assert.DoesNotContain("== Bloqueado ==", Toque(t, "(Revalidar Acesso)"));
            // A successful revalidation leaves the blocked page and deletes the parameter.
            Assert.Null(Database.Connection.Find<Parametro>("BLOQUEADO"));
        }
    }

    [Fact]
    public void Propaganda_abre_o_link_e_avanca()
    {
        using var t = a.Entrar(Usuario.Tipos.Aluno);
        // On the advert, the image is the link to the promotion. Avancar then leads to the card
        // page with its toast.
        Assert.Contains("[browser] https://example.org/promocao", Toque(t, "imagem"));
        Assert.Contains("[toast] Toque na carteirinha", Avancar(t).Tela());
    }
}
