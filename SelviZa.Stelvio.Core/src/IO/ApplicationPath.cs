/*
 * Supplies a fixed root folder to the base class's folder and file helpers, and uses the process's
 * current directory in its place when the given root is empty or whitespace.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.IO.Abstractions;

    public class ApplicationPath : ApplicationPathBase
    {
        public ApplicationPath(IFileSystem fileSystem, string rootPath) : base(fileSystem)
        {
            RootPath = rootPath ?? throw new ArgumentNullException(nameof(rootPath));
            if(string.IsNullOrWhiteSpace(RootPath))
                RootPath = fileSystem.Directory.GetCurrentDirectory();
        }

        private string RootPath { get; }

        protected internal override string GetRootPath()
        {
            return RootPath;
        }
    }
}
