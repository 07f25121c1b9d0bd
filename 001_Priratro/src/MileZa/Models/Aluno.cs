/*
 * Maps one row of the Alunos SQLite table: an integer key, length-capped text columns, two very
 * large text columns for the card's front and back, two year numbers and an active flag.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Alunos")]
    public class Aluno
    {
        /// <summary>
        /// SQLite assigns the key on insert, so a new object keeps ID 0 until it is stored.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        [MaxLength(8)]
        public string CodigoInstituicao { get; set; }
        [MaxLength(80)]
        public string NomeInstituicao { get; set; }
        [MaxLength(7)]
        public string Seguradora { get; set; }
        [MaxLength(20)]
        public string Matricula { get; set; }
        [MaxLength(80)]
        public string Nome { get; set; }
        [MaxLength(40)]
        public string Turma { get; set; }
        [MaxLength(10)]
        public string Nascimento { get; set; }
        [MaxLength(500000)]
        public string FrenteCarteirinha { get; set; }
        [MaxLength(500000)]
        public string VersoCarteirinha { get; set; }
        public int AnoCarteirinhaAtual { get; set; }
        public int AnoCarteirinhaDisponivel { get; set; }
        public bool Ativo { get; set; }

    }
}
