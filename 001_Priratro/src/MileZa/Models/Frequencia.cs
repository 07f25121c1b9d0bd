using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// A student's attendance on one day (Data "yyyy-MM-dd"); IdSituacao 1 present, 2 late, 3 absent.
    /// </summary>
    [Table("Frequencias")]
    public class Frequencia
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int IdAluno { get; set; }
        [MaxLength(10)]
        public string Data { get; set; }
        [MaxLength(20)]
        public string Hora { get; set; }
        public int IdSituacao { get; set; }
        public bool Novo { get; set; }
    }
}
