/*
 * Popup editing the Agenda row whose key is the day as "yyyy-MM-dd". The constructor loads the
 * text and reminder toggles. Salvar writes or deletes that row, refreshes the owning Calendario,
 * and closes the popups.
 */
using System;
using MileZa.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Personal note for a calendar day, with reminders the day before and on the day; saving it
    /// without text deletes the note.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarAgenda : PopupPage
    {
        /// <summary>
        /// The same key string is used for Find, Delete and InsertOrReplace, so a day has at most
        /// one note.
        /// </summary>
        private readonly string data;
        private readonly Calendario calendario;

        public EditarAgenda(DateTime data, Calendario calendario)
        {
            InitializeComponent();

            this.data = data.ToString("yyyy-MM-dd");
            this.calendario = calendario;
            lblData.Text = data.ToString("dd/MM/yyyy");

            // Find returns null when the day has no note, so the fallbacks give empty text and
            // both reminders off.
            Agenda agenda = Database.Connection.Find<Agenda>(this.data);
            texto.Text = agenda?.Texto ?? "";
            avisarVespera.IsToggled = agenda?.AvisarVespera ?? false;
            avisarDia.IsToggled = agenda?.AvisarDia ?? false;
        }

        private async void OnSalvarClicked(object sender, EventArgs e)
        {
            // Text that is only whitespace counts as empty and deletes the note.
            string anotacao = (texto.Text ?? "").Trim();
            if (anotacao == "")
            {
                Database.Connection.Delete<Agenda>(data);
            }
            else
            {
                // Replaces an existing note for the same day instead of adding a second one.
                Database.Connection.InsertOrReplace(new Agenda
                {
                    Data = data,
                    Texto = anotacao,
                    AvisarVespera = avisarVespera.IsToggled,
                    AvisarDia = avisarDia.IsToggled
                });
            }
            // Refreshing before closing lets the calendar show the change once the popup is gone.
            calendario.Update();
            // PopAllAsync closes every open popup, not only this one.
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        private async void OnCancelarClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
