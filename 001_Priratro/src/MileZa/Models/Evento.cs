/*
 * Maps events to the Eventos SQLite table, keyed by a date string, so at most one event exists per
 * stored date.
 */
using SQLite;

namespace MileZa.Models
{
    [Table("Eventos")]
    public class Evento
    {
        /// <summary>
        /// Tipos de eventos existentes
        /// </summary>
        public enum Tipos
        {
            /// <summary>
            /// Values start at 1 and are stored as integers in the Tipo column.
            /// </summary>
            NaoLetivo = 1,
            Letivo = 2,
            Ferias = 3,
            Feriado = 4,
            Recesso = 5
        }

        [PrimaryKey, MaxLength(19)]
        public string Data { get; set; }
        [MaxLength(80)]
        public string Titulo { get; set; }
        public Tipos Tipo { get; set; }
        public bool Novo { get; set; }
    }

}
