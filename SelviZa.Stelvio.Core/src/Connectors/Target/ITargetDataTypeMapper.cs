/*
 * Declares mapping a replication DataType to a string for the target.
 */
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface ITargetDataTypeMapper
    {
        string Map(DataType dataType);
    }
}
