using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace GartaDex
{
    /// <summary>
    /// Excel sheet export settings to export.
    /// </summary>
    [Serializable]
    public class DataExportSettings
    {
        #region Constants and Fields

        /// <summary>
        /// The collections are created lazily through the properties below, so the fields may be
        /// null after deserialization and the getters never return null.
        /// </summary>
        private List<string> myNamedRangeNames;

        /// <summary>
        /// The key is the chart's unique name. The tuple holds the display name and the serialized
        /// flag.
        /// </summary>
        private Dictionary<string, Tuple<string, bool>> myCharts;

        private List<ChartInfo> mySerializedCharts;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the range names to export
        /// </summary>
        public List<string> NamedRangeNames => myNamedRangeNames ?? (myNamedRangeNames = new List<string>());

        /// <summary>
        /// Gets the source charts (with unique names to export).
        /// Key is unique name of chart
        /// Value is tuple of display name vs serialized flag
        /// </summary>
        public Dictionary<string, Tuple<string, bool>> Charts => myCharts ?? (myCharts = new Dictionary<string, Tuple<string, bool>>());

        /// <summary>
        /// Gets the serialized charts.
        /// List of chart display name, unique name, and its height proportion.
        /// proportion is determined as row span in table layout panel of sheet where chart is placed.
        /// </summary>
        public List<ChartInfo> SerializedCharts => mySerializedCharts ?? (mySerializedCharts = new List<ChartInfo>());

        /// <summary>
        /// Gets or sets the export directory.
        /// </summary>
        public string ExportDirectory { get; set; }

        /// <summary>
        /// Gets or sets the flag that indicates whether changes were saved.
        /// </summary>
        public bool Saved { get; set; }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes the export settings to string.
        /// </summary>
        /// <returns>
        /// string of serialized settings.
        /// </returns>
        public override string ToString()
        {
            // The whole object graph is binary-serialized and then Base64-encoded. Load reverses
            // this, but only for the types its binder permits.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, this);

                using (StreamReader reader = new StreamReader(stream))
                {
                    // ToArray reads the whole buffer regardless of the stream position. The reader
                    // is never used to read anything.
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        #endregion

        #region Equals and GetHashCode Implementation

        /// <summary>
        /// Determines equality with another object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare to.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if objects are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (DataExportSettings)obj;
            // The count check is only a shortcut; SequenceEqual decides the result. Range name
            // order matters.
            if (NamedRangeNames.Count != other.NamedRangeNames.Count)
            {
                return false;
            }

            if (!NamedRangeNames.SequenceEqual(other.NamedRangeNames))
            {
                return false;
            }

            if (Charts.Count != other.Charts.Count)
            {
                return false;
            }

            // Chart entry order is ignored. Each key must be present in the other object with an
            // equal tuple.
            if (Charts.Any(c =>
            {
                Tuple<string, bool> item;
                return !other.Charts.TryGetValue(c.Key, out item) || !c.Value.Equals(item);
            }))
            {
                return false;
            }

            if (SerializedCharts.Count != other.SerializedCharts.Count)
            {
                return false;
            }

            if (!SerializedCharts.SequenceEqual(other.SerializedCharts))
            {
                return false;
            }

            return ExportDirectory == other.ExportDirectory && FileName == other.FileName;
        }

        /// <summary>
        /// Gets the hash code of the current object.
        /// </summary>
        /// <returns>
        /// The hash code of the current object.
        /// </returns>
        public override int GetHashCode()
        {
            var result = 0;
            foreach (var name in NamedRangeNames)
            {
                // Range names are added without regard to order, even though Equals does take
                // order into account. Equal objects still hash the same.
                result += name.GetHashCode() + name.GetHashCode();
            }

            foreach (var item in Charts)
            {
                result += item.Key.GetHashCode() + item.Value.GetHashCode();
            }

            foreach (var chart in SerializedCharts)
            {
                result += chart.GetHashCode();
            }

            // The + binds before ??. If ExportDirectory is non-null, FileName is never hashed. If
            // it is null, the accumulated sum is dropped and only the hash of FileName, or 0,
            // remains.
            return result + ExportDirectory?.GetHashCode() ?? FileName?.GetHashCode() ?? 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deserializes export settings from string.
        /// </summary>
        /// <param name="settingsString">
        /// string of serialized export settings
        /// </param>
        /// <returns>
        /// Data Export Settings.
        /// </returns>
        public static DataExportSettings Load(string settingsString)
        {
            // Null, empty or whitespace input gives new default settings.
            if (string.IsNullOrWhiteSpace(settingsString))
            {
                return new DataExportSettings();
            }

            BinaryFormatter formatter = new BinaryFormatter
            {
                Binder = new DataExportSettingsSerializationBinder()
            };
            try
            {
                var byteArray = Convert.FromBase64String(settingsString);

                using (var tempStream = new MemoryStream())
                {
                    tempStream.Write(byteArray, 0, byteArray.Length);
                    tempStream.Position = 0;

                    // If the stream holds some other permitted root type, the result is null.
                    return formatter.Deserialize(tempStream) as DataExportSettings;
                }
            }
            catch //if something wrong with serialization string, we should ignore it and recreate new generator.
            {
                return new DataExportSettings();
            }
        }

        #endregion

        #region Private Types

        /// <summary>
        /// Type include list used to handle serialization.
        /// </summary>
        private sealed class DataExportSettingsSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Every type in the serialized graph must be in this set, including the comparer that
            /// the dictionary stores.
            /// </summary>
            private static readonly HashSet<Type> PermittedTypes = new HashSet<Type>
            {
                typeof(DataExportSettings),
                typeof(ChartInfo),
                typeof(string),
                typeof(bool),
                typeof(int),
                typeof(double),
                typeof(List<string>),
                typeof(Dictionary<string, Tuple<string, bool>>),
                typeof(Tuple<string, bool>),
                EqualityComparer<string>.Default.GetType(),
                typeof(KeyValuePair<string, Tuple<string, bool>>),
                typeof(List<ChartInfo>)
            };

            /// <summary>
            /// The type name is resolved only when it matches one of the names below. The resolved
            /// type must also be in PermittedTypes; anything else throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;
                // This is a prefix check on the assembly name, so the version, culture and key
                // token can vary.
                if (assemblyName != null && assemblyName.StartsWith("GartaDex"))
                {
                    if (typeName == "GartaDex.DataExportSettings" || typeName == "GartaDex.ChartInfo")
                    {
                        // If the assembly-qualified lookup fails, the bare name is tried next,
                        // which resolves against the calling or core assembly.
                        type = Type.GetType(typeName + ", " + assemblyName) ?? Type.GetType(typeName);
                    }
                }

                // The generic names are matched by prefix, but the PermittedTypes check that
                // follows still rejects any other type arguments.
                if (typeName == "System.String" || typeName == "System.Boolean" || typeName == "System.Int32" || typeName == "System.Double" ||
                    typeName.StartsWith("System.Collections.Generic.List`1[[System.String") || typeName.StartsWith("System.Collections.Generic.Dictionary`2[[System.String") ||
                    typeName.StartsWith("System.Tuple`2[[System.String") || typeName.StartsWith("System.Collections.Generic.GenericEqualityComparer`1[[System.String") ||
                    typeName.StartsWith("System.Collections.Generic.KeyValuePair`2[[System.String") || typeName.StartsWith("System.Collections.Generic.List`1[[GartaDex.ChartInfo"))
                {
                    type = Type.GetType(typeName + ", " + assemblyName) ?? Type.GetType(typeName);
                }

                if (type != null && PermittedTypes.Contains(type))
                {
                    return type;
                }

                throw new SerializationException("Deserialization of type '" + typeName + "' from assembly '" + assemblyName + "' is not allowed for security reasons.");
            }
        }

        #endregion
    }
}
