namespace PlataformaDigital.Models
{
    /// <summary>
    /// Corpo de erro da API com a mensagem para o usuário.
    /// </summary>
    public class ErroApi
    {
        public string Details { get; set; }
    }
}
