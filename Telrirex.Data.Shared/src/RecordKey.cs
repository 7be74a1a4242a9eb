using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// A class for representing Record keys.
    /// </summary>
    [DataContract]
    internal class RecordKey : ICloneable, IExtensibleDataObject
    {
        /// <summary>
        /// A text key is laid out as data source, company, table, then id and value pairs starting
        /// at index 3.
        /// </summary>
        private const int FirstFieldIndex = 3;
        private const int FirstFieldNewIndex = 0;
        private const int DataSourceIndex = 0;
        private const int CompanyIndex = 1;
        private const int TableIndex = 2;

        /// <summary>
        /// Each thread has its own cache, so a key parsed on one thread is never returned to
        /// another, and PurgeCache clears only the calling thread's cache.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, RecordKey> myCache;

        /// <summary>
        /// This counter is shared across threads and only grows, so it counts every extra field
        /// ever added by a SQL parse, not the fields of a single key.
        /// </summary>
        private static int fieldsCount = 0;

        private const string XmlFieldElement = "field";
        private const string XmlFieldIdAttribute = "id";
        private const string XmlFieldValueAttribute = "value";

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordKey"/> class.
        /// </summary>
        /// <param name="dataSource">The dataSource name.</param>
        /// <param name="company">The company name.</param>
        /// <param name="table">The table name.</param>
        public RecordKey(string dataSource, string company, string table)
        {
            DataSource = dataSource ?? string.Empty;
            Company = company ?? string.Empty;
            Table = table ?? string.Empty;
            Fields = new RecordKeyFieldCollection();
        }

        /// <summary>
        /// Gets the dataSource.
        /// </summary>
        /// <value>The dataSource.</value>
        [DataMember]
        public string DataSource { get; private set; }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>The company.</value>
        [DataMember]
        public string Company { get; private set; }

        /// <summary>
        /// Gets the Table
        /// </summary>
        /// <value>The Table</value>
        [DataMember]
        public string Table { get; set; }

        /// <summary>
        /// Gets the dictionary of fields and their values.
        /// </summary>
        /// <value>The dictionary of fields and their values.</value>
        [DataMember]
        public RecordKeyFieldCollection Fields { get; private set; }

        /// <summary>
        /// Gets the cache.
        /// </summary>
        /// <value>The cache..</value>
        private static Dictionary<string, RecordKey> Cache
        {
            get { return myCache ?? (myCache = new Dictionary<string, RecordKey>()); }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Parses a fields and instantiates a <see cref="RecordKey"/> object.
        /// </summary>
        /// <param name="key">The fields Key.</param>
        /// <returns>The <see cref="RecordKey"/>, or null if <paramref name="key"/> is null or empty.</returns>
        /// <exception cref="CorruptRecordKeyException"><paramref name="key"/> is corrupt.</exception>
        public static RecordKey Parse(string key, List<string> fieldsArgs = null)
        {
            var keyFields = new List<string>();

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // A cached result is reused here only when extra fields are given and their number
            // equals the running total. Otherwise the entry is dropped and the key is parsed
            // again.
            var cacheKey = fieldsArgs == null ? key : key + "\0" + string.Join("\0", fieldsArgs);

            if (Cache.ContainsKey(cacheKey) && fieldsArgs != null && fieldsArgs.Count == fieldsCount)
            {
                return Cache[cacheKey];
            }

            Cache.Remove(cacheKey);

            RecordKey enterpriseKey;

            // The FROM and dbo markers are matched case-sensitively, so a key using lower-case SQL
            // keywords is parsed as a text key.
            var fromPart = key.Split("FROM");
            var dboPart = key.Split(".\"dbo\".");

            // The key is a SQL query: the data source follows FROM, and the company and table follow the dbo schema.
            if (fromPart.Length > 1 && dboPart.Length > 1)
            {
                var dsPart = fromPart[1].Split("\"");
                var comPart = dboPart[1].Split("\"")[1].Split("$");
                var fields = fromPart[0].Split("\"");

                for (var i = 0; i < fields.Length; i++)
                {
                    // Quoted names are kept; the SELECT keyword and the bare comma and space
                    // separators between quotes are skipped.
                    if (!fields[i].Contains("SELECT") && fields[i] != "," && fields[i] != " ")
                    {
                        keyFields.Add(fields[i]);
                    }
                }

                fieldsArgs?.ForEach((field) =>
                {
                    keyFields.Add(field);
                    // Each extra field adds one to the shared count, so passing the same list
                    // twice never matches it again.
                    fieldsCount++;
                });

                var comName = comPart[0];
                // The last character of the company part is removed and a period is added in its
                // place.
                var company = comName.Remove(comName.Length - 1);
                var company1 = company.Insert(company.Length, ".");
                var dataSource = dsPart[1];
                var tableName = comPart[1];

                // A company of only the added period means the name was empty.
                if (company1 == "." || dataSource == string.Empty || tableName == string.Empty)
                {
                    throw new CorruptRecordKeyException();
                }

                enterpriseKey = new RecordKey(dataSource, company1, tableName);

                // Names are taken as id and value pairs. An odd last name is added as an id with
                // an empty value.
                for (int i = 0; i < keyFields.Count; i += 2)
                {
                    if (i < keyFields.Count - 1)
                    {
                        enterpriseKey.Fields.Add(keyFields[i], keyFields[i + 1]);
                    }
                    else
                    {
                        enterpriseKey.Fields.Add(keyFields[i]);
                    }
                }

                // The same key text is not added twice, because the entry was removed above.
                Cache.Add(cacheKey, enterpriseKey);
            }
            else
            {
                if (Cache.TryGetValue(key, out var value))
                {
                    return value;
                }

                var split = key.Split(",", "\"", true, false);

                // After the three header parts there must be at least one pair and the count must
                // be even; for example 5 or 7 parts pass, while 4 or 6 throw.
                if (((split.Length - FirstFieldIndex) % 2 != 0) || (split.Length < (FirstFieldIndex + 2)))
                {
                    throw new CorruptRecordKeyException();
                }

                string dataSourceName = split[DataSourceIndex];
                string companyName = split[CompanyIndex];
                string tableName = split[TableIndex];

                enterpriseKey = new RecordKey(dataSourceName, companyName, tableName);

                for (var i = FirstFieldIndex; i < split.Length; i += 2)
                {
                    enterpriseKey.Fields.Add(split[i], split[i + 1]);
                }

                Cache.Add(key, enterpriseKey);
            }

            return enterpriseKey;
        }

        /// <summary>
        /// Purges the cache.
        /// </summary>
        public static void PurgeCache()
        {
            Cache.Clear();
        }

        /// <summary>
        /// Creates an XML element for the <see cref="RecordKey"/> print instance.
        /// </summary>
        /// <returns>The XML element with the specified name and namespace.</returns>
        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty name is reported with the same exception as a null one.
                throw new ArgumentNullException(nameof(name));
            }

            if (!string.IsNullOrEmpty(namespaceName))
            {
                return new XElement(
                    XName.Get(name, namespaceName),
                    Fields.Select(field =>
                        new XElement(XName.Get(XmlFieldElement, "http://www.reports.example/common"),
                            new XAttribute(XmlFieldIdAttribute, field.Id),
                            new XAttribute(XmlFieldValueAttribute, field.Value))));
            }

            throw new ArgumentNullException(nameof(namespaceName));
        }

        /// <summary>
        /// Gets a value indicating whether the specified Record key is equal to this one.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if the keys match, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compare = (RecordKey)obj;

            if (!DataSource.Equals(compare.DataSource))
            {
                return false;
            }

            if (!Company.Equals(compare.Company))
            {
                return false;
            }

            if (!Table.Equals(compare.Table))
            {
                return false;
            }

            if (!this.Fields.Equals(compare.Fields))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // DataSource, Company and Table are never null after construction, so these calls do
            // not throw unless Table is later set to null.
            return 0 ^ DataSource.GetHashCode() ^ Company.GetHashCode() ^ Table.GetHashCode() ^ Fields.GetHashCode();
        }

        /// <summary>
        /// Gets a <see cref="String"/> representation of this object.
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            // Each part is quoted and joined with commas, in the same order as the text layout
            // Parse reads.
            var builder = new StringBuilder(DataSource.Quote("\""));
            builder.Append(",");
            builder.Append(Company.Quote("\""));
            builder.Append(",");
            builder.Append(Table.Quote("\""));

            if (this.Fields.Count > 0)
            {
                builder.Append(",");
                builder.Append(this.Fields);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Clones the RecordKey.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            var clone = new RecordKey(DataSource, Company, Table);
            // Data is copied along with id and value, so clone equality, which compares Data,
            // matches the original.
            Fields.ToList().ForEach(recordKeyField => clone.Fields.Add(recordKeyField.Id, recordKeyField.Value, recordKeyField.Data));

            return clone;
        }
    }
}
