namespace PlataformaDigital.Models
{
    /// <summary>
    /// Server internal error body (ASP.NET Web API HttpError).
    /// </summary>
    public class ErroInterno
    {
        public string ExceptionMessage { get; set; }
    }
}
