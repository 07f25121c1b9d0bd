/*
 * Drives a cascading filter for ENEM questions: the year list is fetched once by a SOAP call, the
 * four areas are fixed, and picking a year and an area fetches the disciplines, while picking a
 * discipline fetches its subjects. Each fetch shows an Aguardar popup, parses the reply's Sucesso
 * and Dados elements, and fills the next picker's ItemsSource, clearing the ones below it. The
 * validar flag links the show button to the selection handlers, so error labels refresh live only
 * after the first attempt. A valid selection opens QuestoesEnem with year and area plus an
 * optional discipline and subject.
 */
using MileZa.Controls;
using MileZa.Models;
using MileZa.Utils;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionaQuestoesEnem : ContentPage
    {
        /// <summary>
        /// Stays false until OnExibirClicked runs, so the selection handlers don't show
        /// required-field errors before the user has tried to continue.
        /// </summary>
        bool validar = false;

        bool IsValid
        {
            get
            {
                // The page counts as valid only when all four error labels are hidden;
                // OnExibirClicked sets just the year and area labels before checking it.
                return (!msgAno.IsVisible && !msgArea.IsVisible && !msgDisciplina.IsVisible && !msgAssunto.IsVisible);
            }

        }

        public SelecionaQuestoesEnem()
        {
            InitializeComponent();

            // The areas come from this fixed list of ids 1 to 4, and OnAreaSelected sends the
            // chosen id to the server as Area.
            Area.ItemsSource = new KeyValueItem[]
                {
                    new KeyValueItem(1, "Ciências humanas e suas tecnologias"),
                    new KeyValueItem(2, "Ciências da natureza e suas tecnologias"),
                    new KeyValueItem(3, "Linguagens, códigos e suas tecnologias"),
                    new KeyValueItem(4, "Matemática e suas tecnologias"),
                };


            // The load runs from the constructor without being awaited, so the page appears first
            // and the year list fills in once the reply arrives.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
                try
                {
                    var soapClient = new SoapClient();
                    var result = XElement.Parse(await soapClient.PostAsyncAsString(new Uri("https://www.app.example/aplicativo/v2/aplicativo.asmx"), SoapClient.SoapVersion.Soap11, "http://plataforma.example/", "AnosEnem", null, new Dictionary<string, Object>()
                    {
                        { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                    }, false, 90000));

                    // If the reply lacks any of these elements, a NullReferenceException follows
                    // and the catch below reports it as a connection failure.
                    var AnosEnemResult = result.Element("AnosEnemResult");
                    var Sucesso = AnosEnemResult.Element("Sucesso");

                    // When Sucesso is anything other than "true", the pickers keep their items and
                    // no message is shown.
                    if (Sucesso.Value == "true")
                    {
                        var Dados = AnosEnemResult.Element("Dados");

                        var Anos = new List<string>();
                        // DescendantsAndSelf collects every Ano element at any depth under Dados,
                        // so nested groupings are flattened into a single list.
                        foreach (var e in Dados.DescendantsAndSelf("Ano"))
                        {
                            Anos.Add(e.Value);
                        }

                        Ano.ItemsSource = Anos.ToArray();

                        // Starting with empty arrays gives the dependent pickers a non-null source
                        // before any area or discipline is picked.
                        Disciplina.ItemsSource = new List<string>().ToArray();
                        Assunto.ItemsSource = new List<string>().ToArray();
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
                }

                // PopAllAsync closes every open popup, not just the Aguardar pushed above, and it
                // runs whether the request succeeded or failed.
                await PopupNavigation.Instance.PopAllAsync(true);

            });
        }

        public void OnLabelAnoTapped(object sender, EventArgs e)
        {
            Ano.ShowItems();
        }

        public void OnLabelAreaTapped(object sender, EventArgs e)
        {
            Area.ShowItems();
        }

        public void OnLabelDisciplinaTapped(object sender, EventArgs e)
        {
            Disciplina.ShowItems();
        }

        public void OnLabelAssuntoTapped(object sender, EventArgs e)
        {
            Assunto.ShowItems();
        }


        /// <summary>
        /// Changing the year reruns the area handler when an area is already chosen, so the
        /// discipline list is reloaded for the new year.
        /// </summary>
        void OnAnoSelected(object sender, EventArgs e)
        {
            if (validar)
            {
                msgAno.IsVisible = (Ano.SelectedItem == null);
            }

            if (Area.SelectedItem != null)
            {
                // The call is async void and is not awaited, so this handler returns before the
                // disciplines finish loading.
                OnAreaSelected(null, null);
            }
        }

        async void OnAreaSelected(object sender, EventArgs e)
        {
            if (validar)
            {
                msgArea.IsVisible = (Area.SelectedItem == null);
            }

            // Disciplines depend on both year and area, so nothing is fetched until a year is
            // picked; choosing the area first leaves the request to OnAnoSelected.
            if (Ano.SelectedItem != null)
            {
                await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
                try
                {
                    var ano = (Ano.SelectedItem).ToString();
                    var area = (Area.SelectedItem as KeyValueItem).Id;

                    var soapClient = new SoapClient();
                    var result = XElement.Parse(await soapClient.PostAsyncAsString(new Uri("https://www.app.example/aplicativo/v2/aplicativo.asmx"), SoapClient.SoapVersion.Soap11, "http://plataforma.example/", "DisciplinasEnem",
                    new Dictionary<string, Object>()
                    {
                        { "Ano", ano },
                        { "Area", area },
                    },
                    new Dictionary<string, Object>()
                    {
                        { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                    }, false, 90000));

                    var DisciplinasEnemResult = result.Element("DisciplinasEnemResult");
                    var Sucesso = DisciplinasEnemResult.Element("Sucesso");

                    if (Sucesso.Value == "true")
                    {
                        var Dados = DisciplinasEnemResult.Element("Dados");

                        var Disciplinas = new List<KeyValueItem>();
                        foreach (var item in Dados.DescendantsAndSelf("Disciplina"))
                        {
                            // Each Disciplina element needs Id and Nome children, and Id must
                            // parse as an int; otherwise the exception ends the loop and shows the
                            // connection alert.
                            Disciplinas.Add(new KeyValueItem(int.Parse(item.Element("Id").Value), item.Element("Nome").Value));
                        }

                        Disciplina.ItemsSource = Disciplinas.ToArray();

                        // Subjects belong to the previous discipline list, so they are cleared
                        // whenever the disciplines are reloaded.
                        Assunto.ItemsSource = new List<string>().ToArray();
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
                }

                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        /// <summary>
        /// Subjects are requested with the year, area and discipline ids together, so this handler
        /// relies on the year and area already being chosen.
        /// </summary>
        async void OnDisciplinaSelected(object sender, EventArgs e)
        {
            if (Disciplina.SelectedItem != null)
            {
                await PopupNavigation.Instance.PushAsync(new Aguardar(), true);
                try
                {
                    var ano = (Ano.SelectedItem).ToString();
                    var area = (Area.SelectedItem as KeyValueItem).Id;
                    var disciplina = (Disciplina.SelectedItem as KeyValueItem).Id;

                    var soapClient = new SoapClient();
                    var result = XElement.Parse(await soapClient.PostAsyncAsString(new Uri("https://www.app.example/aplicativo/v2/aplicativo.asmx"), SoapClient.SoapVersion.Soap11, "http://plataforma.example/", "AssuntosEnem",
                    new Dictionary<string, Object>()
                    {
                        { "Ano", ano },
                        { "Area", area },
                        { "Disciplina", disciplina },
                    },
                    new Dictionary<string, Object>()
                    {
                        { "Authentication", new KeyValuePair<string, string>("Token", "YOUR_API_TOKEN") }
                    }, false, 90000));

                    var AssuntosEnemResult = result.Element("AssuntosEnemResult");
                    var Sucesso = AssuntosEnemResult.Element("Sucesso");

                    if (Sucesso.Value == "true")
                    {
                        var Dados = AssuntosEnemResult.Element("Dados");

                        var Assuntos = new List<string>();
                        foreach (var item in Dados.DescendantsAndSelf("Assunto"))
                        {
                            // Unlike disciplines, subjects are kept as plain strings, and their
                            // text is later passed to QuestoesEnem through ToString.
                            Assuntos.Add(item.Value);
                        }

                        Assunto.ItemsSource = Assuntos.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
                }

                await PopupNavigation.Instance.PopAllAsync(true);
            }

        }

        void OnAssuntoSelected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// From the first click on, validar makes later year and area selections update their error
        /// labels right away.
        /// </summary>
        async void OnExibirClicked(object sender, EventArgs e)
        {
            validar = true;

            // Only year and area are required here; discipline and subject may stay empty.
            msgAno.IsVisible = (Ano.SelectedItem == null);
            msgArea.IsVisible = (Area.SelectedItem == null);

            if (IsValid)
            {
                var ano = (Ano.SelectedItem).ToString();
                var area = (Area.SelectedItem as KeyValueItem).Id;
                var area_nome = (Area.SelectedItem as KeyValueItem).Value;
                // With no discipline chosen this is null, and the ?. operators below likewise pass
                // null for the discipline name and the subject.
                int? disciplina = (Disciplina.SelectedItem == null) ? null : (Disciplina.SelectedItem as KeyValueItem).Id;

                await App.NavigateDetail(new QuestoesEnem(ano, area, area_nome, disciplina, (Disciplina.SelectedItem as KeyValueItem)?.Value, Assunto.SelectedItem?.ToString()));
            }
        }
    }
}
