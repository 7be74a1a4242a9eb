/*
 * Declares BelroTiaException subclasses for a rejected company, table or warehouse data-source
 * setting. The company and table types store the given name in the inherited Data dictionary under
 * a fixed key and expose it through a read-only property. Their one-argument constructors chain to
 * the two-argument one with a null inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidCompanyException : BelroTiaException
    {
        private const string CompanyKey = "Company";
        public String Company => (String) Data[CompanyKey];

        public InvalidCompanyException(String company) : this(company, null)
        {
        }

        public InvalidCompanyException(String company, Exception inner) : base(null, inner)
        {
            // Runs after the base constructor has received a null message, so the name is not in
            // the message and can be read only through Company or Data.
            Data[CompanyKey] = company;
        }

        protected InvalidCompanyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidTableException : BelroTiaException
    {
        private const String TableKey = "Table";
        public String Table => (String) Data[TableKey];

        public InvalidTableException(String table) : this(table, null)
        {
        }

        public InvalidTableException(String table, Exception inner) : base(null, inner)
        {
            Data[TableKey] = table;
        }

        protected InvalidTableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidWarehouseDataSourceServerInfoException : BelroTiaException
    {
        public InvalidWarehouseDataSourceServerInfoException()
        {
        }

        public InvalidWarehouseDataSourceServerInfoException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidWarehouseDataSourceServerInfoException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
