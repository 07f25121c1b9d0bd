using System.ComponentModel.DataAnnotations;

namespace PlataformaDigital.DataAnnotations
{
    /// <summary>
    /// Caixa que precisa estar marcada (valor true).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AssertCheckedAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => value is true;
    }
}
