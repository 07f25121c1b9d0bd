// Stand-in for the SOAP 1.1 service MileZa calls (any ".asmx" address), which cannot be had here: dispatches on the
// body element's local name and answers <OpResponse><OpResult> in no namespace, over the same seed data as the REST part.
using System.Globalization;
using System.Xml.Linq;

namespace Servidor;

public static class Soap
{
    static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/", Xsi = "http://www.w3.org/2001/XMLSchema-instance";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string Dia = "yyyy-MM-dd", DiaHora = "yyyy-MM-dd HH:mm";

    /// <summary>The seed has no change stamps: it counts as changed when the server started.</summary>
    static DateTime Carga;

    public static void Mapear(WebApplication app)
    {
        Carga = DateTime.Now;
        app.MapPost("/{**caminho:regex(\\.asmx$)}", Atender);
    }

    static async Task<IResult> Atender(HttpRequest req, Dados d)
    {
        XElement op;
        try
        {
            op = (await XDocument.LoadAsync(req.Body, LoadOptions.None, req.HttpContext.RequestAborted)).Root?
                .Elements().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault();
        }
        catch (System.Xml.XmlException)
        {
            op = null;
        }
        if (op == null)
            return Falta("soap:Client", "Envelope SOAP inválido.");
        string nome = op.Name.LocalName;
        if (!Operacoes.TryGetValue(nome, out var operacao))
            return Falta("soap:Client", $"Operação desconhecida: {nome}.");
        object resultado;
        try
        {
            lock (d)
                resultado = operacao(d, new Par(op));
        }
        catch (Exception e)
        {
            return Falta("soap:Server", e.Message);
        }
        return resultado is IResult falta ? falta : Envelope(new XElement(nome + "Response", new XElement(nome + "Result", resultado)), 200);
    }

    static IResult Envelope(XElement corpo, int status) => Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
        new XElement(Env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Env), new XElement(Env + "Body", corpo)).ToString(SaveOptions.DisableFormatting),
        "text/xml; charset=utf-8", null, status);

    static IResult Falta(string codigo, string texto) =>
        Envelope(new XElement(Env + "Fault", new XElement("faultcode", codigo), new XElement("faultstring", texto)), 500);

    static readonly Dictionary<string, Func<Dados, Par, object>> Operacoes = new()
    {
        ["Login"] = Login,
        ["Usuario"] = Usuario,
        ["Logo"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i ? Ok(i.Logo ?? "") : SemInstituicao,
        ["Propaganda"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i
            ? Ok(new XElement("Imagem", i.Propaganda ?? ""), new XElement("Url", i.PropagandaUrl ?? "")) : SemInstituicao,
        ["Acessado"] = (d, p) =>
        {
            var u = d.Usuario(p["CodigoInstituicao"], p["Login"], p.Int("Tipo"));
            if (u != null)
                d.Acessos.Add(new Acesso { CodigoInstituicao = u.CodigoInstituicao, Login = u.Login, Tipo = u.Tipo, Plataforma = p["Plataforma"], Versao = p["Versao"], Data = DateTime.Now });
            return Liberado(d, u, p);
        },
        ["Liberado"] = (d, p) => Liberado(d, d.Usuario(p["CodigoInstituicao"], p["Login"], p.Int("Tipo")), p),
        ["ReenviarEmail"] = (d, p) => d.Usuario(p["CodigoInstituicao"], p["Login"], p.Int("Tipo")) is { Email.Length: > 0 } u
            ? Ok(u.Email) : Falha("Usuário sem e-mail cadastrado."),
        ["Carteirinha"] = (d, p) => Segurado(d, p) is { } s && d.CarteirinhaDe(s) is { } c
            ? Ok(new XElement("Frente", c.Frente), new XElement("Verso", c.Verso), new XElement("Ano", d.Instituicao(s.CodigoInstituicao).AnoCarteirinha))
            : Falha("Carteirinha indisponível."),
        ["Eventos"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i
            ? Ok(d.Calendario.Where(e => Mudou(p) && Dados.Igual(e.CodigoInstituicao, i.Codigo)).OrderBy(e => e.Data).Select(e => new XElement("Evento",
                new XElement("Data", e.Data.ToString(Dia, Inv)), new XElement("Descricao", e.Titulo), new XElement("Tipo", e.Tipo))))
            : SemInstituicao,
        ["Notas"] = (d, p) =>
        {
            if (Segurado(d, p) is not { } s)
                return SemSegurado;
            var notas = d.Notas.Where(n => Mudou(p) && Dados.Igual(n.CodigoInstituicao, s.CodigoInstituicao) && n.Matricula == s.Matricula).ToList();
            int ano = notas.Count == 0 ? 0 : notas.Max(n => n.Ano);
            return Ok(notas.Where(n => n.Ano == ano).Select(n => new XElement("Nota",
                new XElement("Avaliacao", n.Avaliacao), new XElement("Disciplina", n.Disciplina), new XElement("Valor", n.Valor))));
        },
        ["Frequencias"] = (d, p) => Segurado(d, p) is { } s
            ? Ok(d.Frequencias.Where(f => Mudou(p) && Dados.Igual(f.CodigoInstituicao, s.CodigoInstituicao) && f.Matricula == s.Matricula).OrderBy(f => f.Data)
                .Select(f => new XElement("Frequencia", new XElement("Data", f.Data.ToString(Dia, Inv)), new XElement("Hora", f.Hora?.ToString("HH:mm", Inv) ?? ""),
                    new XElement("Situacao", f.Situacao switch { "Presente" => 1, "Atraso" => 2, _ => 3 }))))
            : SemSegurado,
        ["Circulares"] = (d, p) => Documentos(d, p, d.Avisos, "Circular"),
        ["Materiais"] = (d, p) => Documentos(d, p, d.Materiais, "Material"),
        ["Videos"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i
            ? Ok(d.Videos.Where(v => DaTurma(p, i, v.CodigoInstituicao, v.Turma)).Select(v => new XElement("Video", new XElement("Id", v.Id),
                new XElement("Data", v.Data.ToString(DiaHora, Inv)), new XElement("Titulo", v.Titulo), new XElement("Assunto", v.Assunto ?? ""), new XElement("URL", v.Url))))
            : SemInstituicao,
        ["Provas"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i
            ? Ok(d.Provas.Where(x => DaTurma(p, i, x.CodigoInstituicao, x.Turma)).Select(x => new XElement("Prova", new XElement("Id", x.Id),
                new XElement("Data", x.Data.ToString(DiaHora, Inv)), new XElement("Titulo", x.Titulo), new XElement("Assunto", x.Assunto ?? ""),
                new XElement("TempoResolucao", (x.Tempo ?? TimeSpan.Zero).ToString("hh\\:mm", Inv)),
                new XElement("DataLimite", (x.Limite ?? x.Termino ?? x.Data).ToString(DiaHora, Inv)), new XElement("Categoria", 0))))
            : SemInstituicao,
        ["ProvaDisponivel"] = (d, p) => Indisponivel(d, p, out _) is { } erro ? FalhaProva(erro) : Ok(),
        ["QuestoesProva"] = (d, p) => Indisponivel(d, p, out var x) is { } erro ? FalhaProva(erro)
            : Ok(x.Questoes.OrderBy(q => q.Ordem).Select(q => Questao(q.Numero, q.Enunciado, q.AlternativaA, q.AlternativaB, q.AlternativaC, q.AlternativaD, q.AlternativaE))),
        ["RespostasProva"] = (d, p) =>
        {
            if (Indisponivel(d, p, out var x) is { } erro)
                return FalhaProva(erro);
            var respostas = p.Lista("Respostas").ToList();
            if (respostas.Count != x.Questoes.Count)
                return FalhaProva("Respostas inválidas.");
            d.RespostasProva.Add(new RespostaProva { CodigoInstituicao = x.CodigoInstituicao, Login = p["Login"], Id = x.Id, Respostas = respostas, Data = DateTime.Now });
            return Ok();
        },
        ["Notificacoes"] = (d, p) => d.Instituicao(p["CodigoInstituicao"]) is { } i
            ? Ok(d.Notificacoes.Where(n => Mudou(p) && Dados.Igual(n.CodigoInstituicao, i.Codigo) && n.Matricula == p["Matricula"]).Select(n => new XElement("Notificacao",
                new XElement("Id", n.Id), new XElement("Data", (n.Data ?? Carga).ToString(DiaHora, Inv)), new XElement("Titulo", n.Titulo), new XElement("Texto", n.Mensagem))))
            : SemInstituicao,
        ["Versao"] = (d, p) => d.VersoesLoja.TryGetValue(p["Plataforma"] ?? "", out int v) ? Ok(v) : Falha("Plataforma desconhecida."),
        ["Atualizado"] = (d, p) => Ok(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Inv)),
        ["BaixarConteudo"] = (d, p) =>
        {
            var doc = (p["Tipo"] == "1" ? d.Avisos : p["Tipo"] == "2" ? d.Materiais : []).FirstOrDefault(x => x.Id == p.Int("Id"));
            return Dados.Arquivo(doc?.Arquivo) is { } bytes ? Convert.ToBase64String(bytes) : Falta("soap:Client", "Conteúdo não encontrado.");
        },
        ["AnosEnem"] = (d, p) => Ok(d.QuestoesEnem.Select(q => q.Ano).Distinct().OrderDescending().Select(a => new XElement("Ano", a))),
        ["DisciplinasEnem"] = (d, p) => Ok(d.DisciplinasEnem
            .Where(x => x.Pai == p.Int("Area") && d.QuestoesEnem.Any(q => q.Ano == p.Int("Ano") && q.IdArea == x.Pai && q.IdDisciplina == x.Id))
            .Select(x => new XElement("Disciplina", new XElement("Id", x.Id), new XElement("Nome", x.Nome)))),
        ["AssuntosEnem"] = (d, p) => Ok(d.AssuntosEnem
            .Where(x => x.Pai == p.Int("Disciplina") && d.QuestoesEnem.Any(q => q.Ano == p.Int("Ano") && q.IdArea == p.Int("Area") && q.IdDisciplina == x.Pai && q.IdAssunto == x.Id))
            .Select(x => new XElement("Assunto", x.Nome))),
        ["QuestoesEnem"] = (d, p) => Ok(d.QuestoesEnem.Where(q => q.Ano == p.Int("Ano") && q.IdArea == p.Int("Area")
                && (p["Disciplina"] == null || q.IdDisciplina == p.Int("Disciplina")) && (p["Assunto"] == null || d.AssuntosEnem.Any(x => x.Id == q.IdAssunto && x.Nome == p["Assunto"])))
            .OrderBy(q => q.Numero).Select(q => Questao(q.Numero, q.Enunciado, q.AlternativaA, q.AlternativaB, q.AlternativaC, q.AlternativaD, q.AlternativaE, q.Resposta))),
        ["EstadosCredenciados"] = (d, p) => Ok(Rede(d, p).Select(c => c.Estado).Distinct().Order().Select(e => new XElement("Estado", e))),
        ["CidadesCredenciados"] = (d, p) => Ok(Rede(d, p).Where(c => c.Estado == p["Estado"]).Select(c => c.Cidade).Distinct().Order().Select(c => new XElement("Cidade", c))),
        ["Credenciados"] = (d, p) => Ok(Rede(d, p).Where(c => c.Estado == p["Estado"] && c.Cidade == p["Cidade"]).DistinctBy(c => c.Nome).OrderBy(c => c.Nome)
            .Select(c => new XElement("Credenciado", new XElement("Estado", c.Estado), new XElement("Cidade", c.Cidade), new XElement("Bairro", c.Bairro),
                new XElement("Nome", c.Nome), new XElement("Tipo", c.Tipo.Replace(".", ""))))),
    };

    /// <summary>Login by the rule both apps share (a broker sends its own code as Codigo); a broker is answered with an insured
    /// of its institution.</summary>
    static object Login(Dados d, Par p)
    {
        var (u, s, _, _) = d.Entrar(new Credencial
        {
            CodigoInstituicao = p["Codigo"], Tipo = p.Int("Tipo"), Matricula = p["Matricula"], DataNascimento = p.Data("Nascimento"),
            NomeResponsavel = p["Nome"], CpfResponsavel = p["CPF"], Susep = p["SUSEP"], Senha = p["Senha"]
        });
        s ??= u == null ? null : d.Segurados.FirstOrDefault(x => x.Ativo && Dados.Igual(x.CodigoInstituicao, u.CodigoInstituicao));
        if (u == null || s == null)
            return Falha("Credenciais inválidas.");
        if (!string.IsNullOrWhiteSpace(p["Email"]))
            u.Email = p["Email"];
        return Ok(Perfil(d, u), new XElement("Confirmado", u.Confirmado), new XElement("Alunos", Aluno(d, s)));
    }

    /// <summary>The user's profile and flags, and of the registrations sent only those that are the user's.</summary>
    static object Usuario(Dados d, Par p)
    {
        var u = d.Usuario(p["Codigo"], p["Login"], p.Int("Tipo"));
        if (u == null || (u.Tipo == 4 && u.Senha != p["Senha"]))
            return Falha("Usuário não encontrado.");
        var alunos = p.Lista("Matriculas").Distinct().Select(m => d.Segurado(u.CodigoInstituicao, m))
            .Where(s => s != null && (u.Tipo == 4 || u.Matriculas.Contains(s.Matricula)));
        return Ok(Perfil(d, u), new XElement("Alunos", alunos.Select(s => Aluno(d, s))));
    }

    static IEnumerable<XElement> Perfil(Dados d, Usuario u)
    {
        var i = d.Instituicao(u.CodigoInstituicao);
        return
        [
            new("Nome", u.Nome ?? ""), new("Site", i.Site ?? ""), new("ExibeSite", i.ExibeSite), new("ExibeCantinaSegura", i.ExibeCantinaSegura),
            new("ExibeEnem", i.ExibeEnem), new("UsaCalendario", i.ExibeCalendario), new("ExibeProtecoes", i.ExibeProtecoes), new("ExibeRede", i.ExibeRede),
            new("ExibeSelfie", i.ExibeSelfie), new("ExibeDocumentosReembolso", i.ExibeDocumentosReembolso), new("ExibeLaminaBoasVindas", i.ExibeBoasVindas),
            new("UsaCircular", i.ExibeCircular), new("UsaMaterial", i.ExibeMaterial), new("UsaNotificacao", i.ExibeNotificacao), new("UsaNotas", i.ExibeNotas),
            new("UsaFrequencia", i.ExibeFrequencia), new("UsaVideos", i.ExibeVideos), new("UsaProvas", i.ExibeProvas),
            new("Avaliacoes", i.Avaliacoes.Select(a => new XElement("Avaliacao", a)))
        ];
    }

    static XElement Aluno(Dados d, Segurado s) => new("Aluno", new XElement("Instituicao", s.CodigoInstituicao),
        new XElement("Seguradora", d.Instituicao(s.CodigoInstituicao).Seguradora ?? ""), new XElement("Matricula", s.Matricula), new XElement("Nome", s.Nome),
        new XElement("Turma", s.Turma ?? ""), new XElement("Nascimento", s.DataNascimento.ToString(Dia, Inv)), new XElement("Ativo", s.Ativo));

    /// <summary>Block code kept for the user, as the Bloqueado page reads it: 1 e-mail not confirmed, 2 blocked,
    /// 3 no longer in the institution's data (unknown user or no active insured), 4 a build to update from the store.</summary>
    static object Liberado(Dados d, Usuario u, Par p) =>
        p.Int("Versao") < d.VersaoMinima ? Falha("4")
        : u == null ? Falha("3")
        : u.Bloqueado ? Falha(u.Confirmado ? "2" : "1")
        : u.Tipo != 4 && !u.Matriculas.Any(m => d.Segurado(u.CodigoInstituicao, m) is { Ativo: true }) ? Falha("3") : Ok("");

    /// <summary>Why the user may not answer the test now (unknown user or test, not open yet, closed), or null.</summary>
    static string Indisponivel(Dados d, Par p, out Prova x)
    {
        x = d.Instituicao(p["CodigoInstituicao"]) is { } i && d.Usuario(p["CodigoInstituicao"], p["Login"], p.Int("Tipo")) != null
            ? d.Provas.FirstOrDefault(y => Dados.Igual(y.CodigoInstituicao, i.Codigo) && y.Id == p.Int("Id")) : null;
        return x == null ? "Teste não encontrado."
            : DateTime.Now < x.Inicio ? $"Este teste estará disponível a partir de {x.Inicio:dd/MM/yyyy HH:mm}."
            : DateTime.Now > (x.Limite ?? x.Termino) ? $"O prazo para responder este teste terminou em {x.Limite ?? x.Termino:dd/MM/yyyy HH:mm}." : null;
    }

    static object[] FalhaProva(string erro) => [new XElement("Sucesso", false), new XElement("Erro", erro)];

    /// <summary>A question as the app's text labels show it: the HTML of the seed reduced to its text.</summary>
    static XElement Questao(int numero, string enunciado, params string[] alternativas) => new("Questao", new XElement("Numero", numero),
        new XElement("Enunciado", Texto(enunciado)), alternativas.Take(5).Select((a, k) => new XElement("Alternativa" + "ABCDE"[k], Texto(a))),
        alternativas.Skip(5).Select(r => new XElement("Resposta", r)));

    static string Texto(string html) => System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html ?? "", "<[^>]+>", ""));

    static object Documentos(Dados d, Par p, List<Documento> lista, string elemento) => d.Instituicao(p["CodigoInstituicao"]) is { } i
        ? Ok(lista.Where(x => DaTurma(p, i, x.CodigoInstituicao, x.Turma)).Select(x => new XElement(elemento, new XElement("Id", x.Id),
            new XElement("Data", (x.Data ?? Carga).ToString(DiaHora, Inv)), new XElement("Titulo", x.Titulo),
            new XElement("Tipo", Path.GetExtension(x.Arquivo).ToLowerInvariant() switch { ".html" or ".htm" => 1, ".pdf" => 3, _ => 2 }))))
        : SemInstituicao;

    /// <summary>Providers of the institutions insured by the given insurer.</summary>
    static IEnumerable<Credenciado> Rede(Dados d, Par p) =>
        d.Credenciados.Where(c => Dados.Igual(d.Instituicao(c.CodigoInstituicao)?.Seguradora, p["Seguradora"]));

    static Segurado Segurado(Dados d, Par p) => d.Segurado(d.Instituicao(p["CodigoInstituicao"])?.Codigo, p["Matricula"]) is { Ativo: true } s ? s : null;

    static bool DaTurma(Par p, Instituicao i, string codigo, string turma) => Mudou(p) && Dados.Igual(codigo, i.Codigo) && (turma == null || turma == p["Turma"]);

    /// <summary>UltimaAtualizacao: a list is sent again only when the data changed after the client's last sync.</summary>
    static bool Mudou(Par p) => !DateTime.TryParse(p["UltimaAtualizacao"], Inv, DateTimeStyles.None, out var desde) || Carga >= desde;

    static object[] Ok(params object[] dados) => [new XElement("Sucesso", true), new XElement("Dados", dados)];
    static object[] Falha(string dados) => [new XElement("Sucesso", false), new XElement("Dados", dados)];
    static object[] SemInstituicao => Falha("Instituição não encontrada.");
    static object[] SemSegurado => Falha("Segurado não encontrado.");

    /// <summary>The operation's parameters, read by element name whatever their namespace.</summary>
    sealed class Par(XElement op)
    {
        XElement Elemento(string nome) => op.Elements().FirstOrDefault(e => e.Name.LocalName == nome);

        public string this[string nome] => Elemento(nome) is { } e && (string)e.Attribute(Xsi + "nil") != "true" ? e.Value.Trim() : null;

        public int Int(string nome) => int.TryParse(this[nome], NumberStyles.Integer, Inv, out int v) ? v : 0;

        public DateTime? Data(string nome) =>
            DateTime.TryParseExact(this[nome] is { Length: >= 10 } t ? t[..10] : null, Dia, Inv, DateTimeStyles.None, out var v) ? v : null;

        public IEnumerable<string> Lista(string nome) => Elemento(nome)?.Elements().Select(e => e.Value.Trim()) ?? [];
    }
}
