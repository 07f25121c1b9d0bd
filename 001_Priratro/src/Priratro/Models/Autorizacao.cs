/*
 * Carries an authorization outcome as a flag plus an optional reason.
 */
namespace Priratro.Models
{
    public class Autorizacao
    {
        public bool Autorizado { get; set; }
        public string? Motivo { get; set; }
    }
}
