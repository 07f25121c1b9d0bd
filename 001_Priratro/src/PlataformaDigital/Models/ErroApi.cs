namespace PlataformaDigital.Models
{
    /// <summary>
    /// API error body with the message for the user.
    /// </summary>
    public class ErroApi
    {
        public string Details { get; set; }
    }
}
