/*
 * Thrown by the favorites loader when the XML fails schema validation or the root namespace check;
 * every constructor forwards to the base.
 */
using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
	[Serializable]
	internal class FavoriteTableXmlSchemaValidationException : BelroTiaException
	{
		public FavoriteTableXmlSchemaValidationException() : base()
		{
		}
		public FavoriteTableXmlSchemaValidationException(string message) : base(message)
		{
		}
		public FavoriteTableXmlSchemaValidationException(string message, Exception inner) : base(message, inner)
		{
		}
		/// <summary>
		/// Lets the serializable exception be rebuilt from serialized data.
		/// </summary>
		protected FavoriteTableXmlSchemaValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
