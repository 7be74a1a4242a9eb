namespace SelviZa.Stelvio.Core.Configuration
{
    using SelviZa.Stelvio.Core.Configuration.Serializer;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// This class contains the JSON text serializer that is used to serialize and
    /// deserialize Cloud Connector data objects, e.g. <c>ReplicationTask</c>,
    /// <c>CSVWriterConfig</c>, etc.
    /// </summary>
    public class JsonTextSerializer : ISerializer
    {
        /// <summary>
        /// Each call builds a fresh serializer, so changes to known types apply on the next call.
        /// </summary>
        public string Serialize<T>(T instance)
        {
            var serializer = CreateSerializer();
            var sb = new StringBuilder();

            using(var sw = new StringWriter(sb))
            {
                using(JsonWriter jw = new JsonTextWriter(sw))
                {
                    serializer.Serialize(jw, instance);

                    // Read inside the writer's using block; JsonTextWriter writes through to the
                    // StringBuilder without an explicit flush here.
                    return sb.ToString();
                }
            }
        }

        public T Deserialize<T>(string text)
        {
            var serializer = CreateSerializer();
            
            using (StringReader sr = new StringReader(text))
            {
                using (JsonTextReader jr = new JsonTextReader(sr))
                {
                    return serializer.Deserialize<T>(jr);
                }
            }
        }

        /// <summary>
        /// Adds all known class types that use the <b>[DataContract]</b> attribute in the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to scan for types.</param>
        public static void AddTypesInAssembly(Assembly assembly)
        {
            // GetTypes can throw for assemblies with types that fail to load; unlike the binder's
            // own scan, this call does not catch that.
            ConfigureKnownTypes(assembly.GetTypes());
        }

        /// <summary>
        /// Clear all known types.
        /// </summary>
        public static void ClearKnownTypes()
        {
            DataContractSerializationBinder.ClearKnownTypes();
        }

        /// <summary>
        /// Sets the specified types as known types of the JSON DataContractSerializationBinder. 
        /// </summary>
        /// <param name="types">Types that use the <b>[DataContract]</b> attribute that should be known to the JSON serialization binder.</param>
        /// <remarks>
        /// This method can be called multiple times, and does not clear known types between calls.
        /// </remarks>
        public static void ConfigureKnownTypes(IList<Type> types)
        {
            DataContractSerializationBinder.AddKnownTypes(types);
        }

        /// <summary>
        /// Creates and configures the serializer.
        /// </summary>
        /// <returns></returns>
        private static JsonSerializer CreateSerializer()
        {
            // TypeNameHandling.All writes a type name for every object, and the binder turns it
            // into the data contract namespace and name instead of the CLR name. Property names
            // are written in snake_case, for example SourceId becomes source_id.
            return new JsonSerializer
            {
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
                SerializationBinder = new DataContractSerializationBinder()
            };
        }
    }
}
