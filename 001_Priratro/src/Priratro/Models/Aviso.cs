/*
 * Describes a notice with an optional title, text, file and date, plus a read flag.
 */
namespace Priratro.Models
{
	public class Aviso
	{
		public int Id { get; set; }
		public string? Titulo { get; set; }
		public string? Descricao { get; set; }
		public string? Arquivo { get; set; }
		public DateTime? Data { get; set; }
		public bool Lido { get; set; }
	}
}
