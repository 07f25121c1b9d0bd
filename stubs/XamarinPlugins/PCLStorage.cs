// Stands in for PCLStorage: its folder and file calls over System.IO, rooted in the app-data
// folder (APP_DADOS, else <LocalApplicationData>/telefone).
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// PCLStorage's CreationCollisionOption also has GenerateUniqueName and FailIfExists, which
    /// this stub leaves out.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new FileSystemFolder(Environment.GetEnvironmentVariable("APP_DADOS") is string dados && dados != ""
            ? dados : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telefone"));
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string caminho = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(caminho) && option == CreationCollisionOption.ReplaceExisting)
                Directory.Delete(caminho, true);
            return Task.FromResult<IFolder>(new FileSystemFolder(caminho));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string caminho = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(caminho) || option == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(caminho, new byte[0]);
            return Task.FromResult<IFile>(new FileSystemFile(caminho));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string caminho = System.IO.Path.Combine(Path, name);
            if (!File.Exists(caminho))
                throw new FileNotFoundException(caminho);
            return Task.FromResult<IFile>(new FileSystemFile(caminho));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string caminho = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(caminho) ? ExistenceCheckResult.FileExists
                : Directory.Exists(caminho) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess) => Task.FromResult<Stream>(fileAccess == FileAccess.Read
            ? File.OpenRead(Path) : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var leitor = new StreamReader(await file.OpenAsync(FileAccess.Read)))
                return await leitor.ReadToEndAsync();
        }
    }
}
