/*
 * SQLite mapping of the signed-in user. Pages read it with FirstOrDefault. It holds credentials,
 * institution data, a base64 logo and the on/off flags that decide which menu entries appear.
 */
using SQLite;

namespace MileZa.Models
{
    /// <summary>
    /// The signed-in user (one row) with the institution's options. The columns follow what the
    /// MAUI app's migration reads from db.db3.
    /// </summary>
    [Table("Usuarios")]
    public class Usuario
    {
        /// <summary>
        /// The numbers are sent to the server as "Tipo".
        /// </summary>
        public enum Tipos
        {
            Aluno = 1,
            Funcionario = 2,
            Responsavel = 3,
            Corretor = 4
        }

        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// IncluirFilho sends this value to the Login service as "CPF".
        /// </summary>
        [MaxLength(80)]
        public string Login { get; set; }
        [MaxLength(80)]
        public string Senha { get; set; }
        [MaxLength(8)]
        public string CodigoInstituicao { get; set; }
        [MaxLength(200)]
        public string SiteInstituicao { get; set; }
        [MaxLength(80)]
        public string Nome { get; set; }
        [MaxLength(80)]
        public string Email { get; set; }
        /// <summary>
        /// Starts as "" so a new object has no null phone. The other strings start null.
        /// </summary>
        [MaxLength(20)]
        public string Telefone { get; set; } = "";
        [MaxLength(20)]
        public string Susep { get; set; }
        /// <summary>
        /// Stored as its integer value, so renumbering Tipos changes both stored rows and what is
        /// sent.
        /// </summary>
        public Tipos Tipo { get; set; }
        /// <summary>
        /// Base64 image data. Menu.ConfiguraLogo decodes it and uses the bundled logo when it is
        /// empty.
        /// </summary>
        [MaxLength(500000)]
        public string Logotipo { get; set; }
        /// <summary>
        /// Menu.ConfiguraMenu shows the Site entry only when this is true and SiteInstituicao is
        /// not empty. The Enem and Rede entries and the Usa* entries follow their own flags.
        /// </summary>
        public bool ExibeSite { get; set; }
        public bool ExibeCantinaSegura { get; set; }
        public bool ExibeEnem { get; set; }
        public bool UsaCalendario { get; set; }
        public bool ExibeProtecoes { get; set; }
        public bool ExibeRede { get; set; }
        public bool ExibeDocumentosReembolso { get; set; }
        public bool ExibeSelfie { get; set; }
        public bool ExibeLaminaBoasVindas { get; set; }
        public bool UsaCircular { get; set; }
        public bool UsaMaterial { get; set; }
        public bool UsaNotificacao { get; set; }
        public bool UsaFrequencia { get; set; }
        public bool UsaNotas { get; set; }
        public bool UsaVideos { get; set; }
        public bool UsaProvas { get; set; }
        [MaxLength(19)]
        public string DataLaminaBoasVindas { get; set; }
    }
}
