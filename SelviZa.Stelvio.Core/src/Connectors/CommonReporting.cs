/*
 * Combines a connection factory and a schema metadata provider behind IReporting, forwarding each
 * call unchanged to one of them. Both are required at construction, and connection creation
 * follows the factory's try pattern, returning success and the connection through the out
 * parameter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors
{
	public class CommonReporting : IReporting
	{
		public CommonReporting(IReportingDbConnectionFactory connection, ISchemaMetadataProvider schema)
		{
			ConnectionFactory = connection ?? throw new ArgumentNullException(nameof(connection));
			Schema = schema ?? throw new ArgumentNullException(nameof(schema));
		}

		private IReportingDbConnectionFactory ConnectionFactory { get; }
		private ISchemaMetadataProvider Schema { get; }

		public bool TryCreateConnection(out DbConnection dbConnection)
		{
			return ConnectionFactory.TryCreate(out dbConnection);
		}

		public Task<DataTable> GetSchemaAsync(string collectionName, string[] restrictions, CancellationToken cancellationToken)
		{
			return Schema.GetSchemaAsync(collectionName, restrictions, cancellationToken);
		}
	}
}
