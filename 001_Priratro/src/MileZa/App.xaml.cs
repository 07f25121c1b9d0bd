/*
 * Chooses the startup page when the app is constructed: Login when no Usuario row is stored,
 * otherwise Bloqueado if a BLOQUEADO parameter exists, or else an advertisement fetched over SOAP,
 * falling back to Principal. For a stored user it also starts a background update followed by an
 * access report, which OnResume repeats. The static helpers replace MainPage or push onto the
 * Detail stack of a MasterDetailPage, so the stack helpers need MainPage to already be one.
 */
using System;
using System.Linq;
using MileZa.Interfaces;
using MileZa.Models;
using MileZa.Pages;
using Plugin.Badge;
using Xamarin.Forms;
using System.Collections.Generic;
using MileZa.Utils;
using MileZa.Layouts;
using SQLite;
using System.Xml.Linq;
using System.Threading.Tasks;
using MileZa.Services;

namespace MileZa
{
    public partial class App : Application
    {
        public static int screenHeight;
        public static int screenWidth;

        public App()
        {
            InitializeComponent();

            // Any stored Usuario row selects this path, and later lookups use the first row.
            if (Database.Connection.Table<Usuario>().Count() > 0)
            {
                // re-checks for updates
                Task.Run(async () =>
                {
                    await UpdateData.Instance.Run(UpdateData.Elementos.Todos);

                    AplicativoAcessado();
                });

                // Only the presence of a Parametro named BLOQUEADO matters; its value is never
                // read.
                var parametroBloqueadoApp = Database.Connection.Table<Parametro>().FirstOrDefault(_ => _.Nome == "BLOQUEADO");

                if (parametroBloqueadoApp != null)
                {
                    Current.MainPage = new Bloqueado();
                }
                else
                {
                    var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();

                    var imagempropaganda = "";
                    var urlpropaganda = "";

                    try
                    {
                        // Blocks the constructor until the Propaganda call returns; Task.Run keeps
                        // the awaited call's continuations off the blocked UI thread.
                        var ret = Task.Run(() => new SoapClient().PostAsyncAsString(
                           Setting.Current.SoapEndpointURI,
                           SoapClient.SoapVersion.Soap11,
                           Setting.Current.SoapNS,
                           "Propaganda",
                           new Dictionary<string, object>
                           {
                                { "CodigoInstituicao", usuario.CodigoInstituicao},
                                { "Login", usuario.Login}
                           },
                           new Dictionary<string, object>
                           {
                                { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                           },
                           false, 90000)).GetAwaiter().GetResult();
                        // Expects PropagandaResult with Sucesso and Dados/Imagem/Url; a missing
                        // element or an unparsable reply throws, and the catch leaves both strings
                        // empty.
                        var retXml = XElement.Parse(ret).Element("PropagandaResult");
                        if (retXml.Element("Sucesso").Value == "true")
                        {
                            imagempropaganda = retXml.Element("Dados").Element("Imagem").Value;
                            urlpropaganda = retXml.Element("Dados").Element("Url").Value;
                        }
                    }
                    catch (Exception)
                    {
                        
                    }

                    // Without an image, any Url is ignored and Principal is shown.
                    if (string.IsNullOrEmpty(imagempropaganda))
                    {
                        NavigatePage(new Principal());
                    }
                    else
                    {
                        // The base64 text is decoded each time the image source asks for a stream,
                        // outside the try above.
                        NavigatePage(new Propaganda(ImageSource.FromStream(() =>
                        {
                            return new System.IO.MemoryStream(Convert.FromBase64String(imagempropaganda));
                        }), urlpropaganda));
                    }
                }
            }
            else
            {
                Current.MainPage = new Login();
            }

            CrossBadge.Current.ClearBadge();
        }

        #region STATIC METHODS

        public static MasterDetailPage MasterPage
        {
            get
            {
                // Null whenever MainPage is not a MasterDetailPage, and then the helpers below
                // throw a NullReferenceException.
                return Current.MainPage is MasterDetailPage ? (MasterDetailPage)Current.MainPage : null;
            }
        }

        public static void NavigatePage(Page page)
        {
            Current.MainPage = page;
        }

        /// <summary>
        /// async void, so callers cannot await it, and its exceptions do not reach the caller.
        /// </summary>
        public static async void NavigateToRoot()
        {
            await MasterPage.Detail.Navigation.PopToRootAsync(false);
        }

        public static async Task NavigateDetail(Page page)
        {
            // Hides the flyout menu before the push.
            MasterPage.IsPresented = false;
            await MasterPage.Detail.Navigation.PushAsync(page);
        }

        public static async Task NavigateDetailModal(Page page)
        {
            MasterPage.IsPresented = false;
            await MasterPage.Detail.Navigation.PushModalAsync(page);
        }

        #endregion

        protected override void OnStart()
        {
            SetFirebaseConfig();
        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            // Runs on a worker thread because AplicativoAcessado blocks on a network call.
            Task.Factory.StartNew(() =>
            {           
                AplicativoAcessado();
            });
        }

        /// <summary>
        /// Reports the institution, user type, login, platform and build of the first stored user;
        /// does nothing if there is none, and discards the reply and any failure.
        /// </summary>
        public void AplicativoAcessado()
        {
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            if (usuario != null)
            {
                try
                {
                    Task.Run(() => new SoapClient().PostAsyncAsString(
                        new Uri("https://api.example/aplicativo/v2/aplicativo.asmx"),
                        SoapClient.SoapVersion.Soap11,
                        "http://soap.example/",
                        "Acessado",
                        new Dictionary<string, object>
                        {
                            { "CodigoInstituicao", usuario.CodigoInstituicao},
                            { "Tipo", (int)usuario.Tipo},
                            { "Login", usuario.Login},
                            { "Plataforma", Device.RuntimePlatform},
                            { "Versao", DependencyService.Get<IAppVersion>().GetBuild()},
                        },
                        new Dictionary<string, object>
                        {
                            { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                        },
                        false, 90000)).GetAwaiter().GetResult();
                }
                catch
                {

                }
            }
        }

        public static string last_message_id = "";

        public static void SetFirebaseConfig()
        {
        }
    }
}
