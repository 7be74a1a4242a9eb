/*
 * Declares creating a temporary file labeled with a purpose string.
 */
namespace SelviZa.Stelvio.Core.IO
{
    public interface ITempFileFactory
    {
        ITempFile Create(string purpose);
    }
}
