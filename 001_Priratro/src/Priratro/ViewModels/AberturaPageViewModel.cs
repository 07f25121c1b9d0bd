/*
 * Runs the opening screen: it carries a legacy SQLite database into JSON files, then refreshes
 * state from the API and decides which page comes next. The Appearing command first reads user,
 * institution, student and agenda rows from db.db3 into Global and writes each to a JSON file
 * under the data folder, then renames the database. It then replaces Global.Configuracao,
 * Global.Instituicao and Global.Usuario with API responses and re-checks each student or the
 * broker login. Finally it navigates to BloqueadoPage when no access remains, otherwise to
 * BemvindoPage once at least seven seconds have passed since the start.
 */
using Newtonsoft.Json;
using PlataformaDigital.ViewModels;
using Priratro.Models;
using Priratro.Services;
using System.Net;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;

namespace Priratro.ViewModels;

public partial class AberturaPageViewModel : BaseViewModel
{
    /// <summary>
    /// Set to true when Appearing starts; this method never sets it back to false.
    /// </summary>
    [ObservableProperty]
    private bool animando = false;

    /// <summary>
    /// The CommunityToolkit source generator exposes this method as AppearingCommand; the steps run
    /// in a fixed order because later API calls read the Global values that the migration fills.
    /// </summary>
    [RelayCommand]
    private async Task Appearing()
    {
        // The start time feeds the minimum display delay computed at the end of the method.
        DateTime dtInicio = DateTime.Now;
        Animando = true;

        // The data folder must exist before any of the JSON files below are written into it;
        // CreateDirectory does nothing if it already exists.
        Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "data"));

        // Migration runs only when this database file is present; at the end of the block it is
        // renamed, so later launches skip the whole block.
        string arqBanco = Path.Combine(FileSystem.Current.AppDataDirectory, "db.db3");

        if (File.Exists(arqBanco))
        {
            // Any exception in this try, including a failed column read or date parse, jumps to
            // the catch below, which deletes the JSON files written so far.
            try
            {
                // Abrir o banco de dados.
                using (SqliteConnection conexao = new($"Data Source={arqBanco}"))
                {
                    // Abrir a conexão.
                    conexao.Open();

                    // Comando SQL.
                    SqliteCommand comandoSQL = conexao.CreateCommand();

                    // Consultar o usuário.
                    comandoSQL.CommandText = @"
                            SELECT Login, Senha, CodigoInstituicao, SiteInstituicao, Nome, Email, Telefone, Susep, Tipo, Logotipo, TemPriratro, TemEducacional, ExibeSite, ExibeCantinaSegura, ExibeEnem, UsaCalendario, ExibeProtecoes, ExibeRede, ExibeDocumentosReembolso, ExibeSelfie, ExibeLaminaBoasVindas, UsaCircular, UsaMaterial, UsaNotificacao, UsaFrequencia, UsaNotas, UsaVideos, UsaProvas, DataLaminaBoasVindas
                            FROM Usuarios
                        ";

                    // This runs the full query once only as a probe. If the Usuarios table lacks
                    // TemPriratro or TemEducacional, the probe throws and the command text becomes
                    // a query that supplies true and false for those two columns, so the ordinals
                    // used below stay the same.
                    try
                    {
                        // Executar o comando SQL.
                        using (SqliteDataReader leitorDados = comandoSQL.ExecuteReader());
                    }
                    catch
                    {
                        // Consultar o usuário.
                        comandoSQL.CommandText = @"
                                SELECT Login, Senha, CodigoInstituicao, SiteInstituicao, Nome, Email, Telefone, Susep, Tipo, Logotipo, true AS TemPriratro, false AS TemEducacional, ExibeSite, ExibeCantinaSegura, ExibeEnem, UsaCalendario, ExibeProtecoes, ExibeRede, ExibeDocumentosReembolso, ExibeSelfie, ExibeLaminaBoasVindas, UsaCircular, UsaMaterial, UsaNotificacao, UsaFrequencia, UsaNotas, UsaVideos, UsaProvas, DataLaminaBoasVindas
                                FROM Usuarios
                            ";
                    }

                    // This stays null when Usuarios has no row, and then the student and agenda
                    // queries are skipped entirely.
                    Usuario usuario = null;

                    // Executar o comando SQL.
                    using (SqliteDataReader leitorDados = comandoSQL.ExecuteReader())
                    {
                        // Ler o próximo registro.
                        if (leitorDados.Read())
                        {
                            // Only the first row is read. The ordinals follow the SELECT order,
                            // for example 8 is Tipo and 2 is CodigoInstituicao.
                            usuario = new Usuario()
                            {
                                Tipo = leitorDados.GetInt32(8),
                                CodigoInstituicao = leitorDados.GetString(2),

                                Login = leitorDados.GetString(0),
                                Senha = leitorDados.GetString(1),
                                Nome = leitorDados.GetString(4),
                                Email = leitorDados.GetString(5),
                                Telefone = leitorDados.GetString(6),
                                Susep = leitorDados.GetString(7),
                            };

                            // Global.Usuario is set before the institution is built; if a later
                            // step throws, this in-memory value stays set even though the catch
                            // deletes its file.
                            Global.Usuario = usuario;

                            // The file name usuario.json must match the name that the catch
                            // deletes on failure.
                            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json"), JsonConvert.SerializeObject(usuario));

                            // Column 15 (UsaCalendario) fills ExibeCalendario, columns 21 to 27
                            // (the Usa columns) fill the matching Exibe properties, and column 20
                            // fills ExibeBoasVindas. ExibeMural is always false, and column 28,
                            // DataLaminaBoasVindas, is never read.
                            Instituicao instituicao = new()
                            {
                                Codigo = leitorDados.GetString(2),
                                Logo = leitorDados.GetString(9),
                                Site = leitorDados.GetString(3),

                                TemPriratro = leitorDados.GetBoolean(10),
                                TemEducacional = leitorDados.GetBoolean(11),
                                ExibeSite = leitorDados.GetBoolean(12),
                                ExibeCantinaSegura = leitorDados.GetBoolean(13),
                                ExibeEnem = leitorDados.GetBoolean(14),
                                ExibeCalendario = leitorDados.GetBoolean(15),
                                ExibeProtecoes = leitorDados.GetBoolean(16),
                                ExibeRede = leitorDados.GetBoolean(17),
                                ExibeCircular = leitorDados.GetBoolean(21),
                                ExibeMaterial = leitorDados.GetBoolean(22),
                                ExibeMural = false,
                                ExibeNotificacao = leitorDados.GetBoolean(23),
                                ExibeNotas = leitorDados.GetBoolean(25),
                                ExibeFrequencia = leitorDados.GetBoolean(24),
                                ExibeVideos = leitorDados.GetBoolean(26),
                                ExibeProvas = leitorDados.GetBoolean(27),
                                ExibeSelfie = leitorDados.GetBoolean(19),
                                ExibeDocumentosReembolso = leitorDados.GetBoolean(18),
                                ExibeBoasVindas = leitorDados.GetBoolean(20),
                            };

                            // The reader stays open, so the rows above come from the same record
                            // that set Global.Usuario.
                            Global.Instituicao = instituicao;

                            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "instituicao.json"), JsonConvert.SerializeObject(instituicao));
                        }

                        // Closing the reader before the next command is created on the same
                        // connection.
                        leitorDados.Close();
                    }

                    // Verificar se o usuário existe.
                    if (usuario != null)
                    {
                        // Comando SQL.
                        comandoSQL = conexao.CreateCommand();

                        // Consultar os alunos do usuário.
                        comandoSQL.CommandText = @"
                            SELECT ID, CodigoInstituicao, NomeInstituicao, Seguradora, Matricula, Nome, Turma, Nascimento, FrenteCarteirinha, VersoCarteirinha, AnoCarteirinhaAtual, AnoCarteirinhaDisponivel, Ativo
                            FROM Alunos
                        ";

                        // Executar o comando SQL.
                        using (SqliteDataReader leitorDados = comandoSQL.ExecuteReader())
                        {
                            // Listar os alunos.
                            List<Segurado> alunos = new();

                            // Ler o próximo registro.
                            while (leitorDados.Read())
                            {
                                // Criar o objeto.
                                Segurado aluno = new()
                                {
                                    CodigoInstituicao = leitorDados.GetString(1),
                                    Matricula = leitorDados.GetString(4),
                                    Nome = leitorDados.GetString(5),
                                    Turma = leitorDados.GetString(6),
                                    DataNascimento = DateTime.ParseExact(leitorDados.GetString(7), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                                    Carteirinha = new Carteirinha() { Frente = leitorDados.GetString(8), Verso = leitorDados.GetString(9) },
                                };

                                // Columns 0, 2, 3, 10 and 11 are selected but not read. Birth
                                // dates must be stored as yyyy-MM-dd text, or ParseExact throws
                                // and the whole migration falls into the catch.
                                aluno.Ativo = leitorDados.GetBoolean(12);

                                alunos.Add(aluno);
                            }

                            Global.Segurados = alunos;
                            // With no Alunos rows the list is empty and SeguradoCorrente becomes
                            // null.
                            Global.SeguradoCorrente = Global.Segurados.FirstOrDefault();

                            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "segurados.json"), JsonConvert.SerializeObject(Global.Segurados));

                            leitorDados.Close();
                        }

                        // Comando SQL.
                        comandoSQL = conexao.CreateCommand();

                        // Consultar as anotações da agenda.
                        comandoSQL.CommandText = @"
                            SELECT Data, Texto 
                            FROM Agenda
                        ";

                        // Executar o comando SQL.
                        using (SqliteDataReader leitorDados = comandoSQL.ExecuteReader())
                        {
                            // Montar a lista de anotações.
                            List<Agenda> anotacoes = new();

                            // Ler o próximo registro.
                            while (leitorDados.Read())
                            {
                                // Data da anotação.
                                DateTime data = DateTime.ParseExact(leitorDados.GetString(0), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                                // Only notes whose year equals Global.AnoLetivo are kept. Notes
                                // from any other year are dropped and not carried into the JSON
                                // file.
                                if (data.Year == Global.AnoLetivo)
                                {
                                    var anotacao = new Agenda()
                                    {
                                        Data = data,
                                        Titulo = leitorDados.GetString(1),
                                    };

                                    anotacoes.Add(anotacao);
                                }
                            }

                            // When no note survives the year filter, no file is written, and any
                            // existing calendario_pessoal.json is left as it was.
                            if (anotacoes.Any())
                                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json"), JsonConvert.SerializeObject(anotacoes));

                            leitorDados.Close();
                        }
                    }

                    // Fechar a conexão.
                    conexao.Close();
                }
            }
            catch
            {
                // Cleanup after a failed migration, so no partial set of migrated JSON files is
                // left behind. Global values already assigned before the failure are not reset.
                string arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json");
                if (File.Exists(arquivo))
                {
                    File.Delete(arquivo);
                }

                arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "instituicao.json");
                if (File.Exists(arquivo))
                {
                    File.Delete(arquivo);
                }

                arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "segurados.json");
                if (File.Exists(arquivo))
                {
                    File.Delete(arquivo);
                }

                arquivo = Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json");
                if (File.Exists(arquivo))
                {
                    File.Delete(arquivo);
                }
            }

            // The rename happens whether the migration succeeded or failed, so it is attempted
            // only once. An exception from File.Move is not caught in this method.
            File.Move(arqBanco, Path.Combine(FileSystem.Current.AppDataDirectory, "db_migrado.db3"));
        }


        // recuperar as configurações da API
        try
        {
            // The API configuration replaces the whole Global.Configuracao. If the call or any
            // step below throws, the empty catch leaves the previous configuration and its file
            // untouched.
            var configuracao = await ApiPriratro.GetConfiguracao();

            // These two values are kept on the device and are not taken from the API, so they are
            // read before the replacement and copied back after it. If Global.Configuracao is
            // null, this read throws and the catch keeps everything as it was.
            var tentativasCompletar = Global.Configuracao.TentativasCompletar;
            var pediuPemissaoParaNotificacao = Global.Configuracao.PediuPemissaoParaNotificacao;

            Global.Configuracao = configuracao;

            Global.Configuracao.TentativasCompletar = tentativasCompletar;
            Global.Configuracao.PediuPemissaoParaNotificacao = pediuPemissaoParaNotificacao;

            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "configuracao.json"), JsonConvert.SerializeObject(Global.Configuracao));
        }
        catch
        { }

        
        // verificar se existe usuário
        if (Global.Usuario != null)
        {
            // salvar que o usuário entrou na instituição e o aparelho que usou
            try
            {
                // Records the access with a platform code of 1 on Android and 2 on any other
                // platform, plus the app version string. Failures are ignored and do not block
                // startup.
                await ApiPriratro.PostAcesso(Global.Usuario.CodigoInstituicao, Global.Usuario.Login, new Credencial()
                {
                    Tipo = Global.Usuario.Tipo,
                }, DeviceInfo.Platform == DevicePlatform.Android ? 1 : 2, AppInfo.Current.Version.ToString());
            }
            catch
            { }


            // recuperar as informações da instituição
            try
            {
                // Refreshes the institution by the code already in Global.Instituicao. If that is
                // null or the call fails, the swallowed exception leaves the cached institution in
                // place.
                Instituicao instituicao = await ApiPriratro.GetInstituicao(Global.Instituicao.Codigo);
                Global.Instituicao = instituicao;

                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "instituicao.json"), JsonConvert.SerializeObject(instituicao));
            }
            catch
            { }

            // recuperar as informações do usuário
            if (Global.Usuario.Tipo != (int)Login.TipoUsuario.Responsável)
            {
                // Skipped for Responsável users, whose cached profile stays as it is.
                try
                {
                    // chamada à API
                    Usuario? usuario = null;

                    // Student and staff logins have their dots replaced with "~" before the call.
                    // Any other user type is looked up as a broker by its raw login.
                    if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Aluno || Global.Usuario.Tipo == (int)Login.TipoUsuario.Funcionario || Global.Usuario.Tipo == (int)Login.TipoUsuario.Responsável)
                    {
                        // tratar o login (substituir ponto para ~)
                        usuario = await ApiPriratro.GetUsuario(Global.Usuario.CodigoInstituicao, Global.Usuario.Login.Replace(".", "~"));
                    }
                    else
                    {
                        // For brokers, this lookup happens again further down as the access check.
                        usuario = await ApiPriratro.GetCorretor(Global.Usuario.Login);
                    }

                    // The API response replaces the user object, so the saved password and the
                    // IgnorarPreenchimento flag are captured first and restored afterward.
                    string senha = Global.Usuario.Senha;
                    bool ignorarPreenchimento = Global.Usuario.IgnorarPreenchimento;

                    Global.Usuario = usuario;

                    Global.Usuario.Senha = senha;
                    Global.Usuario.IgnorarPreenchimento = ignorarPreenchimento;

                    // usuario and Global.Usuario are the same object here, so the file also holds
                    // the restored password and flag.
                    File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json"), JsonConvert.SerializeObject(usuario));
                }
                catch
                { }
            }


            // verificar se o aluno que o usuário usa agora está ativo
            if (Global.Usuario.Tipo == (int)Login.TipoUsuario.Aluno || Global.Usuario.Tipo == (int)Login.TipoUsuario.Funcionario || Global.Usuario.Tipo == (int)Login.TipoUsuario.Responsável)
            {
                // With no cached student list, the active check is skipped and navigation
                // continues normally.
                if (Global.Segurados != null)
                {
                    // recuperar as informações do aluno de novo
                    List<Segurado> segurados = new();

                    // Each student is fetched one at a time and awaited in turn, so startup time
                    // grows with the number of students.
                    foreach (var seg in Global.Segurados)
                    {
                        try
                        {
                            // A failure for one student affects only that student and the loop
                            // goes on.
                            Segurado segurado = await ApiPriratro.GetSegurado(seg.CodigoInstituicao, seg.Matricula);

                            // The birth date acts as an identity check. If the API record has a
                            // different date, the student is marked inactive and the local name,
                            // class and card are not updated.
                            if (seg.DataNascimento.Date == segurado.DataNascimento.Date)
                            {
                                seg.Turma = segurado.Turma;
                                seg.Nome = segurado.Nome;
                                seg.Carteirinha = segurado.Carteirinha;

                                seg.Ativo = true;
                            }
                            else
                            {
                                seg.Ativo = false;
                            }
                        }
                        catch (Refit.ApiException exception)
                        {
                            // Only a 404 marks the student inactive. Other API errors and
                            // exceptions keep the previous Ativo value, so a network failure does
                            // not lock the user out.
                            if (exception.StatusCode == HttpStatusCode.NotFound)
                                seg.Ativo = false;
                        }
                        catch
                        { }

                        // Every student is kept in the list, active or not; only Ativo changes.
                        segurados.Add(seg);
                    }

                    // The rebuilt list holds the same objects as before, with the updated fields.
                    Global.Segurados = segurados;

                    File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "segurados.json"), JsonConvert.SerializeObject(segurados));

                    // pegar o aluno, caso exista pelo menos um ativo
                    Global.SeguradoCorrente = Global.Segurados.FirstOrDefault(b => b.Ativo);

                    // When no student is active, the user is sent to the block page. The return
                    // skips both the minimum delay and the welcome navigation.
                    if (Global.SeguradoCorrente == null)
                    {
                        // ir para a página de bloqueio
                        await Shell.Current.GoToAsync("//BloqueadoPage");
                        return;
                    }
                }
            }
            else // tratar corretor
            {
                // For broker accounts, any failure of this lookup, not only a 404, sends the user
                // to the block page.
                try
                {
                    await ApiPriratro.GetCorretor(Global.Usuario.Login);
                }
                catch
                {
                    // ir para a página de bloqueio
                    await Shell.Current.GoToAsync("//BloqueadoPage");
                    return;
                }
            }
        }
        
        // Esperar o tempo mínimo para aparecer o logotipo.
        TimeSpan tempoDecorrido = (DateTime.Now - dtInicio).Duration();
        // The logo stays on screen for at least seven seconds. For example, if 2.5 s have passed,
        // the delay is (7 − 2.5) × 1000 = 4500 ms, and if 7 s or more have passed there is no
        // wait. Duration() keeps the elapsed time positive even if the clock moves backward.
        if (tempoDecorrido.TotalSeconds < 7)
        {
            await Task.Delay((int)((7 - tempoDecorrido.TotalSeconds) * 1000));
        }

        // This is reached when there is no user, or when the user passed the access checks above.
        await Shell.Current.GoToAsync("//BemvindoPage");
    }
    
}
