/*
 * SQLite row of table "Videos". Id is supplied, not auto-incremented, and Novo rows count as new
 * in the Videoteca menu entry.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Videos")]
    public class Video
    {
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(80)]
        public string Titulo { get; set; }
        [MaxLength(19)]
        public string Data { get; set; }
        [MaxLength(80)]
        public string Assunto { get; set; }
        [MaxLength(200)]
        public string URL { get; set; }
        public bool Novo { get; set; }
    }
}
