/*
 * Handles students whose current card year differs from the available one, one at a time. The
 * constructor picks the first pending Aluno. A confirmed birth date copies the available year into
 * the current one. The next pending student is then loaded, until none remain and Principal opens.
 */
using System;
using System.Globalization;
using MileZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Yearly student-card renewal: for each student with a new year's card available, the user
    /// confirms the birth date and the available year becomes the current one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutenticaAlunos : ContentPage
    {
        private Aluno aluno;

        public AutenticaAlunos()
        {
            InitializeComponent();

            // With no pending row, aluno is null and the message shows empty values through the ?.
            // reads.
            aluno = Database.Connection.Table<Aluno>().FirstOrDefault(_ => _.AnoCarteirinhaAtual != _.AnoCarteirinhaDisponivel);
            MontaTela();
        }

        private void MontaTela()
        {
            lblMensagem.Text = $"A carteirinha {aluno?.AnoCarteirinhaDisponivel} de {aluno?.Nome} está disponível. Para liberá-la, confirme a data de nascimento do aluno.";
            nascimento.Text = "";
            msgNascimento.IsVisible = false;
        }

        private void OnConfirmarClicked(object sender, EventArgs e)
        {
            // The date must be exactly dd/MM/yyyy. For example, "05/03/2010" becomes "2010-03-05"
            // and must equal the stored Nascimento. With a null aluno every date mismatches, so
            // the update below is never reached.
            msgNascimento.IsVisible = !DateTime.TryParseExact((nascimento.Text ?? "").Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime data)
                || data.ToString("yyyy-MM-dd") != aluno?.Nascimento;
            if (msgNascimento.IsVisible)
                return;

            aluno.AnoCarteirinhaAtual = aluno.AnoCarteirinhaDisponivel;
            Database.Connection.Update(aluno);

            // The updated student no longer matches the filter, so this query returns the next
            // pending one or null.
            aluno = Database.Connection.Table<Aluno>().FirstOrDefault(_ => _.AnoCarteirinhaAtual != _.AnoCarteirinhaDisponivel);
            if (aluno == null)
                App.NavigatePage(new Principal());
            else
                MontaTela();
        }
    }
}
