using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Teste online. DataInicio e DataTermino ("yyyy-MM-dd HH:mm") são só do aparelho: quando o
    /// aluno começou e quando enviou as respostas.
    /// </summary>
    [Table("Provas")]
    public class Prova
    {
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(80)]
        public string Titulo { get; set; }
        [MaxLength(19)]
        public string Data { get; set; }
        [MaxLength(80)]
        public string Assunto { get; set; }
        [MaxLength(5)]
        public string TempoLimite { get; set; }
        [MaxLength(19)]
        public string DataLimite { get; set; }
        public int Categoria { get; set; }
        public bool Novo { get; set; }
        [MaxLength(19)]
        public string DataInicio { get; set; }
        [MaxLength(19)]
        public string DataTermino { get; set; }
    }
}
