using System.ComponentModel.DataAnnotations;

namespace PlataformaDigital.DataAnnotations
{
    /// <summary>
    /// Checkbox that must be checked (value true).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AssertCheckedAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => value is true;
    }
}
