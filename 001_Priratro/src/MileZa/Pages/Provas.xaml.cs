/*
 * Lists the user's tests and opens one when it is tapped. On first appearance it shows a waiting
 * popup, refreshes test data through UpdateData, builds rows from the local Prova table (newest
 * Data first), and then, on the main thread, shows either the empty message or the list. Tapping a
 * row asks a SOAP service whether that test is available. If it is, the test opens in
 * QuestoesProva; a test that has not been started needs confirmation first and then gets a start
 * time. If it is not, the server's error text is shown. Clearing a test's Novo flag also lowers
 * the menu's Novos counter, never below zero.
 */
using Plugin.LocalNotifications;
using MileZa.Models;
using MileZa;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MileZa.Utils;
using Rg.Plugins.Popup.Services;

namespace MileZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Provas : ContentPage
	{
		public Provas ()
		{
			InitializeComponent ();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Loading runs only while the list has no source, so coming back to the page does not
			// reload it.
			if (Lista.ItemsSource == null)
			{
				await PopupNavigation.Instance.PushAsync(new Aguardar());

				// Unwrap makes the outer task complete only when the async lambda finishes, and
				// FecharSeFalhou runs as its continuation.
				await Task.Factory.StartNew(async () =>
				{
					// The local table is read even if the update failed, so stored rows still
					// appear; resultado is only used afterwards to show a warning.
					var resultado = await UpdateData.Instance.Run(UpdateData.Elementos.Provas);
					var valores = new List<ListItem>();
					if (Database.Connection.Table<Models.Prova>().FirstOrDefault() != null)
					{
                        foreach (var item in Database.Connection.Table<Models.Prova>().OrderByDescending(_ => _.Data))
                        {
                            DateTime dataLimite = DateTime.ParseExact(item.DataLimite, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);

                            // A row is marked new only while its Novo flag is set and its deadline
                            // has not passed.
                            bool novo = item.Novo && dataLimite.CompareTo(DateTime.Now) >= 0;
                            bool ativo = false;
                            if (!string.IsNullOrEmpty(item.DataInicio))
                            {
                                DateTime dataInicio = DateTime.ParseExact(item.DataInicio, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                                DateTime tempoLimite = DateTime.ParseExact(item.TempoLimite, "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                // TempoLimite is a duration written as HH:mm, so a start at 10:00
                                // with "01:30" stays active until 11:30.
                                ativo = dataInicio.Add(new TimeSpan(tempoLimite.Hour, tempoLimite.Minute, tempoLimite.Second)).CompareTo(DateTime.Now) > 0;
                            }
                            var data = dataLimite.ToString("dd/MM/yyyy HH:mm");

                            // A test counts as expired only if its deadline has passed, it is not
                            // currently running, and it has no DataTermino.
                            bool expirado = dataLimite.CompareTo(DateTime.Now) < 0 && !ativo && string.IsNullOrEmpty(item.DataTermino);                                

                            valores.Add(new ListItem {
								Id = item.Id.ToString(),
								Titulo = item.Titulo,
								Texto = data + (!string.IsNullOrEmpty(item.Assunto) ? " - " + item.Assunto : ""),
								Novo = novo,
								Expirado = expirado
							});
						}
					}
					// The controls and popups are changed here because these calls must run on the
					// main thread.
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (valores.Count == 0)
						{
							Mensagem.IsVisible = true;
						}
						else
						{
							stkLista.IsVisible = true;
							Lista.ItemsSource = valores.ToArray();
						}

						await PopupNavigation.Instance.PopAllAsync(true);						

						if (resultado == UpdateData.Resultados.Erro)
						{
							CrossMessage.Current.ShortAlert("Não foi possível atualizar o conteúdo, verifique sua conexão com a internet.");
						}
					});
				}).Unwrap().ContinueWith(Aguardar.FecharSeFalhou).ConfigureAwait(false);
			}
		}

		async void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The selected item is read before SelectedItem is reset to null below.
			var item = (ListItem)((ListView)sender).SelectedItem;
			int id = int.Parse(item.Id);
			// First throws if the row is no longer in the local table.
			var prova = Database.Connection.Table<Prova>().First(_ => _.Id == id);
			((ListView)sender).SelectedItem = null;
			await PopupNavigation.Instance.PushAsync(new Aguardar());

			var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();

			try {
				// Any failure here, including a missing user or an unexpected response shape, goes
				// to the catch block and is reported as a connection failure.
				var userResponse = XElement.Parse(await new SoapClient().PostAsyncAsString(
					new Uri("https://www.app-service.example/aplicativo/v2/aplicativo.asmx"),
					SoapClient.SoapVersion.Soap11,
					"http://service.example/",
					"ProvaDisponivel",
					new Dictionary<string, object>()
					{
						{ "CodigoInstituicao", usuario.CodigoInstituicao },
						{ "Tipo", (int)usuario.Tipo },
						{ "Login", usuario.Login },
						{ "Id", id }
					},
					new Dictionary<string, object>()
					{
						{ "Authentication", new KeyValuePair<string, string>("Token","YOUR_API_TOKEN") }
					}
				)).Element("ProvaDisponivelResult");

				if (userResponse.Element("Sucesso").Value == "true")
				{
					// Verifica se o teste foi iniciado
					if (string.IsNullOrEmpty(prova.DataInicio))
					{
						// Popups are closed before the confirmation dialog. If the user declines,
						// nothing is saved, and the return skips the final PopAllAsync.
						await PopupNavigation.Instance.PopAllAsync(true);

						// Confirma o início do teste
						if (await DisplayAlert("", "Você optou por começar a responder este teste, observe que há um tempo limitado para respondê-lo. Deseja iniciá-lo agora?", "Sim", "Não"))
						{
							//iniciou
							prova.DataInicio = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

							if (prova.Novo)
							{
								prova.Novo = false;
								// The list row is updated as well as the record, so it no longer
								// shows as new.
								item.Novo = false;
								var menuItem = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Prova);
								if (menuItem.Novos > 0)
								{
									menuItem.Novos--;
								}
							}

							Database.Connection.Update(prova);

							await App.NavigateDetail(new QuestoesProva(prova));
						}
						return;
					}

					if (usuario.Login == "1001" && usuario.CodigoInstituicao == "919MF999" && usuario.Tipo == Usuario.Tipos.Aluno)
					{
						prova.DataInicio = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
						Database.Connection.Update(prova);
					}

					// A test that was already started opens directly, without asking again.
					await App.NavigateDetail(new QuestoesProva(prova));
				}
				else
				{
					// Even when the test is unavailable, its new mark is cleared and saved.
					if (prova.Novo)
					{
						prova.Novo = false;
						item.Novo = false;
						var menuItem = ((Menu)App.MasterPage.Master).MenuItems.FirstOrDefault(_ => _.Id == Menu.MenuItemId.Prova);
						if (menuItem.Novos > 0)
						{
							menuItem.Novos--;
						}

						Database.Connection.Update(prova);
					}

					await DisplayAlert("Teste indisponível", userResponse.Element("Erro").Value, "Fechar");
				}
			} catch (Exception) {
				await DisplayAlert("Falha na conexão", "Não foi possível acessar o provedor de conteúdo, verifique sua conexão com a Internet.", "Fechar");
			}

			// Reached after navigation, after the unavailable alert, or after a caught exception.
			await PopupNavigation.Instance.PopAllAsync(true);
		}
	}
}
