using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace PlataformaDigital.DataAnnotations
{
    /// <summary>
    /// Date in dd/MM/yyyy format. Empty is valid: [Required] handles mandatory fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DateAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var texto = value as string;
            return string.IsNullOrWhiteSpace(texto) ||
                DateTime.TryParseExact(texto.Trim(), "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }
    }
}
