/*
 * Shows a popup with today's and tomorrow's reminders taken from the Agenda table. The constructor
 * looks for an entry dated today with AvisarDia set and one dated tomorrow with AvisarVespera set,
 * showing each text or hiding its section. On close, each reminder whose switch is off has its
 * flag cleared and saved, then all popups are dismissed.
 */
using MileZa.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Lembrete : PopupPage
    {
        public Lembrete()
        {
            InitializeComponent ();

            {
				// Data is compared as text, so the date must be formatted exactly as the entries
				// store it.
				var data = DateTime.Today.ToString("yyyy-MM-dd");
				// When several entries match, only the first one is shown.
				var agenda = Database.Connection.Table<Agenda> ().FirstOrDefault(_ => _.Data == data && _.AvisarDia);
				if (agenda != null) {
					textoHoje.Text = agenda.Texto;
				} else {
					tituloHoje.IsVisible = false;
					textoHoje.IsVisible = false;
					stkLembrarHoje.IsVisible = false;
				}

				var diaSeguinte = DateTime.Today.AddDays (1);
				data = diaSeguinte.ToString ("yyyy-MM-dd");
				agenda = Database.Connection.Table<Agenda> ().FirstOrDefault (_ => _.Data == data && _.AvisarVespera);
				if (agenda != null) {
					// The divisor separates the two sections, so it stays visible only when
					// today's text is also shown.
					if (string.IsNullOrEmpty (textoHoje.Text)) {
						divisor.IsVisible = false;
					}

					textoAmanha.Text = agenda.Texto;
				} else {
					divisor.IsVisible = false;
					tituloAmanha.IsVisible = false;
					textoAmanha.IsVisible = false;
					stkLembrarAmanha.IsVisible = false;
				}
			}
        }

		async void OnFecharClicked (object sender, EventArgs e)
		{
			if (!lembrarHoje.IsToggled) {
				var data = DateTime.Today.ToString("yyyy-MM-dd");
				var agenda = Database.Connection.Table<Agenda> ().FirstOrDefault(_ => _.Data == data && _.AvisarDia);
				// With the flag cleared, this entry no longer matches the constructor's query when
				// the popup opens again.
				agenda.AvisarDia = false;
				Database.Connection.Update (agenda);
			}

			if (!lembrarAmanha.IsToggled) {
				var diaSeguinte = DateTime.Today.AddDays (1);
				var data = diaSeguinte.ToString ("yyyy-MM-dd");
				var agenda = Database.Connection.Table<Agenda> ().FirstOrDefault (_ => _.Data == data && _.AvisarVespera);
				agenda.AvisarVespera = false;
				Database.Connection.Update (agenda);
			}

			// This closes every popup on the stack, not just this one.
			await PopupNavigation.Instance.PopAllAsync(true);
		}
	}
}
