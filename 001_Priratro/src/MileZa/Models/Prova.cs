using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Online test. DataInicio and DataTermino ("yyyy-MM-dd HH:mm") exist only on the device: when the
    /// student started and when the answers were sent.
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
