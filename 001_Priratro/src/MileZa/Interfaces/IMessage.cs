namespace MileZa.Interfaces
{
    /// <summary>
    /// Short on-screen message (toast), supplied by the platform through DependencyService.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
