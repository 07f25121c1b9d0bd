/*
 * These tests log in the seed student and then change the server's Dados (under its lock, undone
 * in finally) or the stored rows. They reopen the phone so UpdateData syncs again at start and
 * wait with Quieto for those calls to stop. Then they check the stored rows and the screen.
 * Alterar rewrites one section's reply so that only that section fails.
 */
using System.Text.RegularExpressions;
using MileZa.Models;
using Xunit;

namespace MileZa.Tests;

// UpdateData's background sync (M22) and the rules it rests on.
[Collection(Colecao.Nome)]
public class SincronizacaoTests(Ambiente a)
{
    [Fact]
    public void Sincroniza_as_secoes_guarda_o_carimbo_e_avisa_versao_nova()
    {
        var t = a.Entrar(Usuario.Tipos.Aluno);
        var db = Database.Connection;
        Assert.True(db.Table<Evento>().Count() > 0 && db.Table<Nota>().Count() > 0 && db.Table<Material>().Count() > 0 && db.Table<Notificacao>().Count() > 0);
        Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d$", db.Find<Parametro>("ULTIMA_ATUALIZACAO").Valor);
        // A store version of 99 above the app's build makes the sync show a local notification,
        // which the stub prints onto the screen.
        lock (a.Dados) a.Dados.VersoesLoja["Android"] = 99;
        try
        {
            using (t = a.Reabrir(t))
            {
                a.Quieto();
                Assert.Contains("[notificacao] Nova versão disponível", t.Tela());
            }
        }
        finally { lock (a.Dados) a.Dados.VersoesLoja["Android"] = 0; }
    }

    [Fact]
    public void Falha_numa_secao_desfaz_o_que_ela_gravou()
    {
        var t = a.Entrar(Usuario.Tipos.Aluno);
        var db = Database.Connection;
        // Retitling the events and deleting the timestamp make the next sync fetch every event
        // again. The failed section must then leave 'antigo' in place, while the timestamp comes
        // back.
        db.Execute("UPDATE Eventos SET Titulo = 'antigo'");
        db.Delete<Parametro>("ULTIMA_ATUALIZACAO");
        // Every event comes again; the last one is unreadable, after the others were written.
        a.Alterar = r => r.Contains("<EventosResponse") ? Regex.Replace(r, @"<Tipo>\d+</Tipo>(?!.*<Tipo>)", "<Tipo>x</Tipo>", RegexOptions.Singleline) : r;
        try
        {
            using (a.Reabrir(t))
                a.Quieto();
        }
        finally { a.Alterar = null; }
        Assert.All(db.Table<Evento>().ToList(), e => Assert.Equal("antigo", e.Titulo));
        Assert.NotNull(db.Find<Parametro>("ULTIMA_ATUALIZACAO"));
    }

    [Fact]
    public void Usuario_percebe_quando_a_escola_tira_o_site()
    {
        // The institution is fetched before login so the same object can be changed and restored
        // under the lock.
        var escola = a.Dados.Instituicao("919MF111");
        var t = a.Entrar(Usuario.Tipos.Aluno);
        lock (a.Dados) escola.ExibeSite = false;
        try
        {
            using (t = a.Reabrir(t))
            {
                a.Quieto();
                Ambiente.Toque(t, "(Avançar)");
                Assert.DoesNotContain("Site da Instituição", t.Executar("menu"));
            }
        }
        finally { lock (a.Dados) escola.ExibeSite = true; }
    }
}
