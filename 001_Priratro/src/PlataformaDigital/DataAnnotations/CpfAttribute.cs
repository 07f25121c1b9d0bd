/*
 * Validates a CPF string by its digit count and its two check digits, which Verificador computes.
 */
using System.ComponentModel.DataAnnotations;

namespace PlataformaDigital.DataAnnotations
{
    /// <summary>
    /// CPF with 11 digits and correct check digits, with or without mask (000.000.000-00).
    /// Empty is valid: [Required] handles mandatory fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CpfAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var texto = value as string;
            if (string.IsNullOrWhiteSpace(texto))
                return true;

            texto = texto.Trim().Replace(".", "").Replace("-", "");
            // Repeated digits such as 111.111.111-11 pass the check-digit math, so they are
            // refused here.
            if (texto.Length != 11 || !texto.All(char.IsAsciiDigit) || texto.Distinct().Count() == 1)
                return false;

            var digitos = texto.Select(c => c - '0').ToArray();
            return digitos[9] == Verificador(digitos, 9) && digitos[10] == Verificador(digitos, 10);
        }

        /// <summary>
        /// Weights run from quantidade+1 down to 2. For digits 1 to 9, the sum is 210 and the
        /// remainder is 1, so the tenth digit is 0. With that 0 added, the eleventh digit works out
        /// to 9, giving 123.456.789-09.
        /// </summary>
        private static int Verificador(int[] digitos, int quantidade)
        {
            var soma = 0;
            for (var i = 0; i < quantidade; i++)
                soma += digitos[i] * (quantidade + 1 - i);
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
