/*
 * Declares a disposable, reader-style data source in stream or file mode. It offers fields and
 * their count in both sync and async forms, Read and ReadAsync to advance, and GetValues to fill a
 * record array the caller supplies. DataFiles lists its files, and Opening and Opened events
 * surround opening the reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Replication
{
    public interface IData : IDisposable
    {
        IEnumerable<IDataFile> DataFiles { get; }

        DataMode DataMode { get; }

        int FieldCount { get; }

        Task<int> GetFieldCountAsync();
        IList<Field> GetFields();

        Task<IList<Field>> GetFieldsAsync();

        void GetValues(object[] record);

        Task GetValuesAsync(object[] record);

        bool Read();

        Task<bool> ReadAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Raised after IDataReader has been opened.
        /// </summary>
        event EventHandler<DataOpenEventArgs> Opened;

        /// <summary>
        /// Raised just before opening the IDataReader
        /// </summary>
        event EventHandler<DataOpenEventArgs> Opening;
    }
}
