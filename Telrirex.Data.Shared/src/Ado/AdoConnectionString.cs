/*
 * Parses an ADO or OLE DB style connection string into a key-value builder, infers a provider
 * family from its Provider keyword, and rewrites the string into the form each target client
 * expects. ToProviderSpecific dispatches on ProviderType, and its helpers work on fresh builder
 * copies, so the parsed string held by the instance stays as it was. Two static helpers stand
 * apart from the instance: one assembles an MSOLEDBSQL connection string from parts after checking
 * the required arguments, and the other inspects any connection string for Windows authentication
 * keywords.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;
using GartaDex;
using Microsoft.Data.SqlClient;
using static GartaDex.AdoShared;

namespace Telrirex.Data.Shared.Ado;

internal class AdoConnectionString
{

    /// <summary>
    /// Only the constructor assigns this; every conversion below reads from it.
    /// </summary>
    private DbConnectionStringBuilder AdoStringBuilder { get; set; }

    public DataProviders ProviderType
    {
        // The checks run in a fixed order and the first match wins. Any Provider value that
        // matches none of them falls back to Ole, while a string with no Provider key at all
        // yields None.
        get
        {
            if (AdoStringBuilder.TryGetValue("Provider", out var value))
            {
                string provider = value.ToString();
                if (ProviderIsSql(provider))
                {
                    return DataProviders.Sql;
                }

                if (ProviderIsAccess(provider))
                {
                    return DataProviders.Access;
                }

                if (ProviderMatches(provider, "MSDASQL"))
                {
                    return DataProviders.Odbc;
                }

                if (ProviderMatches(provider, "VFPOLEDB"))
                {
                    return DataProviders.FoxPro;
                }

                if (ProviderMatches(provider, "DB2OLEDB"))
                {
                    return DataProviders.DB2;
                }

                if (ProviderIsOracle(provider))
                {
                    return DataProviders.Oracle;
                }

                return DataProviders.Ole;
            }
            return DataProviders.None;
        }
    }

    public AdoConnectionString(string value)
    {
        // Assigning ConnectionString parses the text into keys at once, so a malformed string
        // fails here rather than on later use.
        AdoStringBuilder = new DbConnectionStringBuilder
        {
            ConnectionString = value
        };
    }

    /// <summary>
    /// For server "srv", database "db", windowsAuthentication true and no authentication method,
    /// the builder receives Provider=MSOLEDBSQL, Data Source=srv, Initial Catalog=db and Integrated
    /// Security=SSPI.
    /// </summary>
    public static string BuildSqlConnectionString(string server, string database, bool windowsAuthentication, string username = null, string password = null, string applicationIntent = null, SqlAuthenticationMethod sqlAuthenticationmethod = SqlAuthenticationMethod.NotSpecified)
    {
        // This override runs before the argument checks, so once any method is specified the
        // username and password checks apply.
        if (sqlAuthenticationmethod != SqlAuthenticationMethod.NotSpecified)
        {
            windowsAuthentication = false;
        }

        if (null == server)
        {
            throw new ArgumentNullException("server");
        }

        if (null == database)
        {
            throw new ArgumentNullException("database");
        }

        if (!windowsAuthentication && username == null)
        {
            throw new ArgumentNullException("username");
        }

        if (!windowsAuthentication && password == null)
        {
            throw new ArgumentNullException("password");
        }

        DbConnectionStringBuilder builder = new DbConnectionStringBuilder();

        builder.Add("Provider", "MSOLEDBSQL");
        builder.Add("Data Source", server);
        builder.Add("Initial Catalog", database);

        string authenticationValue = SpecifySqlAuthConnectionString(sqlAuthenticationmethod);
        if (!string.IsNullOrEmpty(authenticationValue))
        {
            builder.Add("Authentication", authenticationValue);
        }

        if (!string.IsNullOrEmpty(applicationIntent))
        {
            builder.Add("ApplicationIntent", applicationIntent);
        }

        // Credentials are written only when neither Windows authentication nor
        // ActiveDirectoryIntegrated is in use. With ActiveDirectoryIntegrated, neither credentials
        // nor Integrated Security are written, and the Authentication key alone carries the mode.
        if (!windowsAuthentication && sqlAuthenticationmethod != SqlAuthenticationMethod.ActiveDirectoryIntegrated)
        {
            builder.Add("User ID", username);
            builder.Add("Password", password);
        }
        else
        {
            // If this line is not included and VM is not joined to domain of the SQL Azure
            // database server, the error "A connection was successfully established with the
            // server, but then an error occurred during the login process. (provider: Integrated
            // Security, error: 87)" occurs

            if (sqlAuthenticationmethod != SqlAuthenticationMethod.ActiveDirectoryIntegrated)
            {
                builder.Add("Integrated Security", "SSPI");
            }
        }

        // ToString on the builder returns its ConnectionString, with values quoted where the
        // format requires it.
        return builder.ToString();
    }

    public string ToProviderSpecific()
    {
        // Odbc strings get their keys renamed. Sql strings lose Provider and have two OLE DB keys
        // renamed. Oracle strings only lose Provider. Every other family, None included, is
        // returned exactly as parsed.
        switch (ProviderType)
        {
            case DataProviders.Odbc:
                return ToOdbc();

            case DataProviders.Sql:
                string connectionString = RemoveProvider();
                return FormatSqlConnectionString(connectionString);

            case DataProviders.Oracle:
                return RemoveProvider();

            default:
                return AdoStringBuilder.ConnectionString;
        }
    }

    /// <summary>
    /// Maps the four Active Directory methods to their connection string spellings. NotSpecified
    /// and any other value give an empty string, which the caller takes as a signal to add no
    /// Authentication key.
    /// </summary>
    private static string SpecifySqlAuthConnectionString(SqlAuthenticationMethod authMethod)
    {
        string stringValue = string.Empty;
        if (authMethod == SqlAuthenticationMethod.ActiveDirectoryPassword)
        {
            stringValue = "Active Directory Password";
        }

        if (authMethod == SqlAuthenticationMethod.ActiveDirectoryIntegrated)
        {
            stringValue = "Active Directory Integrated";
        }

        if (authMethod == SqlAuthenticationMethod.ActiveDirectoryInteractive)
        {
            stringValue = "Active Directory Interactive";
        }

        if (authMethod == SqlAuthenticationMethod.ActiveDirectoryServicePrincipal)
        {
            stringValue = "Active Directory Service Principal";
        }

        return stringValue;
    }

    /// <summary>
    /// Renames the OLE DB keywords for encryption and certificate trust to the Encrypt and
    /// TrustServerCertificate keywords used by Microsoft.Data.SqlClient, keeping their values; "Use
    /// Encryption for Data=True" becomes "Encrypt=True".
    /// </summary>
    private string FormatSqlConnectionString(string connectionString)
    {
        var builder = new DbConnectionStringBuilder
        {
            ConnectionString = connectionString
        };

        if (builder.ContainsKey("use encryption for data"))
        {
            var value = builder["use encryption for data"];
            // The old key is removed before the new one is added, so the result never carries both
            // spellings.
            builder.Remove("use encryption for data");
            builder.Add("Encrypt", value);
        }

        if (builder.ContainsKey("trust server certificate"))
        {
            var value = builder["trust server certificate"];
            builder.Remove("trust server certificate");
            builder.Add("TrustServerCertificate", value);
        }

        return builder.ConnectionString;
    }

	private string RemoveProvider()
    {
        // Works on a copy, so removing Provider leaves AdoStringBuilder unchanged for later calls.
        var builder = new DbConnectionStringBuilder
        {
            ConnectionString = AdoStringBuilder.ConnectionString
        };

        builder.Remove("Provider");

        return builder.ConnectionString;
    }

    private string ToOdbc()
    {
        var builder = new OdbcConnectionStringBuilder();

        ConvertProperties(builder, AdoStringBuilder);

        return builder.ConnectionString;
    }

    /// <summary>
    /// Copies each key into the ODBC builder and renames the common OLE DB keywords; for example
    /// "Data Source=Sales;User Id=u1" yields DSN=Sales and UId=u1.
    /// </summary>
    private void ConvertProperties(OdbcConnectionStringBuilder odbcBuilder, DbConnectionStringBuilder adoBuilder)
    {
        foreach (string key in adoBuilder.Keys)
        {
            string value = (string)adoBuilder[key];

            if (String.Compare(key, "Data Source", true) == 0)
            {
                odbcBuilder.Add("DSN", value);
            }
            else if (String.Compare(key, "Initial Catalog", true) == 0)
            {
                odbcBuilder.Add("Database", value);
            }
            else if (String.Compare(key, "User Id", true) == 0)
            {
                odbcBuilder.Add("UId", value);
            }
            else if (String.Compare(key, "Password", true) == 0)
            {
                odbcBuilder.Add("Pwd", value);
            }
            else if (String.Compare(key, "Extended Properties", true) == 0)
            {
                // Extended Properties holds a nested connection string. It is parsed, and its keys
                // are merged with the same renames into the same ODBC builder instead of being
                // kept as one value.
                var extendedPropertiesBuilder = new DbConnectionStringBuilder
                {
                    ConnectionString = value
                };

                ConvertProperties(odbcBuilder, extendedPropertiesBuilder);
            }
            else if (String.Compare(key, "Persist Security Info", true) == 0)
            {
                // This setting is ignored by the Odbc connection string builder and it results in all of the connection string
                // parameters being added as prefixes
            }
            else
            {
                // Any key not listed above passes through under its own name.
                odbcBuilder.Add(key, value);
            }
        }
    }

    private bool ProviderIsAccess(string provider)
    {
        return ProviderMatches(provider, "Microsoft.Jet.OLEDB") || ProviderMatches(provider, "Microsoft.ACE.OLEDB");
    }
        
    private bool ProviderIsOracle(string provider)
    {
        return (ProviderMatches(provider, "MSDAORA") || ProviderMatches(provider, "OraOLEDB"));
    }

    public override string ToString()
    {
        return AdoStringBuilder.ConnectionString;
    }

    /// <summary>
    /// Returns true when Integrated Security is equivalent to SSPI, true or yes, when
    /// Trusted_Connection is yes or true, or when OSAuthent is 1. A null argument throws, but a
    /// string that fails to parse is logged and reported as false.
    /// </summary>
    public static bool ConnectionStringSpecifiesWindowsAuthentication(string connectionString)
    {
        if (null == connectionString)
        {
            throw new ArgumentNullException("connectionString");
        }

        try
        {
            var builder = new DbConnectionStringBuilder() { ConnectionString = connectionString };

            if (builder.TryGetValue("Integrated Security", out var value))
            {
                string lowerValue = Convert.ToString(value);

                if (lowerValue.IsEquivalentTo("SSPI"))
                {
                    return true;
                }

                if (lowerValue.IsEquivalentTo("true"))
                {
                    return true;
                }

                if (lowerValue.IsEquivalentTo("yes"))
                {
                    return true;
                }
            }

            if (builder.TryGetValue("Trusted_Connection", out value))
            {
                string lowerValue = Convert.ToString(value);

                if (lowerValue.IsEquivalentTo("yes"))
                {
                    return true;
                }

                if (lowerValue.IsEquivalentTo("true"))
                {
                    return true;
                }
            }

            // OSAuthent (which is not documented) takes the values 0 and 1 and apparently 1 means SSPI
            if (builder.TryGetValue("OSAuthent", out value))
            {
                string lowerValue = Convert.ToString(value);

                if (lowerValue.IsEquivalentTo("1"))
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            JetLogger.Instance.Log(e);
        }

        return false;
    }

}
