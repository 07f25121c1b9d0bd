/*
 * Shows the screen that blocks the app and offers ways out, based on the reason code kept in the
 * local Parametro row named "BLOQUEADO". The constructor reads that code, and MontaTela turns it
 * into button visibility and text: "1" is an unconfirmed e-mail, "2" and "3" an expired term, and
 * anything else a required update. The two server buttons show a waiting popup, send a SOAP
 * request built from the first stored Usuario, and read the XML answer. A successful revalidation
 * deletes the "BLOQUEADO" row and moves to the Principal page; a refused one may store a new code
 * and redraw this screen.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MileZa.Interfaces;
using MileZa.Models;
using MileZa.Utils;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bloqueado : ContentPage
    {
        /// <summary>
        /// Builds the page from the stored block reason; InitializeComponent runs first because the
        /// XAML controls must exist before MontaTela sets them.
        /// </summary>
        public Bloqueado()
        {
            InitializeComponent();


            // Takes the first row whose Nome is "BLOQUEADO" and passes only its Valor on.
            Parametro bloqueado = Database.Connection.Table<Parametro>().Where(_ => _.Nome == "BLOQUEADO").FirstOrDefault();
            MontaTela(bloqueado.Valor);
        }

        /// <summary>
        /// Sets the visibility of the three buttons and the title and message for a reason code.
        /// OnRevalidarClicked calls it again when the server returns a different code, so each
        /// branch sets every control rather than relying on earlier state.
        /// </summary>
        private void MontaTela(string motivo)
        {
            // Codes are compared as exact strings, so "01" or " 1" falls through to the update
            // branch.
            if(motivo == "1")
            {
                btnReenviar.IsVisible = true;
                btnRevalidar.IsVisible = true;
                btnLoja.IsVisible = false;
                lblTitulo.Text = "AVISO\n\nE-MAIL NÃO CONFIRMADO";
                lblMensagem.Text = "Você ainda não confirmou o seu endereço de e-mail, até que o faça as funções do app ficarão indispoíveis.\n\nProcure em sua caixa de entrada pela mensagem de boas-vindas do app e clique no link de \"Ativar agora\". Se não encontrar a mensagem, verifique em sua caixa de Spam ou clique no botão \"Reenviar Email\" abaixo.\n\nCaso já tenha feito a ativação, clique no botão \"Revalidar Acesso\" abaixo.";
            }else if(motivo == "2")
            {
                btnReenviar.IsVisible = false;
                btnRevalidar.IsVisible = true;
                btnLoja.IsVisible = false;
                lblTitulo.Text = "AVISO\n\nPRAZO DE VIGÊNCIA EXPIRADO";
                lblMensagem.Text = "A validade da Carteirinha Digital e do App Priratro estão sujeitos à regularidade da contratação do seguro escolar junto à respectiva instituição ou à permanência do respectivo usuário na base de dados fornecida por essa institução contratante.\n\nEm caso de dúvidas, procure a secretaria da sua escola ou faça contato pelo e-mail aplicativo@seguradora-escolar.example";
            }else if(motivo == "3")
            {
                // Same layout and text as code "2"; only revalidation is offered for either.
                btnReenviar.IsVisible = false;
                btnRevalidar.IsVisible = true;
                btnLoja.IsVisible = false;
                lblTitulo.Text = "AVISO\n\nPRAZO DE VIGÊNCIA EXPIRADO";
                lblMensagem.Text = "A validade da Carteirinha Digital e do App Priratro estão sujeitos à regularidade da contratação do seguro escolar junto à respectiva instituição ou à permanência do respectivo usuário na base de dados fornecida por essa institução contratante.\n\nEm caso de dúvidas, procure a secretaria da sua escola ou faça contato pelo e-mail aplicativo@seguradora-escolar.example";
            }else
            {
                // Any code not matched above, including null, is treated as a required update, and
                // only the store button is shown.
                btnReenviar.IsVisible = false;
                btnRevalidar.IsVisible = false;
                btnLoja.IsVisible = true;
                lblTitulo.Text = "";
                // The title stays empty and the heading is part of the message; the store named in
                // the text depends on whether Device.RuntimePlatform is "Android".
                lblMensagem.Text = "AVISO\n\nNOVA VERSÃO DISPONÍVEL\n\nEstá disponível uma nova versão deste aplicativo n" + (Device.RuntimePlatform == "Android" ? "o Play Store" : "a Apple Store") + ", para que você continue usufruindo de suas funcionalidades é obrigatória que faça a atualização.";
            }
        }

        /// <summary>
        /// Opens the app's store listing: the Android one when the runtime platform is "Android",
        /// the Apple one on every other platform.
        /// </summary>
        private async void OnLojaClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(Device.RuntimePlatform == "Android" ? "https://play.google.com/store/apps/details?id=APP_PACKAGE_ID" : "https://apps.apple.com/app/idAPP_STORE_ID"));
        }

        /// <summary>
        /// Asks the server to send the confirmation e-mail again, for reason "1".
        /// </summary>
        private async void OnReenviarClicked(object sender, EventArgs e)
        {
            // The waiting popup stays up during the request and is removed at the end whatever the
            // outcome.
            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

            // Only the first Usuario row is used, and its fields are read inside the try, so a
            // missing row ends in the communication-failure alert.
            Usuario usuario = Database.Connection.Table<Usuario>().FirstOrDefault();

            try
            {
                SoapClient soapClient = new SoapClient();

                // The method name and its three parameters go in the body and the token goes in an
                // "Authentication" header. The reply text is parsed at once, so malformed XML also
                // lands in the catch.
                XElement result = XElement.Parse(await soapClient.PostAsyncAsString(
                    new Uri("https://www.seguradora-escolar.example/aplicativo/v2/aplicativo.asmx"),
                    SoapClient.SoapVersion.Soap11,
                    "http://desenvolvedora.example/",
                    "ReenviarEmail",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "CodigoInstituicao", usuario.CodigoInstituicao },
                        { "Tipo", (int)usuario.Tipo },
                        { "Login", usuario.Login }
                    },
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        {
                            "Authentication", new System.Collections.Generic.KeyValuePair<string, string>(
                                "Token",
                                "API_TOKEN_PLACEHOLDER"
                            )
                        }
                    },
                    false,
                    90000
                ));

                // Success is the exact text "true" in ReenviarEmailResult/Sucesso. Any other value
                // shows the failure message, and a missing element throws into the catch.
                if (result.Element("ReenviarEmailResult").Element("Sucesso").Value == "true")
                {
                    await DisplayAlert("", "E-mail de confirmação reenviado com sucesso.", "Ok");
                }else
                {
                    await DisplayAlert("", "Não foi possível reenviar o e-mail de confirmação.", "Ok");
                }
            }
            catch (Exception)
            {
                // Any exception, whether from the network, the parse or a missing element, gets
                // this same message.
                await DisplayAlert("Falha na comunicação", "Não foi possível comunicar-se com o servidor.", "Ok");
            }

            // Placed outside the try and catch so the popup closes on every path.
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Asks the server whether this user is released, sending the runtime platform and the
        /// build from IAppVersion along with the user fields.
        /// </summary>
        private async void OnRevalidarClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

            Usuario usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            try
            {
                SoapClient soapClient = new SoapClient();

                // Only the LiberadoResult element of the reply is kept; Sucesso and Dados are read
                // from it.
                XElement result = XElement.Parse(await soapClient.PostAsyncAsString(
                    new Uri("https://www.seguradora-escolar.example/aplicativo/v2/aplicativo.asmx"),
                    SoapClient.SoapVersion.Soap11,
                    "http://desenvolvedora.example/",
                    "Liberado",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "CodigoInstituicao", usuario.CodigoInstituicao },
                        { "Tipo", (int)usuario.Tipo },
                        { "Login", usuario.Login },
                        { "Plataforma", Device.RuntimePlatform },
                        { "Versao", DependencyService.Get<IAppVersion>().GetBuild() }
                    },
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        {
                            "Authentication", new System.Collections.Generic.KeyValuePair<string, string>(
                                "Token",
                                "API_TOKEN_PLACEHOLDER"
                            )
                        }
                    },
                    false,
                    90000
                )).Element("LiberadoResult");

                // As with the resend call, success means exactly "true".
                if (result.Element("Sucesso").Value == "true")
                {
                    Parametro parametro = Database.Connection.Table<Parametro>().Where(_ => _.Nome == "BLOQUEADO").FirstOrDefault();

                    // Once this row is deleted, the constructor's lookup will no longer find a
                    // stored reason.
                    Database.Connection.Delete(parametro);

                    // The popup is closed before navigating so it does not remain over Principal.
                    await PopupNavigation.Instance.PopAllAsync(true);

                    App.NavigatePage(new Principal());
                }
                else
                {
                    // On refusal, Dados carries the current block code, for example "2", which
                    // MontaTela shows as an expired term.
                    string bloqueado = result.Element("Dados").Value;

                    Parametro parametro = Database.Connection.Table<Parametro>().Where(_ => _.Nome == "BLOQUEADO").FirstOrDefault();
                    // The table and screen change only when the code differs. For example, stored
                    // "1" and returned "2" hides the resend button and shows the expiry text.
                    if(parametro.Valor != bloqueado)
                    {
                        parametro.Valor = bloqueado;

                        Database.Connection.Update(parametro);

                        MontaTela(parametro.Valor);
                    }

                    // The alert appears while the waiting popup is still up, and the popup is
                    // closed afterwards.
                    await DisplayAlert("", "Não foi possível revalidar seu acesso, informe-se com a sua escola e tente mais tarde.", "Ok");
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
            }
            catch (Exception)
            {
                // Each branch closes the popup itself, so the catch does too. It also covers
                // failures after the popup was already closed on the success path, such as during
                // navigation.
                await DisplayAlert("Falha na comunicação", "Não foi possível comunicar-se com o servidor.", "Ok");
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }
    }
}
