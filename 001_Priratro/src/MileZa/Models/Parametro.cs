using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Value stored by name, such as "BLOQUEADO" and "ULTIMA_ATUALIZACAO".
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
