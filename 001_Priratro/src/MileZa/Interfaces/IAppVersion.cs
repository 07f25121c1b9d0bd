namespace MileZa.Interfaces
{
    /// <summary>
    /// Número da compilação instalada, dado pela plataforma via DependencyService.
    /// </summary>
    public interface IAppVersion
    {
        int GetBuild();
    }
}
