/*
 * Intercepts every Shell navigation and decides per target route whether to let it through, cancel
 * it, or cancel it and do something else. The ifs are checked in order and the first match ends
 * the method. Most menu routes are cancelled and replaced by popping the stack to the root and
 * pushing a fresh page, so the stack holds the root plus at most one pushed page. Other routes
 * open a Sim/Não dialog for an external site, toggle the demo mode, check a permission with the
 * API before opening the camera, or end the session by clearing cached files and global state.
 * Routes that match no branch fall through and the Shell navigates normally.
 */
#nullable disable
using Priratro.Pages;
using PlataformaDigital.Controls;
using PlataformaDigital.Models;
using Newtonsoft.Json;
using Priratro.Models;
using Priratro.Services;
using Refit;

namespace Priratro;

public partial class AppShell : Shell
{
    /// <summary>
    /// Runs as async void, so the Shell only sees what happens before the first await; that is why
    /// each branch calls args.Cancel() before awaiting anything.
    /// </summary>
    protected override async void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);      

        // Current is null-checked because there may be no current location yet, so from can be
        // null while to always has a value.
        var from = args.Current?.Location.OriginalString;
        var to = args.Target.Location.OriginalString;

        // Demo-mode toggle: the route is only a trigger and is always cancelled.
        // DialogoControl.Open returns the index of the chosen button, so 0 means the first option,
        // "Sim". Choosing "Não" leaves ModoAluno, the caption and the menu unchanged. On "Sim" the
        // flag flips, LegendaModoOperacao gets a new caption and PreparaMenu runs.
        if (to == "//ModoOperacao")
        {
            args.Cancel();

            if (ModoAluno)
            {
                var dialogo = await DialogoControl.Open("Deseja sair do modo de demostração do Aplicativo Priratro para alunos?", new[] { "Sim", "Não" });

                if (dialogo is 0)
                {
                    ModoAluno = false;
                    LegendaModoOperacao = "Aplicativo do Aluno";

                    PreparaMenu();
                }
            }
            else
            {
                var dialogo = await DialogoControl.Open("Deseja entrar no modo de demostração do Aplicativo Priratro para alunos?", new[] { "Sim", "Não" });

                if (dialogo is 0)
                {
                    ModoAluno = true;
                    LegendaModoOperacao = "Aplicativo do Corretor";

                    PreparaMenu();
                }
            }

            return;
        }

        // The same pattern repeats for most page routes. Cancel the Shell route, ignore a tap on
        // the route already shown, show the wait overlay, pop to the root, then push a new
        // instance. The overlay is not hidden in this method.
        if (to == "//ProducaoPage")
        {
            args.Cancel();
            if (from == "//ProducaoPage")
                return;

            AguardarControl.Show("Aguarde");

            // Popping before pushing keeps menu pages from piling up. Going from Producao to
            // Cotacao leaves root plus CotacaoPage, not root plus both pages.
            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new ProducaoPage());
            return;
        }

        if (to == "//CotacaoPage")
        {
            args.Cancel();
            if (from == "//CotacaoPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new CotacaoPage());
            
            return;
        }

        // External-site routes close the flyout first so the confirmation dialog is not covered by
        // the menu. The browser opens only when the answer is index 0.
        if (to == "//SitePriratro")
        {
            args.Cancel();
            Shell.Current.FlyoutIsPresented = false;

            var dialogo = await DialogoControl.Open("Você será direcionado para o navegador padrão onde será aberto o site do " +
                    "Priratro. Deseja prosseguir?", new[] { "Sim", "Não" });

            if (dialogo is 0)
            {
                var url = new Uri("https://corretora.example");
                await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            
            return;
        }

        // Dependentes is handled by the Shell itself. From the listed login and onboarding routes,
        // or from the route itself, this condition is false and navigation continues untouched.
        // From any other route the navigation is cancelled and the stack popped to the root.
        if (to == "//DependentesPage" && from != "//DependentesPage" && from != "//BemvindoPage" && from != "//LoginPage" && from != "//CompletarCadastroPage")
        {
            // A sub-route keeps its navigation. From "//DependentesPage/x" the method returns
            // without cancelling. From "//NotasPage" it falls through to Cancel and
            // PopToRootAsync.
            if (from.StartsWith("//DependentesPage/"))
                return;

            args.Cancel();
            await Shell.Current.Navigation.PopToRootAsync();            
            return;
        }

        // Must stay above the next Carteirinha branch. From Dependentes or Principal the card is
        // pushed as a new page on top of the root instead of using the Shell route.
        if (to == "//CarteirinhaPage" && (from == "//DependentesPage" || from == "//PrincipalPage"))
        {
            args.Cancel();

            if (from == "//CarteirinhaPage")
                return;

            await Shell.Current.Navigation.PopToRootAsync();            
            await Shell.Current.Navigation.PushAsync(new CarteirinhaPage());            
            return;
        }

        // Any other origin outside the listed onboarding routes and the card's own routes gets the
        // same treatment as Dependentes: sub-routes of "//CarteirinhaPage/" proceed, and
        // everything else is cancelled and popped to the root.
        if (to == "//CarteirinhaPage" && from != "//CarteirinhaPage" && from != "//BemvindoPage" && from != "//LoginPage" && from != "//CompletarCadastroPage")
        {
            if (from.StartsWith("//CarteirinhaPage/"))
                return;

            args.Cancel();
            await Shell.Current.Navigation.PopToRootAsync();            
            return;
        }

        // The photo page opens only after the API allows it for the current insured person's
        // institution code and registration number.
        if (to == "//TirarFotoPage")
        {
            args.Cancel();

            if (from == "//TirarFotoPage")
                return;

            // Stays null when the call throws, so the push below is skipped on any error.
            Autorizacao autorizacao = null;

            AguardarControl.Show("Aguarde");

            try
            {
                // When the API refuses, the returned Motivo is shown and no page is pushed.
                autorizacao = await ApiPriratro.Service.GetPermiteEnviarFoto(Global.SeguradoCorrente.CodigoInstituicao, Global.SeguradoCorrente.Matricula);

                if (!autorizacao.Autorizado)
                {
                    await DialogoControl.Open($"Não é possível enviar a foto. {autorizacao.Motivo}", false);
                }
            }

            catch (ApiException ex)
            {
                string erro = "";

                // A 500 response, or a body that does not parse as ErroApi, is read as ErroInterno
                // and its ExceptionMessage is shown. Otherwise the ErroApi Details text is shown.
                // The null-conditional keeps an unparseable body from throwing here.
                if (ex.StatusCode.Equals(System.Net.HttpStatusCode.InternalServerError) || ErroApi.Ler<ErroApi>(ex.Content) is not { } erroApi)
                {
                    var erroInterno = ErroApi.Ler<ErroInterno>(ex.Content);
                    erro = $"Ocorreu um erro inesperado: {erroInterno?.ExceptionMessage}";
                }
                else
                {
                    erro = erroApi.Details;
                }

                await DialogoControl.Open($"{erro}", false);
            }

            catch (Exception ex)
            {
                await DialogoControl.Open("Não é possível enviar sua foto.", false);
            }

            // Runs after every try and catch path, so the overlay is gone before the camera page
            // or any error dialog that follows.
            AguardarControl.Hide();

            if (autorizacao != null && autorizacao.Autorizado)
            {
                try
                {
                    // Pushing the camera page can fail, for example when the camera cannot be
                    // reached. Such a failure is turned into a dialog instead of escaping the
                    // async void handler.
                    await Shell.Current.Navigation.PushAsync(new TirarFotoPage());
                }
                catch
                {
                    await DialogoControl.Open("Não foi possível acessar a câmera.", false);
                }
            }            
            return;
        }

        if (to == "//SiteInstituicao")
        {
            args.Cancel();
            Shell.Current.FlyoutIsPresented = false;

            var dialogo = await DialogoControl.Open("Você será direcionado para o navegador padrão onde será aberto o site da " +
                    "instituição. Deseja prosseguir?", new[] { "Sim", "Não" });

            if (dialogo is 0)
            {
                var url = new Uri(Global.Instituicao.Site);
                await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }

            return;
        }

        if (to == "//ManualCorretorPage")
        {
            args.Cancel();
            if (from == "//ManualCorretorPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new ManualCorretorPage());
            return;
        }

        if (to == "//TutorialInclusaoPage")
        {
            args.Cancel();
            if (from == "//TutorialInclusaoPage")
                return;
                       
            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new TutorialInclusaoPage());
            return;
        }

        if(to == "//NoticiasPage")
        {
            args.Cancel();
            if (from == "//NoticiasPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new NoticiasPage());
            return;
        }

        if (to == "//QuestoesEnemPage")
        {
            args.Cancel();
            if (from == "//QuestoesEnemPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new QuestoesEnemPage());
            return;
        }

        if (to == "//VideotecaPage")
        {
            args.Cancel();
            if (from == "//VideotecaPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new VideotecaPage());
            return;
        }

        // Not a page at all: the route only shows an informational message and is cancelled.
        if (to == "//TesteOnlinePage")
        {
            args.Cancel();

            await DialogoControl.Open("Esta funcionalidade requer uma avaliação prévia da TI visando a integração com a nossa plataforma a fim de ser exibida no Aplicativo.\r\n\r\nFavor entrar em contato com a Central Priratro para obter maiores informações.", false);

            return;
        }

        if (to == "//CalendarioPage")
        {
            args.Cancel();
            if (from == "//CalendarioPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new CalendarioPage());
            return;
        }

        if (to == "//MuralPage")
        {
            args.Cancel();
            if (from == "//MuralPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new MuralPage());
            return;
        }

        if (to == "//MateriaisComplementaresPage")
        {
            args.Cancel();
            if (from == "//MateriaisComplementaresPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new MateriaisComplementaresPage());
            return;
        }

        if (to == "//AvisosPage")
        {
            args.Cancel();
            if (from == "//AvisosPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new AvisosPage());
            return;
        }


        if (to == "//NotasPage")
        {
            args.Cancel();
            if (from == "//NotasPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new NotasPage());
            return;
        }

        if (to == "//FrequenciaPage")
        {
            args.Cancel();
            if (from == "//FrequenciaPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new FrequenciaPage());
            return;
        }

        if (to == "//NotificacoesPage")
        {
            args.Cancel();
            if (from == "//NotificacoesPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new NotificacoesPage());
            return;
        }

        if (to == "//PriratroPresentePage")
        {
            args.Cancel();
            Shell.Current.FlyoutIsPresented = false;

            var dialogo = await DialogoControl.Open("Você será direcionado para o navegador padrão onde será aberto o site do Priratro. " +
                "Deseja prosseguir?", new[] { "Sim", "Não" });

            if (dialogo is 0)
            {
                var url = new Uri("https://www.corretora.example/site/presente/");
                await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }

            return;
        }

        if (to == "//RedeCredenciadaPage")
        {
            args.Cancel();
            if (from == "//RedeCredenciadaPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new RedeCredenciadaPage());
            return;
        }

        if (to == "//CoberturasPage")
        {
            args.Cancel();
            if (from == "//CoberturasPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new CoberturasPage());
            return;
        }

        if (to == "//DocumentosReembolsoPage")
        {
            args.Cancel();
            if (from == "//DocumentosReembolsoPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new DocumentosReembolsoPage());
            return;
        }

        if (to == "//BoasVindasPage")
        {
            args.Cancel();
            if (from == "//BoasVindasPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new BoasVindasPage());
            return;
        }

        if (to == "//CantinaSeguraPage")
        {
            args.Cancel();
            if (from == "//CantinaSeguraPage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new CantinaSeguraPage());
            return;
        }

        // The privacy route is served by TermoUsoPage; only the route name differs.
        if (to == "//PrivacidadePage")
        {
            args.Cancel();
            if (from == "//PrivacidadePage")
                return;

            AguardarControl.Show("Aguarde");

            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.Navigation.PushAsync(new TermoUsoPage());

            return;
        }

        // Logout asks for confirmation and does nothing on "Não".
        if (to == "//Sair")
        {
            args.Cancel();
            Shell.Current.FlyoutIsPresented = false;

            var dialogo = await DialogoControl.Open("Deseja encerrar esta sessão de usuário?", new[] { "Sim", "Não" });

            if (dialogo is 0)
            {
                AguardarControl.Show("Aguarde");

                // File.Delete does not throw when a file is already missing, provided the data
                // directory exists. The cached user, institution, insured, canteen, notification
                // and calendar data are removed so the next login starts empty.
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "usuario.json"));
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "instituicao.json"));
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "segurados.json"));
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "cantina_segura.html"));
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "notificacoes.json"));
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data", "calendario_pessoal.json"));

                // Segurados is set to an empty list rather than null, so code that enumerates it
                // after logout still works.
                Global.Usuario = null;
                Global.SeguradoCorrente = null;
                Global.Segurados = new List<Segurado>();
                // The completion-attempt counter is reset in memory and then written to
                // configuracao.json, so the reset survives a restart. The rest of
                // Global.Configuracao is saved as it is.
                Global.Configuracao.TentativasCompletar = 0;

                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "data", "configuracao.json"),
                    JsonConvert.SerializeObject(Global.Configuracao));

                // The absolute route re-enters OnNavigating, but no branch matches "//LoginPage",
                // so this navigation goes through normally. The overlay is hidden only after it
                // completes.
                await Shell.Current.GoToAsync("//LoginPage");

                AguardarControl.Hide();
            }

            return;
        }

    }
}
