namespace PlataformaDigital.Models
{
    /// <summary>
    /// Corpo de erro interno do servidor (HttpError do ASP.NET Web API).
    /// </summary>
    public class ErroInterno
    {
        public string ExceptionMessage { get; set; }
    }
}
