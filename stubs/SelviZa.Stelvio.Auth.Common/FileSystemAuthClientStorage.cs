// Stand-in for the outside sign-in library SelviZa.Stelvio.Auth.Common (not served by NuGet):
// only the members that the solution calls.
using System.IO.Abstractions;
using System.Security.Cryptography;

namespace SelviZa.Stelvio.Auth.Common
{
    /// <summary>
    /// Keeps token caches by key.
    /// </summary>
    public interface IAuthClientStorage
    {
        bool Exists(string key);

        byte[] ReadAllBytes(string key);

        void WriteAllBytes(string key, byte[] data);
    }

    /// <summary>
    /// Keeps each cache in "key.b2c-cache" in one folder, protected for the current user.
    /// </summary>
    public class FileSystemAuthClientStorage : IAuthClientStorage
    {
        private readonly IDirectoryInfo myDirectory;

        public FileSystemAuthClientStorage(IDirectoryInfo directory)
        {
            myDirectory = directory;
        }

        public bool Exists(string key) => myDirectory.FileSystem.File.Exists(GetPath(key));

        public byte[] ReadAllBytes(string key)
        {
            return ProtectedData.Unprotect(myDirectory.FileSystem.File.ReadAllBytes(GetPath(key)), null, DataProtectionScope.CurrentUser);
        }

        public void WriteAllBytes(string key, byte[] data)
        {
            myDirectory.Create();
            myDirectory.FileSystem.File.WriteAllBytes(GetPath(key), ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        private string GetPath(string key) => myDirectory.FileSystem.Path.Combine(myDirectory.FullName, key + ".b2c-cache");
    }
}
