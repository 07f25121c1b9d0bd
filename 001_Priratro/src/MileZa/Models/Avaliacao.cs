/*
 * SQLite row for Avaliacoes: caller-assigned integer key plus a name up to 20 characters.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Avaliacoes")]
    public class Avaliacao
    {
        
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(20)]
        public string Nome { get; set; }
    }
}
