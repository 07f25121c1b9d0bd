/*
 * Lets the user browse accredited providers in three steps: states, then cities, then providers.
 * Opening the page loads the states. Choosing a state loads its cities. Choosing a city fills the
 * provider list, and tapping a provider shows its details. Each step reads the selected student's
 * Seguradora from the local database and sends a SOAP request. Later steps also reuse the earlier
 * picker selections, so requests follow the order in which the user picks. Every request shows the
 * Aguardar popup while it runs and then closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using MileZa.Models;
using MileZa.Utils;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Credenciados : ContentPage
    {
        public Credenciados()
        {
            // InitializeComponent builds the XAML and sets the Estado, Cidade and Lista fields
            // that the handlers below use.
            InitializeComponent();
        }

        /// <summary>
        /// Envia a requisição para pegar os estados que possuem credenciados
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Mostra aguarde
            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

            // The popup is pushed before this try, so PopAllAsync still runs after a failed
            // request.
            try
            {
                // The student is looked up again on every request, so it always uses the current
                // IdAlunoSelecionado setting.
                var aluno = Database.Connection.Table<Aluno>().Where(_ => _.ID == Setting.Current.IdAlunoSelecionado).FirstOrDefault();
                string xml = await new SoapClient().PostAsyncAsString(
                    new Uri(@"https://www.seguro24h.example/app/aplicativo/v2/aplicativo.asmx"),
                    SoapClient.SoapVersion.Soap11,
                    "http://webservice.example/",
                    "EstadosCredenciados",
                    new Dictionary<string, object>() { { "Seguradora", aluno.Seguradora } },
                    new Dictionary<string, object>() { { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") } },
                    false, 90000);

                // A missing result or Sucesso element throws here or below, and the catch then
                // shows the connection alert.
                var resultado = XElement.Parse(xml).Element("EstadosCredenciadosResult");

                // Any Sucesso value other than "true" leaves the pickers unchanged and shows no
                // message.
                if (resultado.Element("Sucesso").Value == "true")
                {
                    var estados = new List<string>();
                    // DescendantsAndSelf finds Estado elements at any depth under Dados, in
                    // document order.
                    foreach (XElement item in resultado.Element("Dados").DescendantsAndSelf("Estado"))
                    {
                        estados.Add(item.Value);
                    }

                    Estado.ItemsSource = estados.ToArray();

                    // Cidade is emptied so that cities from an earlier state are not shown with
                    // the new state list.
                    Cidade.ItemsSource = new List<ListItem>().ToArray();
                }
            }
            catch (Exception)
            {
                // Every exception, including a failed parse or a missing student, leads to this
                // same connection message.
                await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
            }

            // Esconde o aguarde
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Chamado quando o Label de Estado é pressionado
        /// </summary>
        public void OnLabelEstadoTapped(object sender, EventArgs e)
        {
            // ShowItems is how the pickers open their list when the label beside them is tapped.
            Estado.ShowItems();
        }

        /// <summary>
        /// Chamado quando o Label de Cidade é pressionado
        /// </summary>
        public void OnLabelCidadeTapped(object sender, EventArgs e)
        {
            Cidade.ShowItems();
        }

        /// <summary>
        /// Envia a requisição para pegar as cidades que cobrem o estado selecionado
        /// </summary>
        public async void OnEstadoSelected(object sender, EventArgs e)
        {
            // Mostra aguarde
            await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

            try
            {
                // Estado.SelectedItem, which the user picked, is sent as the state filter.
                var aluno= Database.Connection.Table<Aluno>().Where(_ => _.ID == Setting.Current.IdAlunoSelecionado).FirstOrDefault();
                string xml = await new SoapClient().PostAsyncAsString(
                    new Uri(@"https://www.seguro24h.example/app/aplicativo/v2/aplicativo.asmx"),
                    SoapClient.SoapVersion.Soap11,
                    "http://webservice.example/",
                    "CidadesCredenciados",
                    new Dictionary<string, object>() { { "Seguradora", aluno.Seguradora },{"Estado", Estado.SelectedItem.ToString() } },
                    new Dictionary<string, object>() { { "Authentication",new KeyValuePair<string,string>("Token", "YOUR_API_TOKEN") } },
                    false, 90000);

                var resultado = XElement.Parse(xml).Element("CidadesCredenciadosResult");

                if (resultado.Element("Sucesso").Value == "true")
                {
                    var cidades = new List<string>();
                    foreach (XElement item in resultado.Element("Dados").DescendantsAndSelf("Cidade"))
                    {
                        cidades.Add(item.Value);
                    }

                    Cidade.ItemsSource = cidades.ToArray();

                    // Lista is emptied so the providers from the previous city disappear when new
                    // cities arrive.
                    Lista.ItemsSource = new List<ListItem>().ToArray();
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
            }

            // Esconde o aguarde
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Envia a requisição para pegar os credenciados da cidade selecionada
        /// </summary>
        public async void OnCidadeSelected(object sender, EventArgs e)
        {
            // A null city selection ends here without showing the popup or sending a request.
            if (Cidade.SelectedItem == null)
                return;

            // Here the popup push is inside the try, so a failure while pushing also leads to the
            // alert and PopAllAsync.
            try
            {
                // Mostra aguarde
                await PopupNavigation.Instance.PushAsync(new Aguardar(), true);

                var aluno = Database.Connection.Table<Aluno>().Where(_ => _.ID == Setting.Current.IdAlunoSelecionado).FirstOrDefault();
                string xml = await new SoapClient().PostAsyncAsString(
                    new Uri(@"https://www.seguro24h.example/app/aplicativo/v2/aplicativo.asmx"),
                    SoapClient.SoapVersion.Soap11,
                    "http://webservice.example/",
                    "Credenciados",
                    new Dictionary<string, object>() { { "Seguradora", aluno.Seguradora }, { "Estado", Estado.SelectedItem.ToString() }, { "Cidade", Cidade.SelectedItem.ToString() } },
                    new Dictionary<string, object>() { { "Authentication",new KeyValuePair<string,string>("Token", "YOUR_API_TOKEN") } },
                    false, 90000);

                var resultado = XElement.Parse(xml).Element("CredenciadosResult");

                if (resultado.Element("Sucesso").Value == "true")
                {
                    var list = new List<ListItem>();
                    foreach (XElement item in resultado.Element("Dados").DescendantsAndSelf("Credenciado"))
                    {
                        var estado = item.Element("Estado").Value;
                        var cidade = item.Element("Cidade").Value;
                        var bairro = item.Element("Bairro").Value;
                        var nome = item.Element("Nome").Value;
                        var tipo = item.Element("Tipo").Value;

                        // Texto is built as "tipo. bairro - cidade/estado". For example, Tipo
                        // "Oficina", Bairro "Centro", Cidade "Recife" and Estado "PE" give
                        // "Oficina. Centro - Recife/PE". OnItemTapped relies on the first dot in
                        // this text.
                        list.Add(new ListItem() { Titulo = nome, Texto = tipo + ". " + bairro + " - " + cidade + "/" + estado });
                    }

                    Lista.ItemsSource = list.ToArray();
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
            }

            // Esconde o aguarde
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Chamado qunado o item de um credenciado é pressionado
        /// </summary>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The item is read before the selection is cleared below, because afterwards
            // SelectedItem would be null.
            var item = (ListItem)((ListView)sender).SelectedItem;
            var titulo = item.Titulo;
            // The split uses the first dot, so a Tipo that contains a dot is cut at that dot.
            var p = item.Texto.IndexOf(".");

            var tipo = item.Texto.Substring(0, p);
            // The rest of the text keeps the space after the dot. With "Oficina. Centro -
            // Recife/PE", tipo is "Oficina" and cidade is " Centro - Recife/PE".
            var cidade = item.Texto.Substring(p + 1);

            ((ListView)sender).SelectedItem = null;

            // The title line is empty, so the alert shows only the name, type and location lines.
            await DisplayAlert("", $"{titulo}\n{tipo}\n{cidade}", "Fechar");
        }
    }
}
