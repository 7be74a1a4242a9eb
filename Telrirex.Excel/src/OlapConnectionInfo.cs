/*
 * Wraps a named OLAP connection. The constructor rejects an empty name or connection string. The
 * private ConnectionString setter adds the "OLEDB;" prefix when it is missing, then requires a
 * provider value beginning with MSOLAP and throws ArgumentException otherwise. Description and
 * CubeName never read back as null. IsEquivalentTo decides whether another connection string
 * targets the same data source, catalog and user, ignoring every other key.
 */
using System;
using System.Data.Common;
using GartaDex;

namespace Telrirex.Excel
{
    class OlapConnectionInfo
    {
        /// <summary>
        /// The prefix has no '=', so DbConnectionStringBuilder reads it together with the key after
        /// it. That is why Provider is "oledb;provider", and the provider is found only when it is
        /// the first key of the original string.
        /// </summary>
        private const string ConnectionStringPrefix = "OLEDB;";
        private const string ProviderName = "MSOLAP";
        private const string Provider = "oledb;provider";
        private const string DataSource = "data source";
        private const string InitialCatalog = "initial catalog";
        private const string UserId = "user id";

        private string myConnectionString;

        public string Name { get; private set; }

        private string myDescription;
        public string Description
        {
            // Lazily turns null into an empty string, so callers never get null, even after
            // setting null.
            get { return myDescription ?? (myDescription = string.Empty); }
            set { myDescription = value; }
        }

        public string ConnectionString
        {
            get { return myConnectionString; }
            private set
            {
                myConnectionString = value;
                // The check is case-sensitive. Example: "Provider=MSOLAP.8;Data Source=srv"
                // becomes "OLEDB;Provider=MSOLAP.8;Data Source=srv".
                if (!myConnectionString.StartsWith(ConnectionStringPrefix))
                {
                    myConnectionString = ConnectionStringPrefix + myConnectionString;
                }

                object providerName;
                // Fails when the provider is missing, or when it does not start with MSOLAP in any
                // casing, as with "SQLOLEDB".
                if (!new DbConnectionStringBuilder { ConnectionString = myConnectionString }.TryGetValue(Provider, out providerName) ||
                    !providerName.ToString().StartsWith(ProviderName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The connection string must specify an OLAP provider.");
                }
            }
        }

        private string myCubeName;
        public string CubeName
        {
            get { return myCubeName ?? (myCubeName = string.Empty); }
            set { myCubeName = value; }
        }

        public OlapConnectionInfo(string name, string connectionString)
        {
            // Empty strings are also reported with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            Name = name;
            // Goes through the validating setter, so an invalid string makes the constructor
            // throw.
            ConnectionString = connectionString;
        }

        public bool IsEquivalentTo(string connectionString)
        {
            // Sends the other string through the same prefixing and validation, so an empty or
            // non-OLAP string throws here rather than returning false.
            OlapConnectionInfo otherConnectionInfo = new OlapConnectionInfo(Name, connectionString);
            DbConnectionStringBuilder sourceConnectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            DbConnectionStringBuilder otherConnectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = otherConnectionInfo.ConnectionString };

            object firstValue;
            object secondValue;

            // The data source must be present in both strings and match under the IsEquivalentTo
            // string extension. If either string lacks it, the result is false.
            if (!sourceConnectionStringBuilder.TryGetValue(DataSource, out firstValue) ||
                !otherConnectionStringBuilder.TryGetValue(DataSource, out secondValue))
            {
                return false;
            }

            if (!firstValue.ToString().IsEquivalentTo(secondValue.ToString()))
            {
                return false;
            }

            // The initial catalog follows the same rule as the data source.
            if (!sourceConnectionStringBuilder.TryGetValue(InitialCatalog, out firstValue) ||
                !otherConnectionStringBuilder.TryGetValue(InitialCatalog, out secondValue))
            {
                return false;
            }

            if (!firstValue.ToString().IsEquivalentTo(secondValue.ToString()))
            {
                return false;
            }

            object sourceUser;
            object otherUser;
            // A user id given on only one side makes the strings differ. Having no user id on
            // either side passes.
            if (sourceConnectionStringBuilder.TryGetValue(UserId, out sourceUser) && !otherConnectionStringBuilder.TryGetValue(UserId, out otherUser) ||
                otherConnectionStringBuilder.TryGetValue(UserId, out otherUser) && !sourceConnectionStringBuilder.TryGetValue(UserId, out sourceUser))
            {
                return false;
            }

            // When both sides give a user id, the values must match. Other keys, such as
            // passwords, are never compared.
            if (sourceConnectionStringBuilder.TryGetValue(UserId, out firstValue) &&
                otherConnectionStringBuilder.TryGetValue(UserId, out secondValue) &&
                !firstValue.ToString().IsEquivalentTo(secondValue.ToString()))
            {
                return false;
            }

            return true;
        }
    }
}
