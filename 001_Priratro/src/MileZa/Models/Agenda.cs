/*
 * SQLite table mapping for agenda entries keyed by a text date, with eve and same-day alert flags.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Agenda")]
    public class Agenda
    {
        [PrimaryKey, MaxLength(19)]
        public string Data { get; set; }
        [MaxLength(200)]
        public string Texto { get; set; }
        public bool AvisarVespera { get; set; }
        public bool AvisarDia { get; set; }
    }
}
