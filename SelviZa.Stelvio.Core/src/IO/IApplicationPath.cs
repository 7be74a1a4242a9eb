/*
 * Declares folder and file path lookups that return strings.
 */
namespace SelviZa.Stelvio.Core.IO
{
    public interface IApplicationPath
    {
        string GetFile(string path, string fileName);

        string GetFolder();

        string GetFolder(string path);
    }
}
