namespace MileZa.Interfaces
{
    /// <summary>
    /// Installed build number, supplied by the platform through DependencyService.
    /// </summary>
    public interface IAppVersion
    {
        int GetBuild();
    }
}
