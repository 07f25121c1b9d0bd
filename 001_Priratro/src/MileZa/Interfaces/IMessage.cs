namespace MileZa.Interfaces
{
    /// <summary>
    /// Mensagem curta na tela (toast), dada pela plataforma via DependencyService.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
