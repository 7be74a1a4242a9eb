namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    using SelviZa.Stelvio.Core.Connectors;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Generic implementation for <see cref="ISchemaMetadataProvider" /> for data sources that are based on ADO.NET.
    /// </summary>
    public class CommonDbSchemaMetadataProvider : ISchemaMetadataProvider
    {
        /// <summary>
        /// Instantiate a new instance of <see cref="CommonDbSchemaMetadataProvider" />.
        /// </summary>
        /// <param name="createConnectionCallback">The callback to create an <see cref="DbConnection" />.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="createConnectionCallback" /> is null.
        /// </exception>
        public CommonDbSchemaMetadataProvider(Func<DbConnection> createConnectionCallback)
        {
            this.CreateConnectionCallback = createConnectionCallback ?? throw new ArgumentNullException(nameof(createConnectionCallback));
        }

        private Func<DbConnection> CreateConnectionCallback { get; }

        /// <inheritdoc />
        public Task<DataTable> GetSchemaAsync(string collectionName, string[] restrictions, CancellationToken cancellationToken)
        {
            // A new connection is made on each call and is not opened here, so GetSchema runs on
            // whatever state the callback returns; it is disposed once the schema has been read.
            var con = this.CreateConnectionCallback.Invoke();

            if (con == null)
            {
                throw new InvalidOperationException("Failed to create connection");
            }

            DataTable result;
            try
            {
                // With no collection name, the connection's default GetSchema overload is used and the
                // restrictions are ignored.
                if (string.IsNullOrEmpty(collectionName))
                {
                    result = con.GetSchema();
                }
                else
                {
                    // A null restrictions array picks the single-argument overload instead of passing
                    // null into the restricted one.
                    if (restrictions == null)
                    {
                        result = con.GetSchema(collectionName);
                    }
                    else
                    {
                        result = con.GetSchema(collectionName, restrictions);
                    }
                }
            }
            finally
            {
                con.Dispose();
            }

            // The work is done synchronously and the cancellation token is not observed; the Task
            // only wraps the finished table.
            return Task.FromResult(result);
        }
    }
}
