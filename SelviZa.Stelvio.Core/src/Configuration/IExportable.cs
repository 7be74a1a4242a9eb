/*
 * Declares a single parameterless Export operation that returns nothing.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    public interface IExportable
    {
        void Export();
    }
}
