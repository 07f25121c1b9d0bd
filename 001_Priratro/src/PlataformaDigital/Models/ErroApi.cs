using Newtonsoft.Json;

namespace PlataformaDigital.Models
{
    /// <summary>
    /// API error body with the message for the user.
    /// </summary>
    public class ErroApi
    {
        public string Details { get; set; }

        /// <summary>
        /// An error body read as T; null when it is empty or not JSON (a proxy's page, for one).
        /// </summary>
        public static T Ler<T>(string conteudo) where T : class
        {
            try { return JsonConvert.DeserializeObject<T>(conteudo ?? ""); }
            catch (JsonException) { return null; }
        }
    }
}
