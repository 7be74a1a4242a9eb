/*
 * Tells whether data arrives as a stream or as files; Stream is the default value, 0.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    public enum DataMode
    {
        Stream,
        Files
    }
}
