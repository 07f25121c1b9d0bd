/*
 * Collects the sign-in data: an institution code, an integer Tipo, student and guardian
 * identifiers, a birth date and a password.
 */
namespace Priratro.Models
{
    public class Credencial
    {
        public string? CodigoInstituicao { get; set; }
        public int Tipo { get; set; }
        public string? Matricula { get; set; }
        public string? CpfAluno { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string? NomeResponsavel { get; set; }
        public string? CpfResponsavel { get; set; }
        public string? Senha { get; set; }

        /// <summary>
        /// This second group adds Susep, email and phone with a WhatsApp flag; apart from Tipo and
        /// TemWhatsapp, every field is nullable.
        /// </summary>
        public string? Susep { get; set; }
        public string? Email { get; set; }
        public string? Telefone { get; set; }
        public bool TemWhatsapp { get; set; }

    }
}
