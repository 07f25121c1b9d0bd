// Stand-in for the REST API the MAUI app calls (/site/api/aplicativo/1.0/...), which cannot be had here:
// answers from the seed data, keeps what is posted in memory for the run.
using Microsoft.AspNetCore.StaticFiles;

namespace Servidor;

/// <summary>Body the app posts (login, access, profile, dependant).</summary>
public class Credencial
{
    public string CodigoInstituicao { get; set; }
    public int Tipo { get; set; }
    public string Matricula { get; set; }
    public string CpfAluno { get; set; }
    public DateTime? DataNascimento { get; set; }
    public string NomeResponsavel { get; set; }
    public string CpfResponsavel { get; set; }
    public string Senha { get; set; }
    public string Susep { get; set; }
    public string Email { get; set; }
    public string Telefone { get; set; }
    public bool TemWhatsapp { get; set; }
}

public static class Api
{
    public static void Mapear(WebApplication app)
    {
        var api = app.MapGroup("/site/api/aplicativo/1.0");

        api.MapGet("/configuracao", (Dados d) => d.Configuracao);
        api.MapPost("/login", (Dados d, Credencial c) => Entrar(d, c));
        api.MapGet("/instituicoes/{inst}", (Dados d, string inst) =>
            d.Instituicao(inst) is { } i ? Results.Ok(Sem(i, "Seguradora", "Avaliacoes", "Carteirinha", "AnoCarteirinha", "Protecoes", "BoasVindas"))
            : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/usuarios/{usuario}", (Dados d, string inst, string usuario) =>
            Vista(UsuarioDe(d, inst, usuario, 1, 2, 3)));
        api.MapPost("/instituicoes/{inst}/usuarios/{usuario}", (Dados d, string inst, string usuario, Credencial c) =>
        {
            var u = UsuarioDe(d, inst, usuario, 1, 2, 3, 4);
            if (u == null)
                return Erro(404, "Usuário não encontrado.");
            lock (d)
                Contato(u, c);
            return Results.NoContent();
        });
        api.MapPost("/instituicoes/{inst}/usuarios/{usuario}/acesso", (Dados d, string inst, string usuario, Credencial c, string plataforma, string versao) =>
        {
            var u = UsuarioDe(d, inst, usuario, 1, 2, 3, 4);
            if (u == null)
                return Erro(404, "Usuário não encontrado.");
            lock (d)
                d.Acessos.Add(new Acesso { CodigoInstituicao = u.CodigoInstituicao, Login = u.Login, Tipo = c.Tipo, Plataforma = plataforma, Versao = versao, Data = DateTime.Now });
            return Results.NoContent();
        });
        api.MapPost("/instituicoes/{inst}/usuarios/{usuario}/dependentes", (Dados d, string inst, string usuario, Credencial c) => IncluirDependente(d, inst, usuario, c));
        api.MapGet("/corretores/manual", (Dados d) => Arquivo(d.ManualCorretor));
        api.MapGet("/corretores/tutorialinclusao", (Dados d) => Arquivo(d.TutorialInclusao));
        api.MapGet("/corretores/{corretor}", (Dados d, string corretor) =>
            Vista(d.Usuario(null, corretor, 4)));
        api.MapGet("/termouso", (Dados d) => d.TermoUso);
        api.MapGet("/noticias", (Dados d) => d.Noticias.OrderByDescending(n => n.Data).Select(n => Sem(n, "TituloInterno", "Texto")));
        api.MapGet("/noticias/{id:int}", (Dados d, int id, int? origem) =>
            d.Noticias.FirstOrDefault(n => n.Id == id && (origem == null || n.Origem == origem)) is { } n ? Results.Ok(n) : Erro(404, "Notícia não encontrada."));

        // Insured (segurado) and what belongs to them.
        api.MapGet("/instituicoes/{inst}/segurados/{mat}", (Dados d, string inst, string mat) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(Vista(d, s)) : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/permiteenviarfoto", (Dados d, string inst, string mat) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(new { Autorizado = MotivoFoto(d, s) == null, Motivo = MotivoFoto(d, s) }) : NaoSegurado());
        api.MapPost("/instituicoes/{inst}/segurados/{mat}/enviarfoto", async (Dados d, string inst, string mat, HttpRequest req) =>
        {
            if (Ativo(d, inst, mat) is not { } s)
                return NaoSegurado();
            var foto = req.HasFormContentType ? (await req.ReadFormAsync()).Files["foto"] : null;
            if (foto == null || foto.Length == 0)
                return Erro(400, "Nenhuma foto foi recebida.");
            var bytes = new byte[foto.Length];
            using (var ms = new MemoryStream(bytes))
                await foto.CopyToAsync(ms);
            lock (d)
            {
                if (MotivoFoto(d, s) is { } motivo)
                    return Erro(400, motivo);
                d.Fotos.Add(new Foto { CodigoInstituicao = s.CodigoInstituicao, Matricula = s.Matricula, Conteudo = bytes, Data = DateTime.Now });
            }
            return Results.NoContent();
        });
        api.MapGet("/cantinasegura", (Dados d, string instituicao, string matricula) =>
            Ativo(d, instituicao, matricula) is not { } s ? NaoSegurado()
            : s.CantinaSegura == null ? Erro(404, "A Cantina Segura não está disponível para este aluno.")
            : Results.Content(s.CantinaSegura, "text/html; charset=utf-8"));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/protecoes", (Dados d, string inst, string mat) =>
            Ativo(d, inst, mat) is { } s ? Results.Content(d.Instituicao(s.CodigoInstituicao).Protecoes ?? "", "text/html; charset=utf-8") : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/notificacoes", (Dados d, string inst, string mat) => Mensagens(d, d.Notificacoes, inst, mat));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/mural", (Dados d, string inst, string mat) => Mensagens(d, d.Mural, inst, mat));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/materiais", (Dados d, string inst, string mat) => Documentos(d, d.Materiais, inst, mat));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/materiais/{id:int}", (Dados d, string inst, string mat, int id) => Documento(d, d.Materiais, inst, mat, id));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/avisos", (Dados d, string inst, string mat) => Documentos(d, d.Avisos, inst, mat));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/avisos/{id:int}", (Dados d, string inst, string mat, int id) => Documento(d, d.Avisos, inst, mat, id));
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/videos", (Dados d, string inst, string mat) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(d.Videos.Where(v => Dados.ParaTurma(v.CodigoInstituicao, v.Turma, s)).OrderByDescending(v => v.Data)
                .Select(v => Sem(v, "CodigoInstituicao", "Turma"))) : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/frequencia", (Dados d, string inst, string mat, int mes, int ano) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(d.Frequencias.Where(f => De(f.CodigoInstituicao, f.Matricula, s) && f.Data.Month == mes && f.Data.Year == ano)
                .OrderBy(f => f.Data).Select(f => new { f.Data, f.Hora, f.Situacao })) : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/boletim", (Dados d, string inst, string mat, int ano) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(new
            {
                Avaliacoes = d.Instituicao(s.CodigoInstituicao).Avaliacoes,
                Notas = d.Notas.Where(n => De(n.CodigoInstituicao, n.Matricula, s) && n.Ano == ano).Select(n => new { n.Avaliacao, n.Disciplina, n.Valor })
            }) : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/provas", (Dados d, string inst, string mat, int ano) =>
            Ativo(d, inst, mat) is { } s ? Results.Ok(d.Provas.Where(p => Dados.ParaTurma(p.CodigoInstituicao, p.Turma, s) && p.Data.Year == ano).OrderBy(p => p.Data)
                .Select(p => Sem(p, "CodigoInstituicao", "Turma", "Questoes"))) : NaoSegurado());
        api.MapGet("/instituicoes/{inst}/segurados/{mat}/provas/{id:int}", (Dados d, string inst, string mat, int id) =>
            Ativo(d, inst, mat) is not { } s ? NaoSegurado()
            : d.Provas.FirstOrDefault(p => Dados.ParaTurma(p.CodigoInstituicao, p.Turma, s) && p.Id == id) is { } prova ? Results.Ok(prova.Questoes.OrderBy(q => q.Ordem))
            : Erro(404, "Prova não encontrada."));

        // Institution-wide lists.
        api.MapGet("/instituicoes/{inst}/calendario", (Dados d, string inst, int ano) =>
            d.Instituicao(inst) is { } i ? Results.Ok(d.Calendario.Where(e => Dados.Igual(e.CodigoInstituicao, i.Codigo) && e.Data.Year == ano).OrderBy(e => e.Data)
                .Select(e => new { e.Data, e.Titulo })) : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/boasvindas", (Dados d, string inst) => d.Instituicao(inst) is { } i ? Arquivo(i.BoasVindas) : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/credenciados/estados", (Dados d, string inst) =>
            d.Instituicao(inst) is { } i ? Results.Ok(Rede(d, i).Select(c => new { Id = c.Estado, Value = c.NomeEstado }).Distinct().OrderBy(e => e.Value)) : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/credenciados/cidades", (Dados d, string inst, string estado) =>
            d.Instituicao(inst) is { } i ? Results.Ok(Rede(d, i).Where(c => c.Estado == estado).Select(c => c.Cidade).Distinct().Order()) : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/credenciados", (Dados d, string inst, string estado, string cidade) =>
            d.Instituicao(inst) is { } i ? Results.Ok(Rede(d, i).Where(c => c.Estado == estado && c.Cidade == cidade).OrderBy(c => c.Nome)
                .Select(c => new { c.Nome, c.Tipo, c.Bairro })) : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/documentosreembolso", (Dados d, string inst) =>
            d.Instituicao(inst) is { } i ? Results.Ok(d.DocumentosReembolso.Where(r => Dados.Igual(r.CodigoInstituicao, i.Codigo)).Select(r => new { r.Id, r.Nome, r.Arquivo }))
            : NaoInstituicao());
        api.MapGet("/instituicoes/{inst}/documentosreembolso/{id:int}", (Dados d, string inst, int id) =>
            d.Instituicao(inst) is not { } i ? NaoInstituicao()
            : d.DocumentosReembolso.FirstOrDefault(r => Dados.Igual(r.CodigoInstituicao, i.Codigo) && r.Id == id) is { } r ? Arquivo(r.Arquivo, r.Arquivo)
            : Erro(404, "Documento não encontrado."));

        // ENEM question bank: subjects and topics are offered only where there are questions.
        api.MapGet("/enem/anos", (Dados d) => d.QuestoesEnem.Select(q => q.Ano).Distinct().OrderDescending());
        api.MapGet("/enem/disciplinas", (Dados d, int ano, int area) =>
            d.DisciplinasEnem.Where(x => x.Pai == area && d.QuestoesEnem.Any(q => q.Ano == ano && q.IdArea == area && q.IdDisciplina == x.Id))
                .Select(x => new { x.Id, Value = x.Nome }));
        api.MapGet("/enem/assuntos", (Dados d, int ano, int area, int disciplina) =>
            d.AssuntosEnem.Where(x => x.Pai == disciplina && d.QuestoesEnem.Any(q => q.Ano == ano && q.IdArea == area && q.IdDisciplina == disciplina && q.IdAssunto == x.Id))
                .Select(x => new { x.Id, Value = x.Nome }));
        api.MapGet("/enem/questoes", (Dados d, int ano, int area, int? disciplina, int? assunto) =>
            d.QuestoesEnem.Where(q => q.Ano == ano && q.IdArea == area && (disciplina == null || q.IdDisciplina == disciplina) && (assunto == null || q.IdAssunto == assunto))
                .OrderBy(q => q.Numero).Select(q => new
                {
                    q.Ano, q.IdArea, q.Numero, q.Enunciado,
                    q.AlternativaA, q.AlternativaB, q.AlternativaC, q.AlternativaD, q.AlternativaE, q.Resposta
                }));
    }

    /// <summary>Login by the rule both apps share; a blocked user is refused here, MileZa learns it from Liberado.
    /// Contact data sent with it is stored.</summary>
    static IResult Entrar(Dados d, Credencial c)
    {
        lock (d)
        {
            var (u, _, status, erro) = d.Entrar(c);
            if (erro != null)
                return Erro(status, erro);
            if (u.Bloqueado)
                return Bloqueado();
            Contato(u, c);
            return Vista(u);
        }
    }

    /// <summary>A dependant is added by the guardian's login rule, as MileZa adds one.</summary>
    static IResult IncluirDependente(Dados d, string inst, string usuario, Credencial c)
    {
        lock (d)
        {
            if (UsuarioDe(d, inst, usuario, 3) is not { } u)
                return Erro(404, "Responsável não encontrado.");
            var (_, s, status, erro) = d.Entrar(new Credencial
            {
                CodigoInstituicao = u.CodigoInstituicao, Tipo = 3, Matricula = c.Matricula, DataNascimento = c.DataNascimento, CpfAluno = c.CpfAluno, CpfResponsavel = u.Login
            });
            return erro != null ? Erro(status, erro) : Results.Ok(Vista(d, s));
        }
    }

    static void Contato(Usuario u, Credencial c)
    {
        if (!string.IsNullOrWhiteSpace(c.Email))
            u.Email = c.Email.Trim();
        if (!string.IsNullOrWhiteSpace(c.Telefone))
        {
            u.Telefone = c.Telefone.Trim();
            u.TemWhatsapp = c.TemWhatsapp;
        }
    }

    /// <summary>The app sends a login's dots as '~' in some routes.</summary>
    static Usuario UsuarioDe(Dados d, string inst, string login, params int[] tipos) => d.Usuario(inst, login.Replace("~", "."), tipos);

    static IResult Vista(Usuario u) =>
        u == null ? Erro(404, "Usuário não encontrado.") : u.Bloqueado ? Bloqueado()
        : Results.Ok(new { u.Tipo, u.CodigoInstituicao, u.Login, u.Nome, u.Email, u.Telefone, u.TemWhatsapp, u.Susep });

    static object Vista(Dados d, Segurado s) =>
        new { s.CodigoInstituicao, s.Matricula, s.Nome, s.Turma, s.DataNascimento, Carteirinha = d.CarteirinhaDe(s), s.Ativo };

    static Segurado Ativo(Dados d, string inst, string mat) => d.Segurado(inst, mat) is { Ativo: true } s ? s : null;

    static bool De(string inst, string mat, Segurado s) => Dados.Igual(inst, s.CodigoInstituicao) && mat == s.Matricula;

    static string MotivoFoto(Dados d, Segurado s) =>
        !d.Instituicao(s.CodigoInstituicao).ExibeSelfie ? "A instituição não recebe fotos pelo aplicativo."
        : d.Fotos.Any(f => De(f.CodigoInstituicao, f.Matricula, s)) ? "A foto já foi enviada e está em análise." : null;

    static IResult Mensagens(Dados d, List<MensagemSegurado> lista, string inst, string mat) =>
        Ativo(d, inst, mat) is { } s ? Results.Ok(lista.Where(m => De(m.CodigoInstituicao, m.Matricula, s)).OrderByDescending(m => m.Data)
            .Select(m => Sem(m, "CodigoInstituicao", "Matricula"))) : NaoSegurado();

    static IResult Documentos(Dados d, List<Documento> lista, string inst, string mat) =>
        Ativo(d, inst, mat) is { } s ? Results.Ok(lista.Where(x => Dados.ParaTurma(x.CodigoInstituicao, x.Turma, s)).OrderByDescending(x => x.Data)
            .Select(x => Sem(x, "CodigoInstituicao", "Turma"))) : NaoSegurado();

    static IResult Documento(Dados d, List<Documento> lista, string inst, string mat, int id) =>
        Ativo(d, inst, mat) is not { } s ? NaoSegurado()
        : lista.FirstOrDefault(x => Dados.ParaTurma(x.CodigoInstituicao, x.Turma, s) && x.Id == id) is { } doc ? Arquivo(doc.Arquivo)
        : Erro(404, "Conteúdo não encontrado.");

    static IEnumerable<Credenciado> Rede(Dados d, Instituicao i) => d.Credenciados.Where(c => Dados.Igual(c.CodigoInstituicao, i.Codigo));

    static IResult Arquivo(string nome, string nomeDownload = null)
    {
        var bytes = Dados.Arquivo(nome);
        if (bytes == null)
            return Erro(404, "Arquivo não encontrado.");
        if (!new FileExtensionContentTypeProvider().TryGetContentType(nome, out var tipo))
            tipo = "application/octet-stream";
        else if (tipo.StartsWith("text/"))
            tipo += "; charset=utf-8";
        return Results.File(bytes, tipo, nomeDownload);
    }

    /// <summary>The record's properties without the server-side ones.</summary>
    static Dictionary<string, object> Sem(object o, params string[] fora) =>
        o.GetType().GetProperties().Where(p => !fora.Contains(p.Name)).ToDictionary(p => p.Name, p => p.GetValue(o));

    static IResult Erro(int codigo, string mensagem) => Results.Json(new { Details = mensagem }, statusCode: codigo);
    static IResult NaoInstituicao() => Erro(404, "Instituição não encontrada.");
    static IResult NaoSegurado() => Erro(404, "Segurado não encontrado.");
    static IResult Bloqueado() => Erro(403, "Acesso bloqueado. Entre em contato com a instituição.");
}
