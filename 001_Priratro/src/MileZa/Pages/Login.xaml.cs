/*
 * Runs a sign-in form page. The user picks one of four user types, and the page shows only the
 * fields that type needs, checks them and sends them to a SOAP "Login" operation. Checking is
 * lazy: field handlers show their error labels only after the first tap on the enter button sets
 * validar, and IsValid then reads whether those labels are visible. On a successful reply, the
 * user, the first returned student and the evaluation names are written to the local database in
 * one transaction. After that the page subscribes push topics, refreshes all data through
 * UpdateData and navigates to an advertisement page or the main page. An exception inside the
 * exchange goes to a single catch, which calls Rollback and shows a communication error.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using MileZa.Controls;
using MileZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;
using MileZa.Behaviors;
using MileZa.Interfaces;
using Plugin.FirebasePushNotification;
using System.Threading.Tasks;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Stays false until the first enter tap, so typing into a fresh form never shows error
        /// labels; once it is true, every change handler re-checks its own field as the user types.
        /// </summary>
        private bool validar = false;
        /// <summary>
        /// True only when none of the ten error labels is visible. OnTipoSelected clears the labels
        /// of the sections it hides, so fields that don't apply to the chosen type can't block
        /// submission.
        /// </summary>
        private bool IsValid
        {
            get
            {
                return !msgSusep.IsVisible && !msgSenha.IsVisible && !msgNome.IsVisible && !msgCpf.IsVisible && !msgCodigoPriratro.IsVisible && !msgTipo.IsVisible && !msgMatricula.IsVisible && !msgNascimento.IsVisible && !msgEmail.IsVisible && !msgConcordo.IsVisible;
            }
        }

        public Login()
        {
            InitializeComponent();

            // Each item's Id is the enum member's hash code as text, which for an enum equals its
            // underlying value; OnTipoSelected and OnEntrarClicked parse it back and compare it
            // with GetHashCode.
            tipoUsuario.ItemsSource = new List<ListItem>();
            tipoUsuario.ItemsSource.Add(new ListItem { Id = Usuario.Tipos.Aluno.GetHashCode().ToString(), Titulo = "Aluno" });
            tipoUsuario.ItemsSource.Add(new ListItem { Id = Usuario.Tipos.Funcionario.GetHashCode().ToString(), Titulo = "Funcionário" });
            tipoUsuario.ItemsSource.Add(new ListItem { Id = Usuario.Tipos.Responsavel.GetHashCode().ToString(), Titulo = "Responsável" });
            tipoUsuario.ItemsSource.Add(new ListItem { Id = Usuario.Tipos.Corretor.GetHashCode().ToString(), Titulo = "Corretor" });

            // A non-empty CodigoFixo setting fixes the code: the entry is filled with it and
            // locked, so the user can't change the value that is later sent and stored.
            if (!String.IsNullOrEmpty(Setting.Current.CodigoFixo))
            {
                codigoPriratro.IsEnabled = false;
                codigoPriratro.Text = Setting.Current.CodigoFixo;
            }

            // The image width is a fixed fraction of the screen height, and the image is centred
            // horizontally. For example, screenHeight 800 gives a width of about 701.85; on a
            // 400-wide screen x = (400 - 701.85) / 2 ≈ -150.9, so equal parts overflow each side.
            var widthRatio = 0.87731093f;
            var width = App.screenHeight * widthRatio;
            AbsoluteLayout.SetLayoutBounds(imagem, new Rectangle((App.screenWidth - width) / 2f, 0d, width, App.screenHeight));

            // Returning false makes this a one-shot timer. Five seconds after construction the
            // image fades out over 1000 ms and is then hidden, so it no longer covers the form.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                    await imagem.FadeTo(0, 1000);
                    imagem.IsVisible = false;
                });

                return false;
            });
        }

        public void OnLabelTipoTapped(object sender, System.EventArgs e)
        {
            tipoUsuario.ShowItems();
        }

        /// <summary>
        /// Handles link taps inside a web view: navigation in place is refused, and the link opens
        /// in the system browser only if the user answers yes.
        /// </summary>
        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Must be set before the first await, because the async void handler returns to its
            // caller at that await and a Cancel set afterwards would come too late to stop the
            // navigation.
            e.Cancel = true;
            var abrir = await Application.Current.MainPage.DisplayAlert("", "O navegador da internet será aberto e você será direcionado para o local desejado. Deseja continuar?", "Sim", "Não");
            if (abrir)
                await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Only checks for blank text. Unlike the other field handlers it has no visibility guard,
        /// since OnTipoSelected never hides this entry.
        /// </summary>
        private void OnCodigoChanged(object sender, EventArgs e)
        {
            if (validar)
            {
                msgCodigoPriratro.IsVisible = (codigoPriratro.Text ?? "").Trim().Equals("");
            }
        }

        /// <summary>
        /// Uppercases the code when the entry loses focus. The trimmed value is what gets sent to
        /// the server, stored in Usuario and used in the I_ push topic.
        /// </summary>
        private void OnCodigoUnfocused(object sender, FocusEventArgs e)
        {
            codigoPriratro.Text = (codigoPriratro.Text ?? "").ToUpper();
        }

        /// <summary>
        /// Also called by OnEntrarClicked with null arguments, so it reads only tipoUsuario's
        /// state. It both checks that a type is chosen and rearranges which sections (stk*) and
        /// error labels (msg*) are visible for that type.
        /// </summary>
        public void OnTipoSelected(object sender, EventArgs e)
        {
            msgTipo.IsVisible = false;
            // With no selection it shows the error and returns early, leaving section visibility
            // as it was.
            if (tipoUsuario.SelectedItem == null)
            {
                msgTipo.IsVisible = true;
                return;
            }

            // Responsavel needs name, CPF, the student's registration and birth date, plus an
            // explanatory text. Susep and password are hidden and their errors cleared.
            if (Convert.ToInt16((tipoUsuario.SelectedItem as ListItem).Id) == Usuario.Tipos.Responsavel.GetHashCode())
            {
                stkSusep.IsVisible = msgSusep.IsVisible = stkSenha.IsVisible = msgSenha.IsVisible = false;
                stkNome.IsVisible = stkCpf.IsVisible = stkMatricula.IsVisible = stkNascimento.IsVisible = msgTextoResponsavel.IsVisible = true;
                lblMatricula.Text = "Matrícula do Aluno:";
                lblNascimento.Text = "Data de Nascimento do Aluno:";
                lblEmail.Text = "E-mail do Responsável:";
            }
            else if (Convert.ToInt16((tipoUsuario.SelectedItem as ListItem).Id) == Usuario.Tipos.Aluno.GetHashCode())
            {
                // The Aluno and Funcionario branches differ only in label texts. Only registration
                // and birth date are shown, and every other section's error is cleared so it can't
                // block IsValid.
                stkSusep.IsVisible = msgSusep.IsVisible = stkNome.IsVisible = msgNome.IsVisible = msgTextoResponsavel.IsVisible = false;
                stkSenha.IsVisible = msgSenha.IsVisible = stkCpf.IsVisible = msgCpf.IsVisible = false;
                stkMatricula.IsVisible = stkNascimento.IsVisible = true;
                lblMatricula.Text = "Matrícula do Aluno:";
                lblNascimento.Text = "Data de Nascimento do Aluno:";
                lblEmail.Text = "E-mail do Aluno:";
            }
            else if (Convert.ToInt16((tipoUsuario.SelectedItem as ListItem).Id) == Usuario.Tipos.Funcionario.GetHashCode())
            {
                stkSusep.IsVisible = msgSusep.IsVisible = stkNome.IsVisible = msgNome.IsVisible = msgTextoResponsavel.IsVisible = false;
                stkSenha.IsVisible = msgSenha.IsVisible = stkCpf.IsVisible = msgCpf.IsVisible = false;
                stkMatricula.IsVisible = stkNascimento.IsVisible = true;
                lblMatricula.Text = "Matrícula do Funcionário:";
                lblNascimento.Text = "Data de Nascimento do Funcionário:";
                lblEmail.Text = "E-mail do Funcionário:";
            }
            else
            {
                // Reached by any Id not matched above, which among the four listed items is only
                // Corretor. It needs susep and password; every other section and its error label
                // is hidden.
                stkSusep.IsVisible = stkSenha.IsVisible = true;
                stkNome.IsVisible = msgNome.IsVisible = stkMatricula.IsVisible = msgMatricula.IsVisible = stkNascimento.IsVisible = msgNascimento.IsVisible = msgTextoResponsavel.IsVisible = stkCpf.IsVisible = msgCpf.IsVisible = false;
                lblMatricula.Text = "Código do Corretor:";
                lblEmail.Text = "E-mail do Corretor:";
            }
        }

        private void OnMatriculaChanged(object sender, EventArgs e)
        {
            // Checks only while the section is visible, so a hidden field keeps the cleared label
            // that OnTipoSelected set. The susep, name, password, CPF and birth date handlers
            // follow the same rule.
            if (validar && stkMatricula.IsVisible)
            {
                msgMatricula.IsVisible = (matricula.Text ?? "").Trim().Equals("");
            }
        }

        private void OnSusepChanged(object sender, EventArgs e)
        {
            if (validar && stkSusep.IsVisible)
            {
                msgSusep.IsVisible = (susep.Text ?? "").Trim().Equals("");
            }
        }

        private void OnNomeChanged(object sender, EventArgs e)
        {
            if (validar && stkNome.IsVisible)
            {
                msgNome.IsVisible = (nome.Text ?? "").Trim().Equals("");
            }
        }

        private void OnSenhaChanged(object sender, EventArgs e)
        {
            if (validar && stkSenha.IsVisible)
            {
                msgSenha.IsVisible = (senha.Text ?? "").Trim().Equals("");
            }
        }

        private void OnCpfChanged(object sender, EventArgs e)
        {
            if (validar && stkCpf.IsVisible)
            {
                // Blank text or a failed check-digit test shows the error. IsValidCPF strips dots
                // and the dash itself, so formatted input is accepted.
                msgCpf.IsVisible = (cpf.Text ?? "").Trim().Equals("") || !IsValidCPF((cpf.Text ?? "").Trim());
            }
        }

        private void OnNascimentoChanged(object sender, EventArgs e)
        {
            if (validar && stkNascimento.IsVisible)
            {
                // Blank text or a date not in d/M/yyyy shows the error. Passing this check is what
                // lets the ParseExact in OnEntrarClicked, which uses the same format, succeed.
                msgNascimento.IsVisible = (nascimento.Text ?? "").Trim().Equals("") || !IsValidDate(nascimento.Text.Trim());
            }
        }

        private void OnEmailChanged(object sender, EventArgs e)
        {
            // No visibility guard: the e-mail is required for every user type.
            if (validar)
            {
                msgEmail.IsVisible = (email.Text ?? "").Trim().Equals("") || !IsValidEmail(email.Text.Trim());
            }
        }

        private void OnConcordoToggled(object sender, ToggledEventArgs e)
        {
            if (validar)
            {
                // The agreement switch must be on for IsValid to pass.
                msgConcordo.IsVisible = !swtConcordo.IsToggled;
            }
        }

        private async void OnAbrirTermoClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new Termo(), true);
        }

        /// <summary>
        /// Forces a full validation pass and, only if it succeeds, runs the login exchange behind
        /// the Aguardar popup.
        /// </summary>
        private async void OnEntrarClicked(object sender, EventArgs e)
        {
            // Set first so that each handler called below actually updates its error label.
            validar = true;

            OnCodigoChanged(null, null);
            // Runs before the field checks because it decides which sections are visible, and
            // those flags decide which of the following handlers validate.
            OnTipoSelected(null, null);
            OnMatriculaChanged(null, null);
            OnNascimentoChanged(null, null);
            OnEmailChanged(null, null);
            OnCpfChanged(null, null);
            OnNomeChanged(null, null);
            OnSusepChanged(null, null);
            OnSenhaChanged(null, null);
            OnConcordoToggled(null, null);

            if (IsValid)
            {
                // The waiting popup stays open until PopAllAsync runs: just before navigation on
                // success, or after this block on failure.
                await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

                // The inserts of user, student and evaluations form one transaction, committed
                // only after all three have succeeded.
                Database.Connection.BeginTransaction();
                try
                {
                    var tipo = Int32.Parse((tipoUsuario.SelectedItem as ListItem).Id);
                    string Susep = (susep.Text ?? "").Trim();
                    string Senha = (senha.Text ?? "").Trim();
                    DateTime? Nascimento = null;
                    string sNascimento = (nascimento.Text ?? "").Trim();
                    // Corretor has no birth date section, so Nascimento is sent as null. For the
                    // other types, validation has already made sure the d/M/yyyy text parses.
                    if (tipo != Usuario.Tipos.Corretor.GetHashCode())
                    {
                        Nascimento = DateTime.ParseExact(sNascimento, "d/M/yyyy", CultureInfo.InvariantCulture);
                    }
                    string Matricula = (matricula.Text ?? "").Trim();
                    string CPF = (cpf.Text ?? "").Trim();
                    string Nome = (nome.Text ?? "").Trim();
                    string Email = (email.Text ?? "").Trim();

                    // Posts the form fields, plus platform name and build, to the SOAP "Login"
                    // operation with a 90000 ms timeout.
                    var xml = await new Utils.SoapClient().PostAsyncAsString(Setting.Current.SoapEndpointURI, Utils.SoapClient.SoapVersion.Soap11, Setting.Current.SoapNS, "Login",
                        new Dictionary<string, object>
                        {
                            { "Codigo", codigoPriratro.Text.Trim() },
                            { "Tipo", tipo },
                            { "Matricula", Matricula },
                            { "Nascimento", Nascimento },
                            { "Nome", Nome },
                            { "CPF", CPF },
                            { "Senha", Senha },
                            { "SUSEP", Susep },
                            { "Email", Email },
                            { "Plataforma", Device.RuntimePlatform },
                            { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                        },
                        new Dictionary<string, object>
                        {
                            { "Authentication", new System.Collections.Generic.KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                        }, throwExceptions: false, timeout: 90000);
                    // A reply that isn't XML, or that lacks LoginResult or Sucesso, throws here or
                    // on the next line and ends in the catch below.
                    XElement root = XElement.Parse(xml).Element("LoginResult");

                    // A flag counts as set only when its text is exactly "true"; any other value
                    // or casing reads as false.
                    if (root.Element("Sucesso").Value == "true")
                    {
                        var resultado = root.Element("Dados");
                        // Site is the only element read with a null check, so a missing one gives
                        // an empty string. A missing flag element throws a NullReferenceException
                        // and reaches the catch.
                        var xmlSite = resultado.Element("Site");
                        var SiteInstituicao = xmlSite != null ? xmlSite.Value : "";
                        var Nome_Usuario = resultado.Element("Nome").Value;
                        var ExibeSite = root.Element("Dados").Element("ExibeSite").Value == "true";
                        var ExibeCantinaSegura = root.Element("Dados").Element("ExibeCantinaSegura").Value == "true";
                        var ExibeEnem = root.Element("Dados").Element("ExibeEnem").Value == "true";
                        var UsaCalendario = root.Element("Dados").Element("UsaCalendario").Value == "true";
                        var ExibeProtecoes = root.Element("Dados").Element("ExibeProtecoes").Value == "true";
                        var ExibeRede = root.Element("Dados").Element("ExibeRede").Value == "true";
                        var UsaCircular = root.Element("Dados").Element("UsaCircular").Value == "true";
                        var UsaMaterial = root.Element("Dados").Element("UsaMaterial").Value == "true";
                        var UsaNotificacao = root.Element("Dados").Element("UsaNotificacao").Value == "true";
                        var UsaNotas = root.Element("Dados").Element("UsaNotas").Value == "true";
                        var UsaFrequencia = root.Element("Dados").Element("UsaFrequencia").Value == "true";
                        var UsaVideos = root.Element("Dados").Element("UsaVideos").Value == "true";
                        var UsaProvas = root.Element("Dados").Element("UsaProvas").Value == "true";
                        var ExibeSelfie = resultado.Element("ExibeSelfie").Value == "true";
                        var ExibeDocumentosReembolso = resultado.Element("ExibeDocumentosReembolso").Value == "true";
                        var Confirmado = root.Element("Dados").Element("Confirmado").Value == "true";
                        string Logo = "";

                        // The logo request is best effort inside its own try, so a failure leaves
                        // Logo empty without aborting the login. Corretor users skip it.
                        if (tipo != Usuario.Tipos.Corretor.GetHashCode())
                        {
                            try
                            {
                                xml = await System.Threading.Tasks.Task.Run(() => new Utils.SoapClient().PostAsyncAsString(Setting.Current.SoapEndpointURI, Utils.SoapClient.SoapVersion.Soap11, Setting.Current.SoapNS, "Logo",
                                    new Dictionary<string, object>
                                    {
                                        { "CodigoInstituicao", codigoPriratro.Text.Trim() }
                                    },
                                    new Dictionary<string, object>
                                    {
                                        { "Authentication", new System.Collections.Generic.KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                                    }, throwExceptions: false, timeout: 90000));
                                root = XElement.Parse(xml).Element("LogoResult");

                                if (root.Element("Sucesso").Value == "true")
                                {
                                    Logo = root.Element("Dados").Value;
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    
                        Usuario usuario = new Usuario
                        {
                            CodigoInstituicao = codigoPriratro.Text.Trim(),
                            Susep = Susep,
                            SiteInstituicao = SiteInstituicao,
                            Nome = Nome_Usuario,
                            Email = Email,
                            ExibeSite = ExibeSite,
                            ExibeCantinaSegura = ExibeCantinaSegura,
                            ExibeEnem = ExibeEnem,
                            UsaCalendario = UsaCalendario,
                            ExibeProtecoes = ExibeProtecoes,
                            ExibeRede = ExibeRede,
                            ExibeSelfie = ExibeSelfie,
                            ExibeDocumentosReembolso = ExibeDocumentosReembolso,
                            UsaCircular = UsaCircular,
                            UsaMaterial = UsaMaterial,
                            UsaNotificacao = UsaNotificacao,
                            UsaFrequencia = UsaFrequencia,
                            UsaNotas = UsaNotas,
                            UsaVideos = UsaVideos,
                            UsaProvas = UsaProvas,
                            Tipo = (Usuario.Tipos)tipo,
                            Logotipo = Logo
                        };
                        // The stored login depends on the type. Aluno and Funcionario use the
                        // registration and Responsavel the CPF, all with an empty password.
                        // Corretor uses the code and keeps the password.
                        if (tipo == Usuario.Tipos.Aluno.GetHashCode() || tipo == Usuario.Tipos.Funcionario.GetHashCode())
                        {
                            usuario.Login = Matricula;
                            usuario.Senha = "";
                        }
                        else if (tipo == Usuario.Tipos.Responsavel.GetHashCode())
                        {
                            usuario.Login = CPF;
                            usuario.Senha = "";
                        }
                        else
                        {
                            usuario.Login = codigoPriratro.Text.Trim();
                            usuario.Senha = Senha;
                        }
                        Database.Connection.Insert(usuario);

                        // Only the first Aluno in the reply is stored. If the list is empty, First
                        // throws before Commit and the catch rolls back the user insert.
                        var xmlAluno = resultado.Element("Alunos").Elements("Aluno").First();
                        var CodigoInstituicao = xmlAluno.Element("Instituicao").Value;
                        var Seguradora = xmlAluno.Element("Seguradora").Value;
                        var Matricula_Aluno = xmlAluno.Element("Matricula").Value;
                        var Nome_Aluno = xmlAluno.Element("Nome").Value;
                        var Turma = xmlAluno.Element("Turma").Value;
                        var Nascimento_Aluno = xmlAluno.Element("Nascimento").Value;
                        // Both card years start at 0, and Ativo is true, which makes this student
                        // eligible for the selection after the commit.
                        Aluno aluno = new Aluno
                        {
                            CodigoInstituicao = CodigoInstituicao,
                            Seguradora = Seguradora,
                            Matricula = Matricula_Aluno,
                            Nome = Nome_Aluno,
                            Nascimento = Nascimento_Aluno,
                            Turma = Turma,
                            AnoCarteirinhaAtual = 0,
                            AnoCarteirinhaDisponivel = 0,
                            Ativo = true
                        };
                        Database.Connection.Insert(aluno);

                        // Evaluations are numbered from 1 in reply order; for example, three
                        // Avaliacao elements get Ids 1, 2 and 3.
                        var id = 0;
                        foreach (var xmlAvaliacao in resultado.Element("Avaliacoes").Elements("Avaliacao"))
                        {
                            id++;

                            Avaliacao avaliacao = new Avaliacao
                            {
                                Id = id,
                                Nome = xmlAvaliacao.Value
                            };
                            Database.Connection.Insert(avaliacao);
                        }

                        // Commit comes before the selection, topic and refresh steps, which read
                        // the rows just stored.
                        Database.Connection.Commit();

                        // Because of the descending order, this picks the active student whose
                        // name sorts last. Its ID and name become the selected student in
                        // settings.
                        aluno = Database.Connection.Table<Aluno>().Where(_ => _.Ativo).OrderByDescending(_ => _.Nome).First();
                        Setting.Current.IdAlunoSelecionado = aluno.ID;
                        Setting.Current.NomeAlunoSelecionado = aluno.Nome;

                        // Topics are one per user type, then I_ and L_ prefixed ones, plus M_ and
                        // T_ for every type except Corretor.
                        var topicos = new List<string>();
                        if (tipo == Usuario.Tipos.Aluno.GetHashCode())
                        {
                            topicos.Add("aluno");
                        }
                        else if (tipo == Usuario.Tipos.Funcionario.GetHashCode())
                        {
                            topicos.Add("funcionario");
                        }
                        else if (tipo == Usuario.Tipos.Responsavel.GetHashCode())
                        {
                            topicos.Add("responsavel");
                        }
                        else if (tipo == Usuario.Tipos.Corretor.GetHashCode())
                        {
                            topicos.Add("corretor");
                        }
                        topicos.Add("I_" + usuario.CodigoInstituicao);
                        // Each run of characters outside 0-9, a-z and A-Z becomes one underscore;
                        // for example, login "123.456.789-09" gives topic "L_123_456_789_09".
                        topicos.Add("L_" + Regex.Replace(usuario.Login, "[^0-9a-zA-Z]+", "_"));
                        if (tipo != Usuario.Tipos.Corretor.GetHashCode())
                        {
                            // Turma is trimmed and uppercased first, so "3º ano a " gives
                            // "T_3_ANO_A", with the "º " run collapsing into one underscore.
                            topicos.Add("M_" + Regex.Replace(aluno.Matricula, "[^0-9a-zA-Z]+", "_"));
                            if (!String.IsNullOrEmpty(aluno.Turma))
                                topicos.Add("T_" + Regex.Replace(aluno.Turma.Trim().ToUpper(), "[^0-9a-zA-Z]+", "_"));
                        }
#pragma warning disable
                        CrossFirebasePushNotification.Current.Subscribe(topicos.ToArray());
#pragma warning restore

                        if (!Confirmado)
                        {
                            await DisplayAlert("ATENÇÃO", "Este é o seu primeiro acesso. Para validação, enviamos um e-mail de confirmação. Você deverá clicar no link contido nesse e-mail o mais breve possível.", "Ok");
                        }
                        // The greeting uses the first space-separated word of the name returned by
                        // the server.
                        await DisplayAlert($"Olá, {usuario.Nome.Split(' ').First()}", "Como é seu primeiro acesso, antes de prosseguir iremos atualizar algumas informações. De acordo com sua conexão com a Internet esse processo pode ser um pouco demorado.", "Ok");

                        // All local data groups are reset and then downloaded before leaving the
                        // page, while the waiting popup is still shown.
                        UpdateData.Instance.ResetDatas(UpdateData.Elementos.Todos);
                        await UpdateData.Instance.Run(UpdateData.Elementos.Todos);

                        string imagempropaganda = "";
                        string url = "";
                        try
                        {
                            // The advert request is best effort, like the logo request: any
                            // failure leaves imagempropaganda empty, and the app goes straight to
                            // the main page.
                            xml = await System.Threading.Tasks.Task.Run(() => new Utils.SoapClient().PostAsyncAsString(Setting.Current.SoapEndpointURI, Utils.SoapClient.SoapVersion.Soap11, Setting.Current.SoapNS, "Propaganda",
                                new Dictionary<string, object>
                                {
                                { "CodigoInstituicao", codigoPriratro.Text.Trim() },
                                { "Login", usuario.Login }
                                },
                                new Dictionary<string, object>
                                {
                                { "Authentication", new System.Collections.Generic.KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                                }, throwExceptions: false, timeout: 90000));
                            root = XElement.Parse(xml).Element("PropagandaResult");
                            if (root.Element("Sucesso").Value == "true")
                            {
                                imagempropaganda = root.Element("Dados").Element("Imagem").Value;
                                url = root.Element("Dados").Element("Url").Value;
                            }
                        }
                        catch (Exception)
                        { }

                        // Closed here because the return below skips the PopAllAsync at the end of
                        // the method.
                        await PopupNavigation.Instance.PopAllAsync();

                        if (String.IsNullOrEmpty(imagempropaganda))
                        {
                            App.NavigatePage(new Principal());
                        }
                        else
                        {
                            // The image text is Base64. The stream factory decodes it whenever the
                            // image source opens the stream, not at this point.
                            App.NavigatePage(new Propaganda(ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(imagempropaganda))), url));
                        }
                        return;
                    }
                    else
                    {
                        // A reply whose Sucesso is anything other than "true" discards the
                        // transaction and reports wrong credentials.
                        Database.Connection.Rollback();
                        await DisplayAlert("Falha na autenticação", "O 'Código Priratro', 'Matrícula' ou 'Data de Nascimento' não estão corretos.", "Ok");
                    }
                }
                catch
                {
                    Database.Connection.Rollback();
                    await DisplayAlert("Falha na comunicação", "Não foi possível comunicar-se com o servidor.", "Ok");
                }
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// d and M accept one or two digits, so "5/3/2010" and "05/03/2010" both pass. The
        /// invariant culture keeps "/" as the separator whatever the device locale.
        /// </summary>
        private bool IsValidDate(string data)
        {
            return DateTime.TryParseExact(data, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultado);
        }

        /// <summary>
        /// Validates a CPF's two check digits. Each one comes from a weighted sum of the preceding
        /// digits modulo 11: a remainder below 2 gives 0, otherwise the digit is 11 minus the
        /// remainder.
        /// </summary>
        private bool IsValidCPF(string cpf)
        {
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma, resto;
            cpf = cpf.Trim();
            // Dots and the dash are removed, so "111.444.777-35" and "11144477735" are treated
            // alike. Anything else that is not a digit fails the length or digit test.
            cpf = cpf.Replace(".", "").Replace("-", "");
            if (cpf.Length != 11 || !cpf.All(char.IsDigit))
                return false;
            string tempCpf = cpf.Substring(0, 9);
            soma = 0;
            // Example with 11144477735: the first nine digits weighted 10 down to 2 sum to 162,
            // and 162 % 11 = 8, so the first check digit is 11 - 8 = 3.
            for (int i = 0; i < 9; i++)
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];
            resto = soma % 11;
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;
            string digito = resto.ToString();
            tempCpf = tempCpf + digito;
            soma = 0;
            // The second pass includes the first check digit. Weights 11 down to 2 over 1114447773
            // sum to 204, and 204 % 11 = 6, so the second digit is 5.
            for (int i = 0; i < 10; i++)
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador2[i];
            resto = soma % 11;
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;
            digito = digito + resto;
            // The two computed digits, "35" in the example, must match the last two characters of
            // the 11-digit input.
            return cpf.EndsWith(digito);
        }

        /// <summary>
        /// Each time the page appears while the system theme is dark, the flag is set and the
        /// warning is shown again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                Setting.Current.ExibiuMensagemModoDark = true;
                await DisplayAlert("AVISO", "Este aplicativo não é compativel com modo dark. Favor alterar a configuração para melhor visualização.", "Ok");
            }
        }
    }
}
