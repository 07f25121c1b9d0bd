using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// Circular salva em base
    /// </summary>
    [Table("Circulares")]
    public class Circular
    {
        /// <summary>
        /// Tipos de aquivos existentes
        /// </summary>
        public enum Tipos
        {
            /// <summary>
            /// Enum values are stored as their integer numbers, so renumbering would change the
            /// meaning of rows already saved.
            /// </summary>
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
    }

    /// <summary>
    /// Relação das circulares com o aluno
    /// </summary>
    [Table("CircularesAlunos")]
    public class CircularAluno
    {
        /// <summary>
        /// One row per circular and student pair; Novo is tracked for each student separately.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int IdCircular { get; set; }
        public int IdAluno { get; set; }
        public bool Novo { get; set; }
    }

    /// <summary>
    /// Circular montado para ler dados de receber circular
    /// </summary>
    public class CircularNovo
    {
        /// <summary>
        /// This class has neither a Table attribute nor a key; it carries the Circular columns
        /// together with a student's Novo flag.
        /// </summary>
        public int Id { get; set; }
        public string Titulo { get; set; }
        public string Arquivo { get; set; }
        public string Data { get; set; }
        public Circular.Tipos Tipo { get; set; }
        public bool Novo { get; set; }
    }
}
