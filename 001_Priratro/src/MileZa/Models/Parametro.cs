using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Valor guardado por nome, como "BLOQUEADO" e "ULTIMA_ATUALIZACAO".
    /// </summary>
    [Table("Parametros")]
    public class Parametro
    {
        [PrimaryKey, MaxLength(40)]
        public string Nome { get; set; }
        [MaxLength(200)]
        public string Valor { get; set; }
    }
}
