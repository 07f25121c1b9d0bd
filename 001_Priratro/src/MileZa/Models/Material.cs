using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Supplementary material; Arquivo is the name of the downloaded file in the "arquivos" folder.
    /// </summary>
    [Table("Materiais")]
    public class Material
    {
        public enum Tipos
        {
            HTML = 1,
            Imagem = 2,
            PDF = 3
        }

        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(80)]
        public string Titulo { get; set; }
        [MaxLength(80)]
        public string Arquivo { get; set; }
        [MaxLength(19)]
        public string Data { get; set; }
        public Tipos Tipo { get; set; }
        public bool Novo { get; set; }
    }
}
