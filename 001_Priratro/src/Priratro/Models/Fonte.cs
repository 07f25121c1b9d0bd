/*
 * Pairs an optional Familia string with an optional Dados string.
 */
namespace Priratro.Models
{
	public class Fonte
	{
		public string? Familia { get; set; }
		public string? Dados { get; set; }
	}
}
