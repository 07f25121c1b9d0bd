/*
 * SQLite row of table "Notificacoes". Id is supplied, not auto-incremented, and Novo rows count as
 * new in the menu.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Notificacoes")]
    public class Notificacao
    {
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(80)]
        public string Titulo { get; set; }
        [MaxLength(19)]
        public string Data { get; set; }
        [MaxLength(2000)]
        public string Texto { get; set; }
        public bool Novo { get; set; }
    }
}
