// Stand-in for PCLStorage: FileSystem.Current.LocalStorage is the device folder's files/, with real file IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }
    /// <summary>
    /// PCLStorage also has GenerateUniqueName and FailIfExists, which this stub lacks.
    /// </summary>
    public enum CreationCollisionOption { OpenIfExists, ReplaceExisting }
    /// <summary>
    /// PCLStorage also has GenerateUniqueName and FailIfExists, so MoveAsync here only ever
    /// replaces or, when an argument outside the enum is cast in, fails on an existing target.
    /// </summary>
    public enum NameCollisionOption { ReplaceExisting }
    public enum FileAccess { ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> GetFileAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IList<IFile>> GetFilesAsync();
    }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task MoveAsync(string newPath, NameCollisionOption collisionOption);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new DiskFolder(StandIn.DeviceFolder.Files);

        // null when there is no such file.
        public Task<IFile> GetFileFromPathAsync(string path) => Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);
    }

    class DiskFolder : IFolder
    {
        public DiskFolder(string path) { Path = path; }
        public string Path { get; }
        string Child(string name) => System.IO.Path.Combine(Path, name);

        public Task<ExistenceCheckResult> CheckExistsAsync(string name) => Task.FromResult(
            File.Exists(Child(name)) ? ExistenceCheckResult.FileExists :
            Directory.Exists(Child(name)) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);

        public Task<IFolder> GetFolderAsync(string name) => Directory.Exists(Child(name))
            ? Task.FromResult<IFolder>(new DiskFolder(Child(name)))
            : Task.FromException<IFolder>(new DirectoryNotFoundException("Directory does not exist: " + Child(name)));

        public Task<IFile> GetFileAsync(string name) => File.Exists(Child(name))
            ? Task.FromResult<IFile>(new DiskFile(Child(name)))
            : Task.FromException<IFile>(new FileNotFoundException("File does not exist: " + Child(name)));

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(Child(desiredName))) Directory.Delete(Child(desiredName), true);
            return Task.FromResult<IFolder>(new DiskFolder(Directory.CreateDirectory(Child(desiredName)).FullName));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path)) File.Create(path).Dispose();
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync() =>
            Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList());
    }

    class DiskFile : IFile
    {
        public DiskFile(string path) { Path = path; }
        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess) => Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption)
        {
            File.Move(Path, newPath, collisionOption == NameCollisionOption.ReplaceExisting);
            Path = newPath;
            return Task.CompletedTask;
        }
    }
}
