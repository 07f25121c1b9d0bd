using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace PlataformaDigital.DataAnnotations
{
    /// <summary>
    /// Data no formato dd/MM/yyyy. Vazio é válido: a obrigatoriedade fica com [Required].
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
