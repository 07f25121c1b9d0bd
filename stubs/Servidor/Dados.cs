// Stand-in for the apps' servers, which cannot be had here: the data they keep, read from dados.json
// at start; what the apps post is kept in memory for the run.
using System.Text.Json;

namespace Servidor;

public class Dados
{
    /// <summary>The seed's school year; at load its dates move by whole years so that it is the current year.</summary>
    public int AnoLetivo { get; set; }
    public Configuracao Configuracao { get; set; }
    public TermoUso TermoUso { get; set; }
    public List<Instituicao> Instituicoes { get; set; } = [];
    public List<Usuario> Usuarios { get; set; } = [];
    public List<Segurado> Segurados { get; set; } = [];
    public List<Nota> Notas { get; set; } = [];
    public List<Frequencia> Frequencias { get; set; } = [];
    public List<Evento> Calendario { get; set; } = [];
    public List<Documento> Avisos { get; set; } = [];
    public List<Documento> Materiais { get; set; } = [];
    public List<Video> Videos { get; set; } = [];
    public List<Prova> Provas { get; set; } = [];
    public List<MensagemSegurado> Notificacoes { get; set; } = [];
    public List<MensagemSegurado> Mural { get; set; } = [];
    public List<Credenciado> Credenciados { get; set; } = [];
    public List<DocumentoReembolso> DocumentosReembolso { get; set; } = [];
    public List<Noticia> Noticias { get; set; } = [];
    public List<ItemEnem> DisciplinasEnem { get; set; } = [];
    public List<ItemEnem> AssuntosEnem { get; set; } = [];
    public List<QuestaoEnem> QuestoesEnem { get; set; } = [];
    public string ManualCorretor { get; set; }
    public string TutorialInclusao { get; set; }
    /// <summary>Store build per platform ("Android", "iOS"), answered to MileZa's version check.</summary>
    public Dictionary<string, int> VersoesLoja { get; set; } = [];
    /// <summary>Lowest app build that may still be used; an older one must be updated from the store.</summary>
    public int VersaoMinima { get; set; }

    // Kept in memory for the run.
    public List<Acesso> Acessos { get; set; } = [];
    public List<Foto> Fotos { get; set; } = [];
    public List<RespostaProva> RespostasProva { get; set; } = [];

    public static Dados Carregar(string arquivo)
    {
        var d = JsonSerializer.Deserialize<Dados>(File.ReadAllText(arquivo), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        // Birth dates and ENEM exam years stay as they are.
        int anos = DateTime.Today.Year - d.AnoLetivo;
        d.AnoLetivo += anos;
        d.Instituicoes.ForEach(i => i.AnoCarteirinha += anos);
        d.Notas.ForEach(n => n.Ano += anos);
        d.Frequencias.ForEach(f => (f.Data, f.Hora) = (f.Data.AddYears(anos), f.Hora?.AddYears(anos)));
        d.Calendario.ForEach(e => e.Data = e.Data.AddYears(anos));
        d.Avisos.Concat(d.Materiais).ToList().ForEach(x => x.Data = x.Data?.AddYears(anos));
        d.Videos.ForEach(v => v.Data = v.Data.AddYears(anos));
        d.Provas.ForEach(p => (p.Data, p.Inicio, p.Termino, p.Limite) = (p.Data.AddYears(anos), p.Inicio?.AddYears(anos), p.Termino?.AddYears(anos), p.Limite?.AddYears(anos)));
        d.Notificacoes.Concat(d.Mural).ToList().ForEach(m => m.Data = m.Data?.AddYears(anos));
        d.Noticias.ForEach(n => n.Data = n.Data.AddYears(anos));
        return d;
    }

    /// <summary>Bytes of a file kept in the "arquivos" folder beside dados.json.</summary>
    public static byte[] Arquivo(string nome) =>
        nome == null || nome != Path.GetFileName(nome) ? null : File.Exists(Path.Combine(AppContext.BaseDirectory, "arquivos", nome))
            ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "arquivos", nome)) : null;

    /// <summary>The institution by its code, or a broker's institution by the broker's code (MileZa keeps that as its code).</summary>
    public Instituicao Instituicao(string codigo) => Instituicoes.FirstOrDefault(i => Igual(i.Codigo, codigo))
        ?? Instituicoes.FirstOrDefault(i => Igual(i.Codigo, Usuario(null, codigo, 4)?.CodigoInstituicao));

    /// <summary>A user of one of the types by login: a broker by its code alone, a guardian by the CPF's digits
    /// (MileZa keeps it masked), others as they are, within the institution.</summary>
    public Usuario Usuario(string instituicao, string login, params int[] tipos) => string.IsNullOrEmpty(login) ? null
        : Usuarios.FirstOrDefault(u => tipos.Contains(u.Tipo) && (u.Tipo == 4 ? Igual(u.Login, login)
            : Igual(u.CodigoInstituicao, instituicao) && (u.Tipo == 3 ? Digitos(u.Login) == Digitos(login) : u.Login == login)));

    /// <summary>Login, for both apps: Aluno/Funcionário by matrícula and birth date; Responsável by the student's matrícula,
    /// birth date and CPF (when given) and the guardian's CPF (registered on first access), or without it the student's guardian;
    /// Corretor by Susep and password. Gives the user and the insured, or the status and message of the refusal.</summary>
    public (Usuario Usuario, Segurado Segurado, int Status, string Erro) Entrar(Credencial c)
    {
        var inst = Instituicao(c.CodigoInstituicao?.Trim());
        if (inst == null)
            return (null, null, 404, "Instituição não encontrada.");
        if (c.Tipo == 4)
            return Usuarios.FirstOrDefault(x => x.Tipo == 4 && Igual(x.CodigoInstituicao, inst.Codigo) && x.Susep == c.Susep?.Trim() && x.Senha == c.Senha) is { } corretor
                ? (corretor, null, 200, null) : (null, null, 401, "Susep ou senha inválidos.");
        if (c.Tipo is < 1 or > 3)
            return (null, null, 400, "Tipo de usuário inválido.");
        var s = Segurado(inst.Codigo, c.Matricula);
        if (s is not { Ativo: true })
            return (null, null, 404, "Matrícula não encontrada.");
        if (c.DataNascimento?.Date != s.DataNascimento.Date)
            return (null, null, 401, "A data de nascimento não confere com a matrícula.");
        if (!string.IsNullOrEmpty(c.CpfAluno) && s.Cpf != null && Digitos(c.CpfAluno) != Digitos(s.Cpf))
            return (null, null, 401, "O CPF do aluno não confere com a matrícula.");
        string cpf = c.Tipo == 3 ? Digitos(c.CpfResponsavel) : null;
        var u = string.IsNullOrEmpty(cpf) ? Usuarios.FirstOrDefault(x => x.Tipo == c.Tipo && Igual(x.CodigoInstituicao, inst.Codigo) && x.Matriculas.Contains(s.Matricula))
            : Usuario(inst.Codigo, cpf, 3);
        if (c.Tipo != 3)
            return u != null ? (u, s, 200, null)
                : (null, null, 404, c.Tipo == 1 ? "Esta matrícula não é de um aluno." : "Esta matrícula não é de um funcionário.");
        if (u == null && string.IsNullOrEmpty(cpf))
            return (null, null, 404, "Nenhum responsável cadastrado para este aluno. Informe o nome e o CPF do responsável.");
        if (u == null)
            Usuarios.Add(u = new Usuario { Tipo = 3, CodigoInstituicao = inst.Codigo, Login = cpf, Cpf = c.CpfResponsavel, Nome = c.NomeResponsavel?.Trim(), Email = "", Telefone = "" });
        if (!u.Matriculas.Contains(s.Matricula))
        {
            if (u.Matriculas.Count(m => Segurado(inst.Codigo, m) is { Ativo: true }) >= MaximoDependentes)
                return (null, null, 400, $"Máximo de {MaximoDependentes} dependentes de uma mesma escola.");
            u.Matriculas.Add(s.Matricula);
        }
        return (u, s, 200, null);
    }

    const int MaximoDependentes = 6;

    /// <summary>Codes compare without case.</summary>
    public static bool Igual(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public Segurado Segurado(string instituicao, string matricula) =>
        Segurados.FirstOrDefault(s => Igual(s.CodigoInstituicao, instituicao) && s.Matricula == matricula?.Trim());

    /// <summary>The institution's card template filled with the insured's data; null when there is none.</summary>
    public Carteirinha CarteirinhaDe(Segurado segurado)
    {
        var instituicao = Instituicao(segurado.CodigoInstituicao);
        if (instituicao?.Carteirinha == null || !segurado.TemCarteirinha)
            return null;
        string Preencher(string modelo) => modelo?.Replace("{Nome}", Esc(segurado.Nome)).Replace("{Matricula}", Esc(segurado.Matricula))
            .Replace("{Turma}", Esc(segurado.Turma)).Replace("{Nascimento}", segurado.DataNascimento.ToString("dd/MM/yyyy"))
            .Replace("{Instituicao}", Esc(instituicao.Nome)).Replace("{Ano}", instituicao.AnoCarteirinha.ToString()).Replace("{Logo}", instituicao.Logo ?? "");
        return new Carteirinha { Frente = Preencher(instituicao.Carteirinha.Frente), Verso = Preencher(instituicao.Carteirinha.Verso), Fontes = instituicao.Carteirinha.Fontes };
    }

    static string Esc(string texto) => System.Security.SecurityElement.Escape(texto ?? "");

    /// <summary>Digits only, so masked and plain CPFs compare equal.</summary>
    public static string Digitos(string texto) => texto == null ? null : new string(texto.Where(char.IsDigit).ToArray());

    /// <summary>A record meant for a class (Turma) reaches its students; one without Turma reaches the whole institution.</summary>
    public static bool ParaTurma(string codigoInstituicao, string turma, Segurado segurado) =>
        Igual(codigoInstituicao, segurado.CodigoInstituicao) && (turma == null || turma == segurado.Turma);
}

public class Configuracao
{
    public bool ExibeCantinaSegura { get; set; }
    public bool ExibeDocumentosReembolso { get; set; }
    public bool ExibeBoasVindas { get; set; }
    public bool LoginDemoSimulado { get; set; }
    public int TentativasCompletar { get; set; }
    public bool PediuPemissaoParaNotificacao { get; set; }
}

public class TermoUso
{
    public string Titulo { get; set; }
    public string Texto { get; set; }
    public string Versao { get; set; }
}

public class Instituicao
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public string Logo { get; set; }
    public string Site { get; set; }
    public string Seguradora { get; set; }
    public bool TemPriratro { get; set; }
    public bool TemEducacional { get; set; }
    public bool ExibeSite { get; set; }
    public bool ExibeCantinaSegura { get; set; }
    public bool ExibeEnem { get; set; }
    public bool ExibeCalendario { get; set; }
    public bool ExibeProtecoes { get; set; }
    public bool ExibeRede { get; set; }
    public bool ExibeCircular { get; set; }
    public bool ExibeMaterial { get; set; }
    public bool ExibeMural { get; set; }
    public bool ExibeNotificacao { get; set; }
    public bool ExibeNotas { get; set; }
    public bool ExibeFrequencia { get; set; }
    public bool ExibeVideos { get; set; }
    public bool ExibeProvas { get; set; }
    public bool ExibeSelfie { get; set; }
    public bool ExibeDocumentosReembolso { get; set; }
    public bool ExibeBoasVindas { get; set; }
    public bool ExibeProducao { get; set; }
    /// <summary>Names of the grading periods, in column order (Nota.Avaliacao is 1-based).</summary>
    public List<string> Avaliacoes { get; set; } = [];
    /// <summary>Card template; {Nome}, {Matricula}, {Turma}, {Nascimento}, {Instituicao}, {Ano}, {Logo} are filled per insured.</summary>
    public Carteirinha Carteirinha { get; set; }
    public int AnoCarteirinha { get; set; }
    public string Protecoes { get; set; }
    public string BoasVindas { get; set; }
    /// <summary>Sponsor advert MileZa shows at start: base64 image and the address a tap opens.</summary>
    public string Propaganda { get; set; }
    public string PropagandaUrl { get; set; }
}

public class Carteirinha
{
    public string Frente { get; set; }
    public string Verso { get; set; }
    public List<Fonte> Fontes { get; set; } = [];
}

public class Fonte
{
    public string Familia { get; set; }
    public string Dados { get; set; }
}

/// <summary>Tipo: 1 Aluno, 2 Funcionário, 3 Responsável, 4 Corretor.</summary>
public class Usuario
{
    public int Tipo { get; set; }
    public string CodigoInstituicao { get; set; }
    public string Login { get; set; }
    public string Senha { get; set; }
    public string Susep { get; set; }
    public string Nome { get; set; }
    public string Cpf { get; set; }
    public string Email { get; set; }
    public string Telefone { get; set; }
    public bool TemWhatsapp { get; set; }
    public bool Bloqueado { get; set; }
    public bool Confirmado { get; set; } = true;
    /// <summary>Matrículas of the insured this user sees (own one, or the dependants of a Responsável).</summary>
    public List<string> Matriculas { get; set; } = [];
}

public class Segurado
{
    public string CodigoInstituicao { get; set; }
    public string Matricula { get; set; }
    public string Nome { get; set; }
    public string Turma { get; set; }
    public DateTime DataNascimento { get; set; }
    public string Cpf { get; set; }
    public bool Ativo { get; set; }
    public bool TemCarteirinha { get; set; } = true;
    public string CantinaSegura { get; set; }
}

public class Nota
{
    public string CodigoInstituicao { get; set; }
    public string Matricula { get; set; }
    public int Ano { get; set; }
    public int Avaliacao { get; set; }
    public string Disciplina { get; set; }
    public string Valor { get; set; }
}

/// <summary>Situacao: Presente, Atraso or Falta.</summary>
public class Frequencia
{
    public string CodigoInstituicao { get; set; }
    public string Matricula { get; set; }
    public DateTime Data { get; set; }
    public DateTime? Hora { get; set; }
    public string Situacao { get; set; }
}

public class Evento
{
    public string CodigoInstituicao { get; set; }
    public DateTime Data { get; set; }
    public string Titulo { get; set; }
    public int Tipo { get; set; }
}

/// <summary>A notice (circular) or a complementary material; Arquivo names its file in "arquivos".</summary>
public class Documento
{
    public string CodigoInstituicao { get; set; }
    public string Turma { get; set; }
    public int Id { get; set; }
    public string Titulo { get; set; }
    public string Descricao { get; set; }
    public string Arquivo { get; set; }
    public DateTime? Data { get; set; }
    public bool Lido { get; set; }
}

public class Video
{
    public string CodigoInstituicao { get; set; }
    public string Turma { get; set; }
    public int Id { get; set; }
    public string Titulo { get; set; }
    public string Assunto { get; set; }
    public string Url { get; set; }
    public DateTime Data { get; set; }
}

public class Prova
{
    public string CodigoInstituicao { get; set; }
    public string Turma { get; set; }
    public int Id { get; set; }
    public string Titulo { get; set; }
    public string Assunto { get; set; }
    public TimeSpan? Tempo { get; set; }
    public DateTime? Inicio { get; set; }
    public DateTime? Termino { get; set; }
    public DateTime? Limite { get; set; }
    public DateTime Data { get; set; }
    public List<QuestaoProva> Questoes { get; set; } = [];
}

public class QuestaoProva
{
    public int Numero { get; set; }
    public int Ordem { get; set; }
    public string Enunciado { get; set; }
    public string AlternativaA { get; set; }
    public string AlternativaB { get; set; }
    public string AlternativaC { get; set; }
    public string AlternativaD { get; set; }
    public string AlternativaE { get; set; }
    public string Gabarito { get; set; }
}

/// <summary>A notification or a mural message for one insured.</summary>
public class MensagemSegurado
{
    public string CodigoInstituicao { get; set; }
    public string Matricula { get; set; }
    public int Id { get; set; }
    public string Titulo { get; set; }
    public string Mensagem { get; set; }
    public DateTime? Data { get; set; }
    public bool Lido { get; set; }
}

public class Credenciado
{
    public string CodigoInstituicao { get; set; }
    public string Estado { get; set; }
    public string NomeEstado { get; set; }
    public string Cidade { get; set; }
    public string Bairro { get; set; }
    public string Nome { get; set; }
    public string Tipo { get; set; }
}

public class DocumentoReembolso
{
    public string CodigoInstituicao { get; set; }
    public int Id { get; set; }
    public string Nome { get; set; }
    public string Arquivo { get; set; }
}

public class Noticia
{
    public int Id { get; set; }
    public int Origem { get; set; }
    public string Titulo { get; set; }
    public string Resumo { get; set; }
    public DateTime Data { get; set; }
    public string TituloInterno { get; set; }
    public string Texto { get; set; }
}

/// <summary>An ENEM subject (Pai = area 1-4) or topic (Pai = subject).</summary>
public class ItemEnem
{
    public int Id { get; set; }
    public int Pai { get; set; }
    public string Nome { get; set; }
}

public class QuestaoEnem
{
    public int Ano { get; set; }
    public int IdArea { get; set; }
    public int IdDisciplina { get; set; }
    public int IdAssunto { get; set; }
    public int Numero { get; set; }
    public string Enunciado { get; set; }
    public string AlternativaA { get; set; }
    public string AlternativaB { get; set; }
    public string AlternativaC { get; set; }
    public string AlternativaD { get; set; }
    public string AlternativaE { get; set; }
    public string Resposta { get; set; }
}

public class Acesso
{
    public string CodigoInstituicao { get; set; }
    public string Login { get; set; }
    public int Tipo { get; set; }
    public string Plataforma { get; set; }
    public string Versao { get; set; }
    public DateTime Data { get; set; }
}

public class Foto
{
    public string CodigoInstituicao { get; set; }
    public string Matricula { get; set; }
    public byte[] Conteudo { get; set; }
    public DateTime Data { get; set; }
}

/// <summary>A user's answers to an online test, as MileZa sends them (one letter a question, empty if unanswered).</summary>
public class RespostaProva
{
    public string CodigoInstituicao { get; set; }
    public string Login { get; set; }
    public int Id { get; set; }
    public List<string> Respostas { get; set; }
    public DateTime Data { get; set; }
}
