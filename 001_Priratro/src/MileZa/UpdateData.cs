/*
 * Keeps the app's local database in step with a SOAP web service, one section at a time: user
 * profile and feature flags, logo, student cards, calendar events, circulars, materials, videos,
 * exams, notifications, grades and attendance. A single shared object holds one in-memory stamp
 * per section, and Run fetches a section only when its stamp is unset or more than three minutes
 * old; ResetDatas clears stamps to force a fetch. Most Update methods read the first Usuario row,
 * open a transaction on the shared Connection, post one or more requests carrying a token header,
 * parse the XML reply, and insert or update rows, rolling back and returning Erro on any
 * exception. The server cut-off saved by InformaAtualizado as the ULTIMA_ATUALIZACAO parameter is
 * loaded at the start of each Run and sent with incremental requests, except where a table or a
 * student's rows are still empty. Changes also set Novo flags, raise the menu's new-item counters
 * and redraw open pages when the main page exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MileZa.Utils;
using Plugin.LocalNotifications;
using Plugin.FirebasePushNotification;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using MileZa.Models;
using MileZa.Interfaces;
using Xamarin.Forms;
using static MileZa.Database;

namespace MileZa
{
    /// <summary>
    /// Only one instance exists per process, because the constructor is private and Instance hands
    /// out a single shared object. The section stamps and the passe task live on that object, so
    /// every caller's Run sees the same three-minute windows and waits on the same background pass.
    /// </summary>
    public class UpdateData
    {
        /// <summary>
        /// Every SOAP request in this class posts to this single endpoint, whatever its method
        /// name.
        /// </summary>
        private const string UrlServico = "https://www.servidor.example/aplicativo/v2/aplicativo.asmx";
        /// <summary>
        /// Namespace passed to SoapClient with each call, together with the method name such as
        /// Usuario or Notas.
        /// </summary>
        private const string NamespaceServico = "http://servicos.example/";
        /// <summary>
        /// Sent as the Token value inside the Authentication header entry of every request.
        /// </summary>
        private const string TokenServico = "YOUR_API_TOKEN";

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static UpdateData _instance = null;

        /// <summary>
        /// Cut-off text sent as UltimaAtualizacao by the incremental calls. It starts as the same
        /// fixed stamp the Update methods send for a full fetch, and Run replaces it with the
        /// stored ULTIMA_ATUALIZACAO parameter when that row exists. The text is passed on verbatim
        /// and is never parsed here.
        /// </summary>
        private string ultimaAtualizacao = "2018-01-01T00:00:00";

        public static UpdateData Instance
        {
            get
            {
                // Lazy creation: the object is built on the first read, and every later read
                // returns the same reference.
                if (_instance == null)
                    _instance = new UpdateData();
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private UpdateData()
        {
        }
        
        public enum Elementos
        {
            Todos = 0,
            Carteirinha = 1,
            Eventos = 2,
            Circulares = 3,
            Materiais = 4,
            Notificacoes = 5,
            Bloqueado = 6,
            Notas = 7,
            Frequencias = 8,
            Videos = 9,
            Provas = 10
        }

        /// <summary>
        /// Outcome of an update. Erro covers an exception during a call, a parse or a write, and
        /// also a Run with no stored user. Atualizado means local rows changed. Mantido means
        /// nothing changed or the section was skipped inside its window. Bloqueado comes only from
        /// the block check.
        /// </summary>
        public enum Resultados
        {
            Erro = 0,
            Atualizado = 1,
            Mantido = 2,
            Bloqueado = 3
        }

        /// <summary>
        /// Local clock time of the last attempt for each section, held in memory only. Null means
        /// the next Run fetches that section; otherwise the section is fetched once more than three
        /// minutes have passed. The stamp is set after the call whatever it returned, so an Erro
        /// also starts the wait.
        /// </summary>
        private DateTime? ultimaAtualizacaoUsuario = null;
        private DateTime? ultimaAtualizacaoLogo = null;
        private DateTime? ultimaAtualizacaoCarteirinha = null;
        private DateTime? ultimaAtualizacaoEventos = null;
        private DateTime? ultimaAtualizacaoCirculares = null;
        private DateTime? ultimaAtualizacaoMateriais = null;
        private DateTime? ultimaAtualizacaoNotificacoes = null;
        private DateTime? ultimaAtualizacaoNotas = null;
        private DateTime? ultimaAtualizacaoFrequencias = null;
        private DateTime? ultimaAtualizacaoVideos = null;
        private DateTime? ultimaAtualizacaoProvas = null;

        /// <summary>
        /// The background pass of the last single-section Run. The next Run waits for it, so two
        /// passes never share the connection and the stamps at once.
        /// </summary>
        private Task passe = Task.CompletedTask;

        public void ResetDatas(Elementos elemento = Elementos.Todos)
        {
            if (elemento == Elementos.Todos)
            {
                ultimaAtualizacaoUsuario = null;
                ultimaAtualizacaoLogo = null;
            }
            if (elemento == Elementos.Todos || (elemento == Elementos.Carteirinha)) ultimaAtualizacaoCarteirinha = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Eventos)) ultimaAtualizacaoEventos = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Circulares)) ultimaAtualizacaoCirculares = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Materiais)) ultimaAtualizacaoMateriais = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Notificacoes)) ultimaAtualizacaoNotificacoes = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Notas)) ultimaAtualizacaoNotas = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Frequencias)) ultimaAtualizacaoFrequencias = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Videos)) ultimaAtualizacaoVideos = null;
            if (elemento == Elementos.Todos || (elemento == Elementos.Provas)) ultimaAtualizacaoProvas = null;
        }

        public async Task<Resultados> Run(Elementos elemento = Elementos.Todos)
        {
            Resultados resultado = Resultados.Erro;
            // A failure inside the earlier pass is not passed on to this Run.
            try { await passe; } catch { }
            // Every Update method reads fields of the first Usuario row, so without a stored user
            // Run returns Erro before any request is made and before any stamp is touched.
            if (Connection.Table<Usuario>().FirstOrDefault() == null)
            {
                return resultado;
            }
            // The block check returns directly: no stamps are read or set, the cut-off is not
            // loaded, and neither the version check nor InformaAtualizado runs.
            if (elemento == Elementos.Bloqueado)
            {
                return await UpdateBloqueado();
            }
            // Loads the server cut-off stored by the last successful InformaAtualizado. When the
            // row is missing, the field keeps its current value: the fixed default in a fresh
            // process, or the value from an earlier Run.
            Parametro parametro = Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "ULTIMA_ATUALIZACAO");
            if (parametro != null)
            {
                ultimaAtualizacao = parametro.Valor;
            }
            // Profile and flags are refreshed first, for any section choice, and the result is
            // discarded. Because this runs before the sections, class changes it stores are
            // already in place when later calls send aluno.Turma. The test is strict: with a stamp
            // of 10:00:00, a Run at 10:02 skips, one at 10:03:00 still skips, and one at 10:03:01
            // fetches.
            if (ultimaAtualizacaoUsuario == null || ((DateTime)ultimaAtualizacaoUsuario).AddMinutes(3) < DateTime.Now)
            {
                await UpdateUsuario();
                ultimaAtualizacaoUsuario = DateTime.Now;
            }
            // The logo follows the same three-minute rule. Its result is ignored as well, and the
            // stamp is set even when the call failed.
            if (ultimaAtualizacaoLogo == null || ((DateTime)ultimaAtualizacaoLogo).AddMinutes(3) < DateTime.Now)
            {
                await UpdateLogo();
                ultimaAtualizacaoLogo = DateTime.Now;
            }
            if (elemento == Elementos.Todos || (elemento == Elementos.Carteirinha))
            {
                if (ultimaAtualizacaoCarteirinha == null || ((DateTime)ultimaAtualizacaoCarteirinha).AddMinutes(3) < DateTime.Now)
                {
                    var crtResultado = await UpdateCarteirinha();
                    if (elemento == Elementos.Carteirinha || (elemento == Elementos.Todos && crtResultado == Resultados.Atualizado))
                    {
                        resultado = crtResultado;
                    }
                    // Stamped after the call, so a failed fetch is not retried until the window
                    // passes or ResetDatas clears the stamp.
                    ultimaAtualizacaoCarteirinha = DateTime.Now;
                }
                else
                {
                    // The section is not due, so no request is made and resultado becomes Mantido.
                    resultado = Resultados.Mantido;
                }
            }
            // Events come from one institution-wide request rather than one per student, so this
            // block costs a single call.
            if (elemento == Elementos.Todos || (elemento == Elementos.Eventos))
            {
                if (ultimaAtualizacaoEventos == null || ((DateTime)ultimaAtualizacaoEventos).AddMinutes(3) < DateTime.Now)
                {
                    Resultados evtResultado = await UpdateEventos();
                    if (elemento == Elementos.Eventos || (elemento == Elementos.Todos && evtResultado == Resultados.Atualizado))
                    {
                        resultado = evtResultado;
                    }
                    ultimaAtualizacaoEventos = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Circulars are requested once per stored student, using each student's class.
            if (elemento == Elementos.Todos || (elemento == Elementos.Circulares))
            {
                if (ultimaAtualizacaoCirculares == null || ((DateTime)ultimaAtualizacaoCirculares).AddMinutes(3) < DateTime.Now)
                {
                    var cirResultado = await UpdateCirculares();
                    if (elemento == Elementos.Circulares || (elemento == Elementos.Todos && cirResultado == Resultados.Atualizado))
                    {
                        resultado = cirResultado;
                    }
                    ultimaAtualizacaoCirculares = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Materials use a single request built from the first stored student's institution and
            // class.
            if (elemento == Elementos.Todos || (elemento == Elementos.Materiais))
            {
                if (ultimaAtualizacaoMateriais == null || ((DateTime)ultimaAtualizacaoMateriais).AddMinutes(3) < DateTime.Now)
                {
                    var mtrResultado = await UpdateMateriais();
                    if (elemento == Elementos.Materiais || (elemento == Elementos.Todos && mtrResultado == Resultados.Atualizado))
                    {
                        resultado = mtrResultado;
                    }
                    ultimaAtualizacaoMateriais = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Videos are requested once, with the user's login and the first stored student's
            // class.
            if (elemento == Elementos.Todos || (elemento == Elementos.Videos))
            {
                if (ultimaAtualizacaoVideos == null || ((DateTime)ultimaAtualizacaoVideos).AddMinutes(3) < DateTime.Now)
                {
                    var vidResultado = await UpdateVideos();
                    if (elemento == Elementos.Videos || (elemento == Elementos.Todos && vidResultado == Resultados.Atualizado))
                    {
                        resultado = vidResultado;
                    }
                    ultimaAtualizacaoVideos = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Exams use the same inputs as videos, again in a single request.
            if (elemento == Elementos.Todos || (elemento == Elementos.Provas))
            {
                if (ultimaAtualizacaoProvas == null || ((DateTime)ultimaAtualizacaoProvas).AddMinutes(3) < DateTime.Now)
                {
                    var prvResultado = await UpdateProvas();
                    if (elemento == Elementos.Provas || (elemento == Elementos.Todos && prvResultado == Resultados.Atualizado))
                    {
                        resultado = prvResultado;
                    }
                    ultimaAtualizacaoProvas = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Notifications take one request per student for student and guardian accounts, and a
            // single request for other user types.
            if (elemento == Elementos.Todos || (elemento == Elementos.Notificacoes))
            {
                if (ultimaAtualizacaoNotificacoes == null || ((DateTime)ultimaAtualizacaoNotificacoes).AddMinutes(3) < DateTime.Now)
                {
                    var ntfResultado = await UpdateNotificacoes();
                    if (elemento == Elementos.Notificacoes || (elemento == Elementos.Todos && ntfResultado == Resultados.Atualizado))
                    {
                        resultado = ntfResultado;
                    }
                    ultimaAtualizacaoNotificacoes = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Grades, and attendance below, are fetched per student, each request with a cut-off
            // chosen from that student's stored rows.
            if (elemento == Elementos.Todos || (elemento == Elementos.Notas))
            {
                if (ultimaAtualizacaoNotas == null || ((DateTime)ultimaAtualizacaoNotas).AddMinutes(3) < DateTime.Now)
                {
                    var ntsResultado = await UpdateNotas();
                    if (elemento == Elementos.Notas || (elemento == Elementos.Todos && ntsResultado == Resultados.Atualizado))
                    {
                        resultado = ntsResultado;
                    }
                    ultimaAtualizacaoNotas = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            if (elemento == Elementos.Todos || (elemento == Elementos.Frequencias))
            {
                if (ultimaAtualizacaoFrequencias == null || ((DateTime)ultimaAtualizacaoFrequencias).AddMinutes(3) < DateTime.Now)
                {
                    var frqResultado = await UpdateFrequencias();
                    if (elemento == Elementos.Frequencias || (elemento == Elementos.Todos && frqResultado == Resultados.Atualizado))
                    {
                        resultado = frqResultado;
                    }
                    ultimaAtualizacaoFrequencias = DateTime.Now;
                }
                else
                {
                    resultado = Resultados.Mantido;
                }
            }
            // Runs after every Run other than Bloqueado, whatever the windows say, and its result
            // is discarded. While the store build is newer, each Run shows the notice again.
            await UpdateVersaoLoja();
            // Reports this device to the server and saves the returned cut-off as
            // ULTIMA_ATUALIZACAO. The field ultimaAtualizacao is not changed, so the new value
            // takes effect only when the next Run reads the parameter at its start.
            await InformaAtualizado();
            // Task.Factory.StartNew with an async lambda produces a Task<Task>. The Unwrap at the
            // end of the block gives passe a task that completes only when the whole lambda, every
            // await included, has finished. Without it, awaiting passe would finish as soon as the
            // lambda reached its first await.
            if (elemento != Elementos.Todos)
            {
                // This background pass runs only after a single-section Run. It checks the block
                // status and refreshes every other section whose three-minute window has passed.
                // Run returns resultado without waiting for this pass, and exceptions thrown inside
                // it do not reach the caller; the next Run waits for it before it starts.
                passe = Task.Factory.StartNew(async () =>
                {
                    // In the pass the block check only refreshes the BLOQUEADO parameter; its
                    // result goes nowhere.
                    await UpdateBloqueado();
                    // The section just handled in the foreground is left out. Every other section
                    // still obeys its own window, so a section fetched within the last three
                    // minutes is not requested again.
                    if (elemento != Elementos.Carteirinha)
                    {
                        if (ultimaAtualizacaoCarteirinha == null || ((DateTime)ultimaAtualizacaoCarteirinha).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateCarteirinha();
                            ultimaAtualizacaoCarteirinha = DateTime.Now;
                        }
                    }
                    // The remaining blocks repeat that rule in the same order as the foreground.
                    // No result is collected, and each stamp is set after its call.
                    if (elemento != Elementos.Eventos)
                    {
                        if (ultimaAtualizacaoEventos == null || ((DateTime)ultimaAtualizacaoEventos).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateEventos();
                            ultimaAtualizacaoEventos = DateTime.Now;
                        }
                    }
                    if (elemento != Elementos.Circulares)
                    {
                        if (ultimaAtualizacaoCirculares == null || ((DateTime)ultimaAtualizacaoCirculares).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateCirculares();
                            ultimaAtualizacaoCirculares = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Materiais))
                    {
                        if (ultimaAtualizacaoMateriais == null || ((DateTime)ultimaAtualizacaoMateriais).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateMateriais();
                            ultimaAtualizacaoMateriais = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Videos))
                    {
                        if (ultimaAtualizacaoVideos == null || ((DateTime)ultimaAtualizacaoVideos).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateVideos();
                            ultimaAtualizacaoVideos = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Provas))
                    {
                        if (ultimaAtualizacaoProvas == null || ((DateTime)ultimaAtualizacaoProvas).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateProvas();
                            ultimaAtualizacaoProvas = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Notificacoes))
                    {
                        if (ultimaAtualizacaoNotificacoes == null || ((DateTime)ultimaAtualizacaoNotificacoes).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateNotificacoes();
                            ultimaAtualizacaoNotificacoes = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Notas))
                    {
                        if (ultimaAtualizacaoNotas == null || ((DateTime)ultimaAtualizacaoNotas).AddMinutes(3) < DateTime.Now)
                        {
                            await UpdateNotas();
                            ultimaAtualizacaoNotas = DateTime.Now;
                        }
                    }
                    if (elemento == Elementos.Todos || (elemento != Elementos.Frequencias))
                    {
                        if (ultimaAtualizacaoFrequencias == null || ((DateTime)ultimaAtualizacaoFrequencias).AddMinutes(3) < DateTime.Now)
                        {
                            // The pass ends with attendance. When this call returns, passe
                            // completes and a waiting Run may start.
                            await UpdateFrequencias();
                            ultimaAtualizacaoFrequencias = DateTime.Now;
                        }
                    }
                }).Unwrap();
            }
            // Returned while the background pass may still be running; the caller sees only the
            // foreground outcome.
            return resultado;
        }

        /// <summary>
        /// Asks the Liberado method whether this user and app build may use the app. A reply whose
        /// Sucesso text is not exactly true yields Bloqueado and stores the Dados text as the
        /// BLOQUEADO parameter. A true reply deletes that parameter if it exists. Any exception,
        /// including a missing element in the reply, yields Erro.
        /// </summary>
        private async Task<Resultados> UpdateBloqueado()
        {
            // Read outside the try block; Run has already checked that a user row exists before it
            // calls this method.
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            try
            {
                // Fetched before the request so the same row can be updated or deleted after the
                // reply, instead of a second BLOQUEADO row being added.
                Parametro parametroBloqueado = Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "BLOQUEADO");
                SoapClient soap = new SoapClient();
                // Sends the institution code, the user type as its integer value, the login, the
                // runtime platform name and the app build number.
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Liberado",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "Tipo", (int)usuario.Tipo },
                                                                { "Login", usuario.Login },
                                                                { "Plataforma", Device.RuntimePlatform },
                                                                { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                // XElement.Element returns null for a missing child, so a reply without
                // LiberadoResult or Sucesso fails on .Value and ends in the catch as Erro.
                XElement dadosLiberado = resultXml.Element("LiberadoResult");
                if (dadosLiberado.Element("Sucesso").Value != "true")
                {
                    resultado = Resultados.Bloqueado;
                    // The Dados text becomes the block message and replaces any earlier one.
                    string mensagemBloqueio = dadosLiberado.Element("Dados").Value;
                    if (parametroBloqueado == null)
                    {
                        Connection.Insert(new Parametro()
                        {
                            Nome = "BLOQUEADO",
                            Valor = mensagemBloqueio
                        });
                    }
                    else
                    {
                        parametroBloqueado.Valor = mensagemBloqueio;
                        Connection.Update(parametroBloqueado);
                    }
                }
                else if (parametroBloqueado != null) {
                    // Released: the stored block message row is deleted.
                    Connection.Delete(parametroBloqueado);
                }
                Connection.Commit();
            }
            catch (Exception)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Re-reads the profile using the stored login and password, and syncs three things inside
        /// one transaction: the user row (name, site and feature flags), the stored students
        /// (class, name, birth date, insurer and active state), and the ordered list of assessment
        /// names. It returns Atualizado when any of these changed. A reply without Sucesso true
        /// changes nothing and returns Mantido.
        /// </summary>
        private async Task<Resultados> UpdateUsuario()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            // The transaction starts before the student list is read and covers every write below;
            // the catch rolls all of them back together.
            Connection.BeginTransaction();
            // Every locally stored registration number is sent in the Matriculas list.
            List<string> matriculas = new List<string>();
            foreach (var aluno in Connection.Table<Aluno>())
            {
                matriculas.Add(aluno.Matricula);
            }
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Usuario",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "Codigo",  usuario.CodigoInstituicao},
                                                                { "Tipo", (int)usuario.Tipo },
                                                                { "Login", usuario.Login },
                                                                { "Senha", usuario.Senha },
                                                                { "Matriculas", matriculas }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosUsuario = resultXml.Element("UsuarioResult");
                if (dadosUsuario.Element("Sucesso").Value == "true")
                {
                    // From here dadosUsuario points at the Dados element. Every child read below
                    // except Site must exist; otherwise .Value throws and the whole update returns
                    // Erro.
                    dadosUsuario = dadosUsuario.Element("Dados");
                    var dadosSite = dadosUsuario.Element("Site");
                    // Site is optional. A missing element becomes the empty string, which is what
                    // gets compared with SiteInstituicao and stored in it.
                    var site = dadosSite == null ? "" : dadosSite.Value;
                    var nome = dadosUsuario.Element("Nome").Value;
                    var alunos = dadosUsuario.Element("Alunos").Elements("Aluno");
                    var avaliacoes = dadosUsuario.Element("Avaliacoes").Elements("Avaliacao");
                    // A flag is true only when its text is exactly true; any other text, including
                    // True, reads as false.
                    var exibeSite = dadosUsuario.Element("ExibeSite").Value == "true";
                    var exibeCantinaSegura = dadosUsuario.Element("ExibeCantinaSegura").Value == "true";
                    var exibeEnem = dadosUsuario.Element("ExibeEnem").Value == "true";
                    var crtExibeCalendario = dadosUsuario.Element("UsaCalendario").Value == "true";
                    var crtExibeProtecoes = dadosUsuario.Element("ExibeProtecoes").Value == "true";
                    var crtExibeRede = dadosUsuario.Element("ExibeRede").Value == "true";
                    var crtExibeSelfie = dadosUsuario.Element("ExibeSelfie").Value == "true";
                    var crtExibeReembolso = dadosUsuario.Element("ExibeDocumentosReembolso").Value == "true";
                    var crtExibeLaminaBoasVindas = dadosUsuario.Element("ExibeLaminaBoasVindas").Value == "true";
                    var crtExibeCircular = dadosUsuario.Element("UsaCircular").Value == "true";
                    var crtExibeMaterial = dadosUsuario.Element("UsaMaterial").Value == "true";
                    var crtExibeNotificacao = dadosUsuario.Element("UsaNotificacao").Value == "true";
                    var crtExibeNotas = dadosUsuario.Element("UsaNotas").Value == "true";
                    var crtExibeFrequencia = dadosUsuario.Element("UsaFrequencia").Value == "true";
                    var crtExibeVideos = dadosUsuario.Element("UsaVideos").Value == "true";
                    var crtExibeProvas = dadosUsuario.Element("UsaProvas").Value == "true";

                    // This outer test includes the name, while the inner test below leaves it out.
                    // So a change of name alone saves the row without rebuilding the menu.
                    if (usuario.ExibeLaminaBoasVindas != crtExibeLaminaBoasVindas
                        || usuario.ExibeSelfie != crtExibeSelfie
                        || usuario.ExibeDocumentosReembolso != crtExibeReembolso
                        || usuario.UsaNotas != crtExibeNotas
                        || usuario.UsaFrequencia != crtExibeFrequencia
                        || usuario.Nome != nome
                        || usuario.ExibeRede != crtExibeRede
                        || usuario.ExibeProtecoes != crtExibeProtecoes
                        || usuario.UsaCalendario != crtExibeCalendario
                        || usuario.ExibeEnem != exibeEnem
                        || usuario.ExibeCantinaSegura != exibeCantinaSegura
                        || usuario.SiteInstituicao != site
                        || usuario.UsaCircular != crtExibeCircular
                        || usuario.UsaMaterial != crtExibeMaterial
                        || usuario.UsaVideos != crtExibeVideos
                        || usuario.UsaProvas != crtExibeProvas
                        || usuario.ExibeSite != exibeSite || usuario.UsaNotificacao != crtExibeNotificacao)
                    {
                        resultado = Resultados.Atualizado;
                        // The name is copied on any change. The flags and the site are copied only
                        // inside the inner branch, which is entered whenever one of them differs.
                        usuario.Nome = nome;
                        bool atualizarMenu = false;
                        if (usuario.ExibeSelfie != crtExibeSelfie
                        || usuario.ExibeLaminaBoasVindas != crtExibeLaminaBoasVindas
                        || usuario.ExibeDocumentosReembolso != crtExibeReembolso
                        || usuario.UsaNotas != crtExibeNotas
                        || usuario.UsaFrequencia != crtExibeFrequencia
                        || usuario.ExibeRede != crtExibeRede
                        || usuario.ExibeProtecoes != crtExibeProtecoes
                        || usuario.UsaCalendario != crtExibeCalendario
                        || usuario.ExibeEnem != exibeEnem
                        || usuario.ExibeCantinaSegura != exibeCantinaSegura
                        || usuario.SiteInstituicao != site
                        || usuario.UsaCircular != crtExibeCircular
                        || usuario.UsaMaterial != crtExibeMaterial
                        || usuario.UsaVideos != crtExibeVideos
                        || usuario.UsaProvas != crtExibeProvas
                        || usuario.ExibeSite != exibeSite || usuario.UsaNotificacao != crtExibeNotificacao)
                        {
                            atualizarMenu = true;
                            usuario.SiteInstituicao = site;
                            usuario.ExibeSite = exibeSite;
                            usuario.ExibeCantinaSegura = exibeCantinaSegura;
                            usuario.ExibeEnem = exibeEnem;
                            usuario.UsaCalendario = crtExibeCalendario;
                            usuario.ExibeProtecoes = crtExibeProtecoes;
                            usuario.ExibeRede = crtExibeRede;
                            usuario.ExibeDocumentosReembolso = crtExibeReembolso;
                            usuario.ExibeSelfie = crtExibeSelfie;
                            usuario.ExibeLaminaBoasVindas = crtExibeLaminaBoasVindas;
                            usuario.UsaCircular = crtExibeCircular;
                            usuario.UsaMaterial = crtExibeMaterial;
                            usuario.UsaNotificacao = crtExibeNotificacao;
                            usuario.UsaNotas = crtExibeNotas;
                            usuario.UsaFrequencia = crtExibeFrequencia;
                            usuario.UsaVideos = crtExibeVideos;
                            usuario.UsaProvas = crtExibeProvas;
                        }
                        Connection.Update(usuario);
                        // The menu is rebuilt only when a flag or the site changed and the master
                        // page has been created.
                        if (atualizarMenu && App.MasterPage != null)
                        {
                            ((Pages.Menu)App.MasterPage.Master).ConfiguraMenu();
                        }
                    }
                    // Server students are matched to local rows by registration number. This loop
                    // only updates existing students and never inserts new ones.
                    foreach (var aluno in alunos)
                    {
                        nome = aluno.Element("Nome").Value;
                        string matricula = aluno.Element("Matricula").Value;
                        bool ativo = aluno.Element("Ativo").Value == "true";
                        string turma = aluno.Element("Turma").Value;
                        var nascimento = aluno.Element("Nascimento").Value;
                        var seguradora = aluno.Element("Seguradora").Value;
                        var alunnoBd = Connection.Table<Aluno>().First(_ => _.Matricula == matricula);
                        if (alunnoBd != null)
                        {
                            // For an active student, a class change moves the push topic
                            // subscription. The topic is T_ followed by the trimmed, upper-cased
                            // class, with each run of characters outside A-Z, a-z and 0-9 replaced
                            // by one underscore: " 1o ano - B" becomes T_1O_ANO_B.
                            if (ativo)
                            {
                                if (alunnoBd.Turma != turma)
                                {
                                    CrossFirebasePushNotification.Current.Unsubscribe("T_" + Regex.Replace(alunnoBd.Turma.Trim().ToUpper(), "[^0-9a-zA-Z]+", "_"));

                                    // A blank new class unsubscribes from the old topic without
                                    // subscribing to a new one.
                                    if (turma.Trim() != "")
                                    {
                                        CrossFirebasePushNotification.Current.Subscribe("T_" + Regex.Replace(turma.Trim().ToUpper(), "[^0-9a-zA-Z]+", "_"));
                                    }
                                }
                                // The row is written only when one of the five fields differs, so
                                // an unchanged student does not cause Atualizado.
                                if (alunnoBd.Seguradora != seguradora
                                    || alunnoBd.Turma != turma
                                    || alunnoBd.Nome != nome
                                    || alunnoBd.Nascimento != nascimento
                                    || alunnoBd.Ativo != ativo)
                                {
                                    alunnoBd.Seguradora = seguradora;
                                    alunnoBd.Turma = turma;
                                    alunnoBd.Nome = nome;
                                    alunnoBd.Nascimento = nascimento;
                                    alunnoBd.Ativo = ativo;
                                    resultado = Resultados.Atualizado;
                                    Connection.Update(alunnoBd);
                                }
                            }
                            else if (alunnoBd.Ativo)
                            {
                                CrossFirebasePushNotification.Current.Unsubscribe("T_" + Regex.Replace(alunnoBd.Turma.Trim().ToUpper(), "[^0-9a-zA-Z]+", "_"));
                                alunnoBd.Ativo = ativo;
                                resultado = Resultados.Atualizado;
                                Connection.Update(alunnoBd);
                            }
                        }

                    }
                    // Assessment names are stored by position: the n-th Avaliacao element gets Id
                    // n, counting from 1. With three names in the reply, rows 1, 2 and 3 are
                    // inserted or renamed, and any stored row with a higher Id is kept as it is.
                    int idx = 0;
                    foreach (var xmlavaliacao in avaliacoes)
                    {
                        // The pre-increment makes the first Id 1 rather than 0.
                        var id = ++idx;
                        Avaliacao avaliacao = Connection.Table<Avaliacao>().FirstOrDefault(_ => _.Id == id);
                        if (avaliacao == null)
                        {
                            Connection.Insert(new Avaliacao()
                            {
                                Id = id,
                                Nome = xmlavaliacao.Value
                            });
                            resultado = Resultados.Atualizado;
                        }
                        else if (avaliacao.Nome != xmlavaliacao.Value)
                        {
                            avaliacao.Nome = xmlavaliacao.Value;
                            resultado = Resultados.Atualizado;
                            Connection.Update(avaliacao);
                        }
                    }
                }
                // Committed even when Sucesso was not true; in that case the transaction holds no
                // changes.
                Connection.Commit();
            }
            catch (Exception ex)
            {
                // Any exception, whether from the network, the XML or a database write, rolls back
                // every change made above and returns Erro.
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches the institution logo and stores it in the user row when the returned Dados text
        /// differs from what is saved, then asks the menu to redraw the logo. Returns Atualizado on
        /// a change, Mantido when the text is the same or Sucesso is not true, and Erro on any
        /// exception.
        /// </summary>
        private async Task<Resultados> UpdateLogo()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            // With no stored logo, the fixed default stamp is sent instead of the cut-off, so the
            // request is not limited to recent changes. The other sections apply the same rule to
            // empty tables.
            string updatedAt = string.IsNullOrEmpty(usuario.Logotipo) ? "2018-01-01T00:00:00" : ultimaAtualizacao;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Logo",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosImagem = resultXml.Element("LogoResult");
                // The Dados text is compared as a whole with Logotipo, so a reply that repeats the
                // stored value writes nothing.
                if (dadosImagem.Element("Sucesso").Value == "true" && usuario.Logotipo != dadosImagem.Element("Dados").Value)
                {
                    usuario.Logotipo = dadosImagem.Element("Dados").Value;
                    Connection.Update(usuario);
                    resultado = Resultados.Atualizado;
                    // The redraw happens only once the main page exists; the new logo is in the
                    // database either way.
                    if (App.MasterPage != null)
                    {
                        ((Pages.Menu)App.MasterPage.Master).ConfiguraLogo();
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches the card images for each stored student, one request per student, all inside a
        /// single transaction. A student whose front or back is missing sends the fixed default
        /// stamp; the others send the shared cut-off. An exception for any student rolls back the
        /// updates already made for earlier students too, and the method returns Erro.
        /// </summary>
        private async Task<Resultados> UpdateCarteirinha()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                // The student list is loaded once, before the requests start.
                List<Aluno> alunos = Connection.Table<Aluno>().ToList();
                foreach (Aluno aluno in alunos)
                {
                    string updatedAt = string.IsNullOrEmpty(aluno.FrenteCarteirinha) || string.IsNullOrEmpty(aluno.VersoCarteirinha) ? "2018-01-01T00:00:00" : ultimaAtualizacao;
                    SoapClient soap = new SoapClient();
                    string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Carteirinha",
                                                                new Dictionary<string, object>
                                                                {
                                                                    { "CodigoInstituicao", aluno.CodigoInstituicao },
                                                                    { "Matricula", aluno.Matricula },
                                                                    { "UltimaAtualizacao", updatedAt }
                                                                },
                                                                new Dictionary<string, object>
                                                                {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                    XElement resultXml = XElement.Parse(retorno);

                    XElement dadosCarteirinha = resultXml.Element("CarteirinhaResult");
                    if (dadosCarteirinha.Element("Sucesso").Value == "true")
                    {
                        XElement dadosCarteirinhaDados = dadosCarteirinha.Element("Dados");
                        // The row is written only when the front or back text differs. The year is
                        // read only in that case, so a year change with identical images is not
                        // stored.
                        if (aluno.FrenteCarteirinha != dadosCarteirinhaDados.Element("Frente").Value ||
                            aluno.VersoCarteirinha != dadosCarteirinhaDados.Element("Verso").Value)
                        {
                            aluno.FrenteCarteirinha = dadosCarteirinhaDados.Element("Frente").Value;
                            aluno.VersoCarteirinha = dadosCarteirinhaDados.Element("Verso").Value;
                            // int.Parse throws on a non-numeric Ano, which turns the whole pass
                            // into Erro.
                            aluno.AnoCarteirinhaDisponivel = int.Parse(dadosCarteirinhaDados.Element("Ano").Value);
                            // The year shown moves to the newly available year when none was set
                            // yet (zero) or when the user is Corretor. For other users, a year
                            // already set is kept.
                            if (aluno.AnoCarteirinhaAtual == 0 || usuario.Tipo == Usuario.Tipos.Corretor)
                            {
                                aluno.AnoCarteirinhaAtual = aluno.AnoCarteirinhaDisponivel;
                            }
                            Connection.Update(aluno);
                            resultado = Resultados.Atualizado;
                            // If the card page is currently on screen, it redraws with the new
                            // images; Detail is cast to NavigationPage to read its current page.
                            if (App.MasterPage != null && ((NavigationPage)App.MasterPage.Detail).CurrentPage is Pages.Carteirinha)
                            {
                                ((Pages.Carteirinha)((NavigationPage)App.MasterPage.Detail).CurrentPage).ExibeCarteirinha();
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches calendar events for the institution and user type in one request and merges them
        /// by the Data text, keeping one stored event per date string. A new date inserts an event;
        /// a changed title or type updates it. Both cases mark the event Novo and add one to the
        /// calendar menu counter. Stored events absent from the reply are kept.
        /// </summary>
        private async Task<Resultados> UpdateEventos()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            // An empty Evento table sends the fixed default stamp to get the full list; otherwise
            // the shared cut-off is sent.
            string updatedAt = (Connection.Table<Evento>().FirstOrDefault() == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Eventos",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Tipo", (int)usuario.Tipo }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosEventos = resultXml.Element("EventosResult");
                if (dadosEventos.Element("Sucesso").Value == "true")
                {
                    foreach (XElement xevento in dadosEventos.Element("Dados").Elements("Evento"))
                    {
                        string data = xevento.Element("Data").Value;
                        string titulo = xevento.Element("Descricao").Value;
                        int tipo = int.Parse(xevento.Element("Tipo").Value);
                        // The lookup uses Data only, so two reply entries with the same Data map
                        // to one row. The first inserts it; the second, if its title or type
                        // differs, overwrites it and counts again, because the query runs on the
                        // same connection that made the insert.
                        Evento evento = Connection.Table<Evento>().FirstOrDefault(_ => _.Data == data);
                        if (evento == null)
                        {
                            Connection.Insert(new Evento
                            {
                                Titulo = titulo,
                                Data = data,
                                Tipo = (Evento.Tipos)tipo,
                                Novo = true
                            });
                            // The counter is raised only when the main page exists; Novo is stored
                            // in the row either way.
                            if (App.MasterPage != null)
                            {
                                ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Calendario).Novos++;
                            }
                            resultado = Resultados.Atualizado;
                        }
                        else if (evento.Titulo != titulo || evento.Tipo != (Evento.Tipos)tipo)
                        {
                            evento.Titulo = titulo;
                            evento.Tipo = (Evento.Tipos)tipo;
                            evento.Novo = true;
                            Connection.Update(evento);
                            resultado = Resultados.Atualizado;
                            if (App.MasterPage != null)
                            {
                                ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Calendario).Novos++;
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches grades per stored student and merges them by student, assessment number and
        /// subject. A new combination inserts a row and a changed value updates it; both set Novo,
        /// add one to the Notas menu counter and make the result Atualizado. Rows absent from the
        /// reply are kept.
        /// </summary>
        private async Task<Resultados> UpdateNotas()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                foreach (Aluno aluno in Connection.Table<Aluno>())
                {
                    // A student gets a full fetch (fixed default stamp) until at least one of
                    // their grades is stored, and the shared cut-off after that. For example, a
                    // student added since the last Run gets the full list while a sibling already
                    // synced gets only changes.
                    string updatedAt = (Connection.Table<Nota>().FirstOrDefault(_ => _.IdAluno == aluno.ID) == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
                    SoapClient soap = new SoapClient();
                    string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Notas",
                                                                new Dictionary<string, object>
                                                                {
                                                                { "CodigoInstituicao", aluno.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Matricula", aluno.Matricula },
                                                                { "Tipo", (int)usuario.Tipo }
                                                                },
                                                                new Dictionary<string, object>
                                                                {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                    XElement resultXml = XElement.Parse(retorno);

                    XElement dadosNotas = resultXml.Element("NotasResult");
                    if (dadosNotas.Element("Sucesso").Value == "true")
                    {
                        foreach (XElement xnota in dadosNotas.Element("Dados").Elements("Nota"))
                        {
                            // int.Parse throws on a non-numeric assessment number. That makes the
                            // whole pass Erro and rolls back every student's grades.
                            int avaliacao = int.Parse(xnota.Element("Avaliacao").Value);
                            string disciplina = xnota.Element("Disciplina").Value;
                            string valor = xnota.Element("Valor").Value;

                            Nota nota = Connection.Table<Nota>().FirstOrDefault(_ => _.IdAluno == aluno.ID && _.Avaliacao == avaliacao && _.Disciplina == disciplina);
                            bool atualiza = false;
                            if (nota == null)
                            {
                                atualiza = true;
                                Connection.Insert(new Nota
                                {
                                    IdAluno = aluno.ID,
                                    Avaliacao = avaliacao,
                                    Disciplina = disciplina,
                                    Valor = valor,
                                    Novo = true
                                });
                            }
                            else if (nota.Valor != valor)
                            {
                                atualiza = true;
                                nota.Valor = valor;
                                nota.Novo = true;
                                Connection.Update(nota);
                            }
                            // The menu item is looked up each time, and the count is skipped if
                            // the menu has no Notas item.
                            if (atualiza)
                            {
                                if (App.MasterPage != null)
                                {
                                    var notas = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Notas);
                                    if (notas != null) notas.Novos++;
                                }
                                resultado = Resultados.Atualizado;
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches attendance per student and merges by student and Data, keeping at most one row
        /// per student per date string. A new date inserts a row; a different time or status
        /// updates it. Both set Novo, count on the Frequencia menu item and give Atualizado.
        /// </summary>
        private async Task<Resultados> UpdateFrequencias()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                foreach (Aluno aluno in Connection.Table<Aluno>())
                {
                    // Same per-student rule as grades, but it checks attendance rows. So a student
                    // can get a full attendance fetch while their grades are fetched
                    // incrementally.
                    string updatedAt = (Connection.Table<Frequencia>().FirstOrDefault(_ => _.IdAluno == aluno.ID) == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
                    SoapClient soap = new SoapClient();
                    string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Frequencias",
                                                                new Dictionary<string, object>
                                                                {
                                                                { "CodigoInstituicao", aluno.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Matricula", aluno.Matricula },
                                                                { "Tipo", (int)usuario.Tipo }
                                                                },
                                                                new Dictionary<string, object>
                                                                {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                    XElement resultXml = XElement.Parse(retorno);

                    XElement dadosFrequencias = resultXml.Element("FrequenciasResult");
                    if (dadosFrequencias.Element("Sucesso").Value == "true")
                    {
                        foreach (XElement xfrequencia in dadosFrequencias.Element("Dados").Elements("Frequencia"))
                        {
                            string data = xfrequencia.Element("Data").Value;
                            string hora = xfrequencia.Element("Hora").Value;
                            // The status is kept as an integer id; a non-numeric value throws and
                            // the pass returns Erro.
                            int idSituacao = int.Parse(xfrequencia.Element("Situacao").Value);

                            Frequencia frequencia = Connection.Table<Frequencia>().FirstOrDefault(_ => _.IdAluno == aluno.ID &&
                                                                                                        _.Data == data);
                            bool atualiza = false;
                            if (frequencia == null)
                            {
                                atualiza = true;
                                Connection.Insert(new Frequencia
                                {
                                    IdAluno = aluno.ID,
                                    Data = data,
                                    Hora = hora,
                                    IdSituacao = idSituacao,
                                    Novo = true
                                });
                            }
                            else if (frequencia.Hora != hora
                                || frequencia.IdSituacao != idSituacao)
                            {
                                atualiza = true;
                                frequencia.Hora = hora;
                                frequencia.IdSituacao = idSituacao;
                                frequencia.Novo = true;
                                Connection.Update(frequencia);
                            }
                            if (atualiza)
                            {
                                if (App.MasterPage != null)
                                {
                                    var freq = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Frequencia);
                                    if (freq != null) freq.Novos++;
                                }
                                resultado = Resultados.Atualizado;
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches circulars per student by class. Circular rows are shared and keyed by Id, while
        /// CircularAluno rows link each circular to each student and carry the Novo flag. A
        /// circular already stored only gains a link for a student who lacks one; its title, date
        /// and type are not updated. Each new link counts once on the Circular menu item.
        /// </summary>
        private async Task<Resultados> UpdateCirculares()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                foreach (Aluno aluno in Connection.Table<Aluno>())
                {
                    // The full-fetch test looks at this student's links. So a student with no
                    // linked circular sends the fixed default stamp even when the Circular table
                    // already has rows.
                    string updatedAt = (Connection.Table<CircularAluno>().FirstOrDefault(_ => _.IdAluno == aluno.ID) == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
                    SoapClient soap = new SoapClient();
                    string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Circulares",
                                                                new Dictionary<string, object>
                                                                {
                                                                { "CodigoInstituicao", aluno.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Turma", aluno.Turma },
                                                                { "Tipo", (int)usuario.Tipo }
                                                                },
                                                                new Dictionary<string, object>
                                                                {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                    XElement resultXml = XElement.Parse(retorno);

                    XElement dadosCirculares = resultXml.Element("CircularesResult");
                    if (dadosCirculares.Element("Sucesso").Value == "true")
                    {
                        foreach (XElement xcircular in dadosCirculares.Element("Dados").Elements("Circular"))
                        {
                            int id = int.Parse(xcircular.Element("Id").Value);
                            string data = xcircular.Element("Data").Value;
                            string titulo = xcircular.Element("Titulo").Value;
                            int tipo = int.Parse(xcircular.Element("Tipo").Value);
                            Circular circular = Connection.Table<Circular>().FirstOrDefault(_ => _.Id == id);
                            bool atualiza = false;
                            if (circular == null)
                            {
                                atualiza = true;
                                // The file name comes from the zero-padded id and from the type
                                // used as a 1-based index: Id 42 with Tipo 3 gives
                                // circular_00042.pdf, Tipo 1 gives html and Tipo 2 gives jpg. Any
                                // other Tipo throws IndexOutOfRangeException and the pass returns
                                // Erro.
                                string[] tipos = { "html", "jpg", "pdf" };
                                Connection.Insert(new Circular
                                {
                                    Id = id,
                                    Titulo = titulo,
                                    Data = data,
                                    Tipo = (Circular.Tipos)tipo,
                                    Arquivo = $"circular_{id:00000}.{tipos[tipo - 1]}"
                                });
                                // The student who first receives a new circular gets the link in
                                // the same step, so the branch below is not needed for that pair.
                                Connection.Insert(new CircularAluno
                                {
                                    IdCircular = id,
                                    IdAluno = aluno.ID,
                                    Novo = true
                                });
                            }
                            else
                            {
                                // An existing circular is linked to this student only once; a
                                // later Run finds the link and changes nothing.
                                if (Connection.Table<CircularAluno>().FirstOrDefault(_ => _.IdCircular == id && _.IdAluno == aluno.ID) == null)
                                {
                                    atualiza = true;
                                    Connection.Insert(new CircularAluno
                                    {
                                        IdCircular = id,
                                        IdAluno = aluno.ID,
                                        Novo = true
                                    });
                                }
                            }
                            if (atualiza)
                            {
                                if (App.MasterPage != null)
                                {
                                    var circulares = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Circular);
                                    if (circulares != null) circulares.Novos++;
                                }
                                resultado = Resultados.Atualizado;
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches teaching materials in one request built from the first stored student's
        /// institution and class. It inserts only materials whose Id is not stored yet, each marked
        /// Novo and counted on the Material menu item. Stored materials are not updated or removed
        /// here.
        /// </summary>
        private async Task<Resultados> UpdateMateriais()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            // Students after the first play no part in this request. With no student row, the
            // dereference inside the try throws and the method returns Erro.
            Aluno primeiro_aluno = Connection.Table<Aluno>().FirstOrDefault();
            // The full-fetch test checks the whole Material table, not one student's rows.
            string updatedAt = (Connection.Table<Material>().FirstOrDefault() == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Materiais",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", primeiro_aluno.CodigoInstituicao },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Turma", primeiro_aluno.Turma }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosMateriais = resultXml.Element("MateriaisResult");
                if (dadosMateriais.Element("Sucesso").Value == "true")
                {
                    foreach (XElement xmaterial in dadosMateriais.Element("Dados").Elements("Material"))
                    {
                        int id = int.Parse(xmaterial.Element("Id").Value);
                        string data = xmaterial.Element("Data").Value;
                        string titulo = xmaterial.Element("Titulo").Value;
                        int tipo = int.Parse(xmaterial.Element("Tipo").Value);
                        Material material = Connection.Table<Material>().FirstOrDefault(_ => _.Id == id);
                        if (material == null)
                        {
                            // Same naming as circulars: Id 7 with Tipo 1 gives
                            // material_00007.html, and a Tipo outside 1 to 3 throws so the pass
                            // returns Erro.
                            string[] tipos = { "html", "jpg", "pdf" };
                            Connection.Insert(new Material
                            {
                                Id = id,
                                Titulo = titulo,
                                Data = data,
                                Tipo = (Material.Tipos)tipo,
                                Arquivo = $"material_{id:00000}.{tipos[tipo - 1]}",
                                Novo = true
                            });
                            if (App.MasterPage != null)
                            {
                                var materiais = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Material);
                                if (materiais != null) materiais.Novos++;
                            }
                            resultado = Resultados.Atualizado;
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches videos in one request, using the user's institution, type and login and the
        /// first student's class, then merges by Id. A new video is inserted as Novo and makes the
        /// result Atualizado. A changed title, subject or URL is saved without changing the result.
        /// </summary>
        private async Task<Resultados> UpdateVideos()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            // Read outside the try but dereferenced only inside it, so with no student row the
            // method returns Erro instead of throwing to Run.
            Aluno primeiro_aluno = Connection.Table<Aluno>().FirstOrDefault();
            string updatedAt = (Connection.Table<Video>().FirstOrDefault() == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Videos",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "Tipo", (int)usuario.Tipo },
                                                                { "Login", usuario.Login },
                                                                { "Turma", primeiro_aluno.Turma },
                                                                { "UltimaAtualizacao", updatedAt }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosVideos = resultXml.Element("VideosResult");
                if (dadosVideos.Element("Sucesso").Value == "true")
                {
                    foreach (XElement xvideo in dadosVideos.Element("Dados").Elements("Video"))
                    {
                        int id = int.Parse(xvideo.Element("Id").Value);
                        string data = xvideo.Element("Data").Value;
                        string titulo = xvideo.Element("Titulo").Value;
                        string assunto = xvideo.Element("Assunto").Value;
                        string url = xvideo.Element("URL").Value;
                        Video video = Connection.Table<Video>().FirstOrDefault(_ => _.Id == id);
                        bool atualiza = false;
                        if (video == null)
                        {
                            Connection.Insert(new Video
                            {
                                Id = id,
                                Titulo = titulo,
                                Data = data,
                                Assunto = assunto,
                                URL = url,
                                Novo = true
                            });
                            atualiza = true;
                            resultado = Resultados.Atualizado;
                        }
                        else if (video.Titulo != titulo || video.Assunto != assunto || video.URL != url)
                        {
                            video.Titulo = titulo;
                            video.Assunto = assunto;
                            video.URL = url;
                            // For a changed video the counter rises only if the video was not
                            // already marked new, so an unseen video is counted once however often
                            // it changes.
                            if (!video.Novo)
                            {
                                video.Novo = true;
                                atualiza = true;
                            }
                            Connection.Update(video);
                        }
                        // atualiza is true after an insert, or after a change to a video not yet
                        // marked new.
                        if (atualiza && App.MasterPage != null)
                        {
                            var videos = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Video);
                            if (videos != null) videos.Novos++;
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches exams in one request, in the same way as videos, and merges by Id. New exams are
        /// inserted as Novo and give Atualizado. A change in title, subject, time limit, deadline
        /// or category is saved and, as with videos, counted only if the exam was not already new,
        /// without changing the result.
        /// </summary>
        private async Task<Resultados> UpdateProvas()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Aluno primeiro_aluno = Connection.Table<Aluno>().FirstOrDefault();
            string updatedAt = (Connection.Table<Prova>().FirstOrDefault() == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Provas",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "Tipo", (int)usuario.Tipo },
                                                                { "Login", usuario.Login },
                                                                { "UltimaAtualizacao", updatedAt },
                                                                { "Turma", primeiro_aluno.Turma }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);
                XElement dadosProvas = resultXml.Element("ProvasResult");
                if (dadosProvas.Element("Sucesso").Value == "true")
                {
                    foreach (XElement xprova in dadosProvas.Element("Dados").Elements("Prova"))
                    {
                        int id = int.Parse(xprova.Element("Id").Value);
                        string data = xprova.Element("Data").Value;
                        string titulo = xprova.Element("Titulo").Value;
                        string assunto = xprova.Element("Assunto").Value;
                        // Resolution time and deadline are stored as the reply's text, without
                        // parsing.
                        string tempoLimite = xprova.Element("TempoResolucao").Value;
                        string dataLimite = xprova.Element("DataLimite").Value;
                        // Convert.ToInt16 accepts only -32768 to 32767; a larger or non-numeric
                        // category throws and the pass returns Erro.
                        int categoria = System.Convert.ToInt16(xprova.Element("Categoria").Value);
                        Prova prova = Connection.Table<Prova>().FirstOrDefault(_ => _.Id == id);
                        bool atualiza = false;
                        if (prova == null)
                        {
                            Connection.Insert(new Prova
                            {
                                Id = id,
                                Titulo = titulo,
                                Data = data,
                                Assunto = assunto,
                                TempoLimite = tempoLimite,
                                DataLimite = dataLimite,
                                Categoria = categoria,
                                Novo = true
                            });
                            atualiza = true;
                            resultado = Resultados.Atualizado;
                        }
                        else if (prova.Titulo != titulo || prova.Assunto != assunto || prova.TempoLimite != tempoLimite || prova.DataLimite != dataLimite
                            || prova.Categoria != categoria)
                        {
                            prova.Titulo = titulo;
                            prova.Assunto = assunto;
                            prova.TempoLimite = tempoLimite;
                            prova.DataLimite = dataLimite;
                            prova.Categoria = categoria;
                            if (!prova.Novo)
                            {
                                prova.Novo = true;
                                atualiza = true;
                            }
                            Connection.Update(prova);
                        }
                        if (atualiza && App.MasterPage != null)
                        {
                            var provas = ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Prova);
                            if (provas != null) provas.Novos++;
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Fetches notifications and inserts those whose Id is not stored, each as Novo with one
        /// added to the Notificacao menu item; existing notifications are not changed. Aluno and
        /// Responsavel accounts send one request per student with that student's registration and
        /// class. Other types send one request with the login as Matricula and an empty class.
        /// </summary>
        private async Task<Resultados> UpdateNotificacoes()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            // One cut-off serves every request: the fixed default stamp while the Notificacao
            // table is empty, otherwise the shared value.
            string dataUltimaAtualizacao = (Connection.Table<Notificacao>().FirstOrDefault() == null ? "2018-01-01T00:00:00" : ultimaAtualizacao);
            Connection.BeginTransaction();
            try
            {
                // A single SoapClient is reused for every request in this call.
                SoapClient soap = new SoapClient();
                if (usuario.Tipo == Usuario.Tipos.Aluno || usuario.Tipo == Usuario.Tipos.Responsavel)
                {
                    List<Aluno> alunos = Connection.Table<Aluno>().ToList();
                    foreach (Aluno aluno in alunos)
                    {
                        string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Notificacoes",
                                                                    new Dictionary<string, object>
                                                                    {
                                                                        { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                        { "UltimaAtualizacao", dataUltimaAtualizacao },
                                                                        { "Tipo", (int)usuario.Tipo },
                                                                        { "Matricula", aluno.Matricula },
                                                                        { "Turma", aluno.Turma }
                                                                    },
                                                                    new Dictionary<string, object>
                                                                    {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                    false, 90000);
                        XElement resultXml = XElement.Parse(retorno);
                        XElement dadosNotificacoes = resultXml.Element("NotificacoesResult");
                        if (dadosNotificacoes.Element("Sucesso").Value == "true")
                        {
                            foreach (XElement xnotificacao in dadosNotificacoes.Element("Dados").Elements("Notificacao"))
                            {
                                int id = int.Parse(xnotificacao.Element("Id").Value);
                                string data = xnotificacao.Element("Data").Value;
                                string titulo = xnotificacao.Element("Titulo").Value;
                                string mensagem = xnotificacao.Element("Texto").Value;
                                // The lookup uses Id only, so a notification returned for two
                                // siblings is stored once and counted once.
                                Notificacao notificacao = Connection.Table<Notificacao>().FirstOrDefault(_ => _.Id == id);
                                if (notificacao == null)
                                {
                                    Connection.Insert(new Notificacao
                                    {
                                        Id = id,
                                        Titulo = titulo,
                                        Data = data,
                                        Texto = mensagem,
                                        Novo = true
                                    });
                                    if (App.MasterPage != null)
                                    {
                                        ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Notificacao).Novos++;
                                    }
                                    resultado = Resultados.Atualizado;
                                }
                            }
                        }
                    }
                }
                else
                {
                    string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Notificacoes",
                                                                new Dictionary<string, object>
                                                                {
                                                                    { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                    { "UltimaAtualizacao", dataUltimaAtualizacao },
                                                                    { "Tipo", (int)usuario.Tipo },
                                                                    { "Matricula", usuario.Login },
                                                                    { "Turma", "" }
                                                                },
                                                                new Dictionary<string, object>
                                                                {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                    XElement resultXml = XElement.Parse(retorno);
                    XElement dadosNotificacoes = resultXml.Element("NotificacoesResult");
                    if (dadosNotificacoes.Element("Sucesso").Value == "true")
                    {
                        foreach (XElement xnotificacao in dadosNotificacoes.Element("Dados").Elements("Notificacao"))
                        {
                            int id = int.Parse(xnotificacao.Element("Id").Value);
                            string data = xnotificacao.Element("Data").Value;
                            string titulo = xnotificacao.Element("Titulo").Value;
                            string mensagem = xnotificacao.Element("Texto").Value;
                            Notificacao notificacao = Connection.Table<Notificacao>().FirstOrDefault(_ => _.Id == id);
                            if (notificacao == null)
                            {
                                Connection.Insert(new Notificacao
                                {
                                    Id = id,
                                    Titulo = titulo,
                                    Data = data,
                                    Texto = mensagem,
                                    Novo = true
                                });
                                if (App.MasterPage != null)
                                {
                                    ((Pages.Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(e => e.Id == Pages.Menu.MenuItemId.Notificacao).Novos++;
                                }
                                resultado = Resultados.Atualizado;
                            }
                        }
                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Compares the store build reported by the Versao method for this platform with the
        /// running app's build, and shows a local notification when the store's build is higher.
        /// For example, store 120 and app 118 shows the notice, while store 118 or an unsuccessful
        /// reply does not. It writes no rows, and Run ignores its result.
        /// </summary>
        private async Task<Resultados> UpdateVersaoLoja()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Versao",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "Plataforma", Device.RuntimePlatform }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                                false, 90000);
                // Stays 0 when Sucesso is not true, so no notice is shown.
                int versaoLoja = 0;
                XElement resultXml = XElement.Parse(retorno);
                XElement dadosVersao = resultXml.Element("VersaoResult");
                if (dadosVersao.Element("Sucesso").Value == "true")
                {
                    // int.Parse throws on a non-numeric Dados; the catch then returns Erro and no
                    // notice appears.
                    versaoLoja = int.Parse(dadosVersao.Element("Dados").Value);
                }
                int versaoApp = DependencyService.Get<IAppVersion>().GetBuild();
                if (versaoLoja > versaoApp)
                {
                    // The same notification id is passed on every call.
                    CrossLocalNotifications.Current.Show("Nova versão disponível", "Acesse sua loja de aplicativos e atualize.", 32753);
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }

        /// <summary>
        /// Tells the Atualizado method which user, platform and build just synced, and stores the
        /// Dados of a successful reply as the ULTIMA_ATUALIZACAO parameter, inserting it the first
        /// time and updating it afterwards. Run copies that text into ultimaAtualizacao at its next
        /// start, so every incremental request depends on it. On an unsuccessful reply or an
        /// exception, the old value stays.
        /// </summary>
        private async Task<Resultados> InformaAtualizado()
        {
            Usuario usuario = Connection.Table<Usuario>().FirstOrDefault();
            Resultados resultado = Resultados.Mantido;
            Connection.BeginTransaction();
            try
            {
                SoapClient soap = new SoapClient();
                string retorno = await soap.PostAsyncAsString(new Uri(UrlServico), SoapClient.SoapVersion.Soap11, NamespaceServico, "Atualizado",
                                                            new Dictionary<string, object>
                                                            {
                                                                { "CodigoInstituicao", usuario.CodigoInstituicao },
                                                                { "Tipo", (int)usuario.Tipo },
                                                                { "Login", usuario.Login },
                                                                { "Plataforma", Device.RuntimePlatform },
                                                                { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                                                            },
                                                            new Dictionary<string, object>
                                                            {
                                                                {
                                                                    "Authentication",
                                                                    new KeyValuePair<string, string>("Token", TokenServico)
                                                                },
                                                            },
                                                            false, 90000);
                XElement resultXml = XElement.Parse(retorno);

                XElement dadosUltimaAtualizacao = resultXml.Element("AtualizadoResult");
                if (dadosUltimaAtualizacao.Element("Sucesso").Value == "true")
                {
                    // An existing row is updated rather than a second one being added.
                    Parametro atualizacao = Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "ULTIMA_ATUALIZACAO");
                    if (atualizacao == null)
                    {
                        Connection.Insert(new Parametro()
                        {
                            Nome = "ULTIMA_ATUALIZACAO",
                            Valor = dadosUltimaAtualizacao.Element("Dados").Value
                        });
                    }
                    else
                    {
                        atualizacao.Valor = dadosUltimaAtualizacao.Element("Dados").Value;
                        Connection.Update(atualizacao);
                    }
                }

                Connection.Commit();
            }
            catch (Exception ex)
            {
                resultado = Resultados.Erro;
                Connection.Rollback();
            }
            return resultado;
        }
    }
}
