/*
 * Declares resolving an instance of any requested type T.
 */
namespace SelviZa.Stelvio.Core.Module
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }
}
