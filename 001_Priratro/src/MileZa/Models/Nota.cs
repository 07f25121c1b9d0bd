using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// A student's grade in a subject; Avaliacao is the Id of the Avaliacao (the report-card column).
    /// </summary>
    [Table("Notas")]
    public class Nota
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int IdAluno { get; set; }
        public int Avaliacao { get; set; }
        [MaxLength(80)]
        public string Disciplina { get; set; }
        [MaxLength(20)]
        public string Valor { get; set; }
        public bool Novo { get; set; }
    }
}
