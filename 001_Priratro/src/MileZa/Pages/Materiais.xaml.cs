/*
 * Lists the locally stored materials, newest first, and opens one when it is tapped. On first
 * appearance it shows a waiting popup and runs the materials update in a background task. It then
 * builds list items from the Material table. Back on the main thread it shows either the list or
 * the empty message, closes the popup and reports a failed update. Tapping an item finds its
 * Material by Id and opens the file from the local "arquivos" folder. If the file is absent and
 * the user agrees, it first downloads the file as base64 through a SOAP call and saves it there.
 * In both paths a material marked new is cleared in the database, on the list item and in the menu
 * counter.
 */
using MileZa.Models;
using MileZa.Utils;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Materiais : ContentPage
    {
        public Materiais()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // ItemsSource is set only when at least one material exists, so a filled list is not
            // reloaded on later appearances, while an empty result leaves it null and the load
            // runs again next time.
            if (this.Lista.ItemsSource == null)
            {
                await PopupNavigation.Instance.PushAsync(new Aguardar());

                // StartNew with an async lambda yields a Task of Task, and Unwrap makes the
                // continuation wait for the inner work, including its database reads and any
                // exception it throws.
                await Task.Factory.StartNew(async () =>
                {
                    var resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Materiais);

                    var valores = new List<ListItem>();

                    // Checking for a first row skips the query and loop when the table is empty,
                    // leaving valores empty so the message is shown.
                    if (Database.Connection.Table<Material>().FirstOrDefault() != null)
                    {
                        // Data is a string, and because its "yyyy-MM-dd HH:mm" layout puts the
                        // larger units first, descending text order is also newest-first time
                        // order.
                        var lista = Database.Connection.Table<Material>().OrderByDescending(_ => _.Data);

                        foreach (var val in lista)
                        {
                            // ParseExact throws if a stored Data value does not match the exact
                            // layout, which faults the background task.
                            var data = DateTime.ParseExact(val.Data, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                            // Id travels as a string and is parsed back to an int in OnItemTapped,
                            // so it must stay numeric.
                            var item = new ListItem { Id = val.Id.ToString(), Titulo = val.Titulo, Texto = data.ToString("dd/MM/yyyy HH:mm"), Novo = val.Novo };

                            valores.Add(item);
                        }
                    }

                    // Visibility and ItemsSource are view properties, so they are changed on the
                    // main thread rather than in the background task.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (valores.Count == 0)
                        {
                            this.Mensagem.IsVisible = true;
                        }
                        else
                        {
                            this.stkLista.IsVisible = true;
                            this.Lista.ItemsSource = valores.ToArray();
                        }

                        await PopupNavigation.Instance.PopAllAsync();

                        // The list is still shown when the update fails, because it is built from
                        // whatever the database already held.
                        if (resultado == UpdateData.Resultados.Erro)
                        {
                            CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
                        }
                    });
                }).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Quando o usuário toca em um dos itens do listview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            //Obtém a seleção do usuário e as informações do material
            var listItem = (ListItem)((ListView)sender).SelectedItem;
            int id = int.Parse(listItem.Id);
            string nome = listItem.Titulo;
            // First throws if no row has this Id, for example when the table changed after the
            // list was built.
            var material = Database.Connection.Table<Material>().First(_ => _.Id == id);
            string arquivo = material.Arquivo;

            //Desmarca o item selecionado na lista
            ((ListView)sender).SelectedItem = null;

            //Verifica a existência do arquivo salvo localmente
            var root = await FileSystem.Current.LocalStorage.CreateFolderAsync("arquivos", CreationCollisionOption.OpenIfExists);

            IFile file = null;

            // The Arquivo value from the database is used as the file name inside the local
            // "arquivos" folder.
            if (await root.CheckExistsAsync(arquivo) == ExistenceCheckResult.FileExists)
            {
                //Verifica status novo e remove o ícone se for o caso
                if (material.Novo)
                {
                    // The flag is cleared on the row, on the shown ListItem and in the menu badge
                    // so that all three stay consistent.
                    material.Novo = false;
                    listItem.Novo = false;
                    Database.Connection.Update(material);

                    var menu = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Material);

                    // The guard keeps the menu counter from going below zero, so a counter already
                    // at 0 stays 0.
                    if (menu.Novos > 0)
                    {
                        menu.Novos--;
                    }
                }

                //Abre o arquivo local
                file = await root.GetFileAsync(arquivo);

                await file.ReadAllTextAsync();

                // Tipo selects the viewer: PDF materials open in ConteudoPdf and every other type
                // opens in Conteudo, both with the saved file's path.
                if (material.Tipo == Material.Tipos.PDF)
                {
                    await App.NavigateDetail(new ConteudoPdf(nome, file.Path, "White"));
                }
                else
                {
                    await App.NavigateDetail(new Conteudo(nome, file.Path, "White"));
                }

                file = null;
            }
            else
            {
                // DisplayAlert returns true only when the user picks "Sim", and the download runs
                // only in that case.
                if (await DisplayAlert("", "O conteúdo ainda não está disponível na pasta de downloads, deseja fazê-lo agora para permitir sua visualização?", "Sim", "Não"))
                {
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(new Aguardar());

                        file = null;

                        //Busca o arquivo de material no WS
                        var soap = new SoapClient();
                        // The request calls BaixarConteudo with Tipo "2" and the material Id plus
                        // a token header, and the result element holds the file bytes as base64.
                        string xmlresult = await soap.PostAsyncAsString(
                            new Uri("https://content-host.example/app/v2/service.asmx"),
                            SoapClient.SoapVersion.Soap11,
                            "http://content-service.example/",
                            "BaixarConteudo",
                            new Dictionary<String, Object>()
                            {
                                {"Tipo", "2"},
                                {"Id", id.ToString()}
                            }, new Dictionary<String, Object>()
                            {
                                {"Authentication", new KeyValuePair<string, string>("Token", "YOUR_TOKEN_HERE")}
                            }, false, 90000);

                        //Converte o Xml em uma var
                        string base64 = System.Xml.Linq.XElement.Parse(xmlresult).Element("BaixarConteudoResult").Value;

                        //Converte a var em um array de bytes
                        byte[] bytes = Convert.FromBase64String(base64);

                        //Salva o arquivo localmente
                        file = await root.CreateFileAsync(arquivo, CreationCollisionOption.ReplaceExisting);
                        // The using block disposes the stream before the viewer opens the path, so
                        // the written bytes are complete, and ReplaceExisting overwrites any
                        // earlier file of the same name.
                        using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                        {
                            await stream.WriteAsync(bytes, 0, bytes.Length);
                        }

                        //Verifica status novo e remove o ícone se for o caso
                        if (material.Novo)
                        {
                            material.Novo = false;
                            listItem.Novo = false;
                            Database.Connection.Update(material);

                            var menu = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Material);

                            if (menu.Novos > 0)
                            {
                                menu.Novos--;
                            }
                        }

                        // The waiting popup is closed before navigating, so it does not stay over
                        // the opened content.
                        await PopupNavigation.Instance.PopAllAsync();

                        if (material.Tipo == Material.Tipos.PDF)
                        {
                            await App.NavigateDetail(new ConteudoPdf(nome, file.Path, "White"));
                        }
                        else
                        {
                            await App.NavigateDetail(new Conteudo(nome, file.Path, "White"));
                        }

                        file = null;
                        bytes = null;
                    }
                    catch
                    {
                        // Any failure in the block, whether from the request, the XML, the base64
                        // or the file write, ends here with the same popup cleanup and connection
                        // alert.
                        await PopupNavigation.Instance.PopAllAsync();
                        await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
                    }
                }
            }
        }
    }
}
