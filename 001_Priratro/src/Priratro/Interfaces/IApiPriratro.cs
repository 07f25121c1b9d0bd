/*
 * Declares the HTTP contract the app uses to reach its backend, one method per versioned "/1.0"
 * route. Refit generates the client: it fills each {placeholder} from the parameter with the same
 * name, serializes [Body] arguments, and deserializes responses into the model types. Most routes
 * are scoped by an institution string plus a user, segurado or matricula string. Methods typed as
 * plain Task ignore the response body. Those returning HttpContent hand the raw response to the
 * caller, who must read and dispose it.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Priratro.Models;
using Refit;

namespace Priratro.Interfaces
{
    /// <summary>
    /// Sitting on the interface rather than on a method, this header is added to every request the
    /// generated client sends.
    /// </summary>
    [Headers("User-Agent: PriratroApp")]
    internal interface IApiPriratro
    {
        [Get("/1.0/configuracao")]
        Task<Configuracao> GetConfiguracao();

        /// <summary>
        /// The credential is serialized into the request body, while plataforma and versao travel
        /// in the query string. A non-success status makes the Refit call throw ApiException, so a
        /// failed login surfaces as an exception rather than a null Usuario.
        /// </summary>
        [Post("/1.0/login?plataforma={plataforma}&versao={versao}")]
        Task<Usuario> PostCredencial([Body] Credencial credencial, int plataforma, string versao);
        #region Usuários

        [Get("/1.0/instituicoes/{instituicao}")]
        Task<Instituicao> GetInstituicao(string instituicao);

        [Get("/1.0/instituicoes/{instituicao}/usuarios/{usuario}")]
        Task<Usuario> GetUsuario(string instituicao, string usuario);

        /// <summary>
        /// Only completion or an exception can be observed here, because the response body is
        /// discarded.
        /// </summary>
        [Post("/1.0/instituicoes/{instituicao}/usuarios/{usuario}")]
        Task PostUsuario(string instituicao, string usuario, [Body] Credencial credencial);

        /// <summary>
        /// This route carries the same platform and version query pair as login, alongside a
        /// credential body.
        /// </summary>
        [Post("/1.0/instituicoes/{instituicao}/usuarios/{usuario}/acesso?plataforma={plataforma}&versao={versao}")]
        Task PostAcesso(string instituicao, string usuario, [Body] Credencial credencial, int plataforma, string versao);
        #endregion

        [Get("/1.0/instituicoes/{instituicao}/segurados/{segurado}")]
        Task<Segurado> GetSegurado(string instituicao, string segurado);

        #region HOME
        [Get("/1.0/corretores/{corretor}")]
        Task<Usuario> GetCorretor(string corretor);

        [Get("/1.0/termouso")]
        Task<TermoUso> GetTermosUsoAplicativo();

        [Get("/1.0/noticias")]
        Task<List<Noticia>> GetNoticias();

        /// <summary>
        /// Because origem has no placeholder in the route, Refit appends it as a query parameter.
        /// For example, GetNoticia(5, 2) requests /1.0/noticias/5?origem=2.
        /// </summary>
        [Get("/1.0/noticias/{noticia}")]
        Task<Noticia> GetNoticia(int noticia, int origem);
        #endregion

        #region CADASTRO
        [Get("/1.0/instituicoes/{instituicao}/segurados/{segurado}/permiteenviarfoto")]
        Task<Autorizacao> GetPermiteEnviarFoto(string instituicao, string segurado);

        /// <summary>
        /// The photo is sent as a single multipart form part delimited by this fixed boundary
        /// string. The StreamPart supplies the stream, file name and content type. Its stream is
        /// read while the request is sent, so it must stay open until the task completes.
        /// </summary>
        [Multipart("----MyGreatBoundary")]
        [Post("/1.0/instituicoes/{instituicao}/segurados/{segurado}/enviarfoto")]
        Task PostEnviarFoto(string instituicao, string segurado, StreamPart foto);
        #endregion

        #region ENEM
        [Get("/1.0/enem/anos")]
        Task<List<int>> GetAnosEnem();

        /// <summary>
        /// Each result pairs an int id with its display text, filtered by both ano and area.
        /// </summary>
        [Get("/1.0/enem/disciplinas?ano={ano}&area={area}")]
        Task<List<IdValueItem<int, string>>> GetDisciplinasEnem(int ano, int area);

        [Get("/1.0/enem/assuntos?ano={ano}&area={area}&disciplina={disciplina}")]
        Task<List<IdValueItem<int, string>>> GetAssuntosEnem(int ano, int area, int disciplina);

        /// <summary>
        /// Only ano and area are in the template. disciplina and assunto are added as extra query
        /// parameters, so the same route can return a whole area or narrow it to a subject and
        /// topic.
        /// </summary>
        [Get("/1.0/enem/questoes?ano={ano}&area={area}")]
        Task<List<QuestaoEnem>> GetQuestoesEnem(int ano, int area, int? disciplina, int? assunto);
        #endregion

        #region Calendario

        [Get("/1.0/instituicoes/{instituicao}/calendario?ano={ano}")]
        Task<List<Agenda>> GetCalendario(string instituicao, int ano);

        #endregion CALENDÁRIO

        /// <summary>
        /// Typed as string, the response body comes back as raw text with no model deserialization,
        /// and parsing is left to the caller.
        /// </summary>
        [Get("/1.0/cantinasegura?instituicao={instituicao}&matricula={matricula}")]
        Task<string> GetCantinaSegura(string instituicao, string matricula);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/notificacoes")]
        Task<List<Notificacao>> GetNotificacoes(string instituicao, string matricula);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/protecoes")]
        Task<string> GetProtecoes(string instituicao, string matricula);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/materiais")]
        Task<List<Material>> GetMateriais(string instituicao, string matricula);

        /// <summary>
        /// The material file is returned as raw HttpContent for the caller to stream or save.
        /// </summary>
        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/materiais/{id}")]
        Task<HttpContent> GetMaterial(string instituicao, string matricula, int id);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/avisos")]
        Task<List<Aviso>> GetAvisos(string instituicao, string matricula);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/avisos/{id}")]
        Task<HttpContent> GetAviso(string instituicao, string matricula, int id);

        /// <summary>
        /// Retorna a lista de estados da instituição.
        /// </summary>
        /// <returns>A lista de Itens retornada pelo método.</returns>
        [Get("/1.0/instituicoes/{instituicao}/credenciados/estados")]
        Task<List<IdValueItem<string, string>>> GetEstadosCredenciados(string instituicao);

        /// <summary>
        /// Retorna a lista de cidades de um determinado estado.
        /// </summary>
        /// <param name="estado">Estado onde a cidade se localiza.</param>
        /// <returns>Lista filtrada por estado.</returns>
        [Get("/1.0/instituicoes/{instituicao}/credenciados/cidades?estado={estado}")]
        Task<List<string>> GetCidadesCredenciados(string instituicao, string estado);

        /// <summary>
        /// This takes the same estado filter as GetCidadesCredenciados, plus a city name of the
        /// kind that method returns.
        /// </summary>
        [Get("/1.0/instituicoes/{instituicao}/credenciados?estado={estado}&cidade={cidade}")]
        Task<List<Credenciado>> GetCredenciados(string instituicao, string estado, string cidade);

        [Get("/1.0/instituicoes/{instituicao}/documentosreembolso")]
        Task<List<DocumentoReembolso>> GetDocumentoReembolsos(string instituicao);

        [Get("/1.0/instituicoes/{instituicao}/documentosreembolso/{id}")]
        Task<HttpContent> GetDocumentoReembolso(string instituicao, int id);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/videos")]
        Task<List<Video>> GetVideos(string instituicao, string matricula);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/mural")]
        Task<List<MensagemMural>> GetMural(string instituicao, string matricula);

        /// <summary>
        /// The month and year go in the query string as plain ints, for example mes=3 yields
        /// ?mes=3&amp;ano=... for the given year.
        /// </summary>
        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/Frequencia?mes={mes}&ano={ano}")]
        Task<List<Frequencia>> GetFrequencia(string instituicao, string matricula, int mes, int ano);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/Boletim?ano={ano}")]
        Task<Boletim> GetBoletim(string instituicao, string matricula, int ano);

        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/Provas?ano={ano}")]
        Task<List<Prova>> GetProvas(string instituicao, string matricula, int ano);

        /// <summary>
        /// The id is the exam identifier from the items GetProvas returns, and the response is that
        /// exam's question list.
        /// </summary>
        [Get("/1.0/instituicoes/{instituicao}/segurados/{matricula}/Provas/{id}")]
        Task<List<QuestaoProva>> GetQuestoesProva(string instituicao, string matricula, int id);

        [Get("/1.0/instituicoes/{instituicao}/boasvindas")]
        Task<HttpContent> GetBoasVindas(string instituicao);

        /// <summary>
        /// The credential is sent as the body, and the Segurado deserialized from the response is
        /// returned.
        /// </summary>
        [Post("/1.0/instituicoes/{instituicao}/usuarios/{usuario}/dependentes")]
        Task<Segurado> PostDependente(string instituicao, string usuario, [Body] Credencial credencial);

        [Get("/1.0/corretores/manual")]
        Task<HttpContent> GetManualCorretor();

        [Get("/1.0/corretores/tutorialinclusao")]
        Task<HttpContent> GetTutorialInclusao();

        [Get("/1.0/banco")]
        Task<HttpContent> GetBanco();

        /// <summary>
        /// The push token string is passed as the request body, and no response content is read.
        /// </summary>
        [Post("/1.0/instituicoes/{instituicao}/usuarios/{usuario}/token")]
        Task PostFirebaseToken(string instituicao, string usuario, [Body] string token);
    }
}
