using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// An error the database provider reported; the provider's exception is the inner exception.
	/// </summary>
	[Serializable]
	internal class DataProviderException : BelroTiaException
	{
		public DataProviderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected DataProviderException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
