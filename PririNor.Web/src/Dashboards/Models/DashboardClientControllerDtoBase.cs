using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared.Models;
using PririNor.Web.Areas.Dashboards.Helpers;

namespace PririNor.Web.Areas.Dashboards.Models
{
    [DataContract(Name = "DashboardClientControllerDtoBase", Namespace = "http://BelroTia/TelrirexMobileService/Schemas/2015/3")]
    [Obfuscation(Exclude = true)]
    public abstract class DashboardClientControllerDtoBase : IExtensibleDataObject
    {
        /// <summary>
        /// For each InternalDataMember property, deserializes the source property data into the internal member.
        /// 
        /// This is needed for (de)serialization of complex types, since we're using Newtonson.Json to pass
        /// server-side objects to the client.
        /// </summary>
        /// <param name="context">The serialization context (currently unused).</param>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            var type = GetType();
            var publicProperties = type.GetProperties();

            // Only non-public instance properties carrying the attribute are filled; the source
            // must be public.
            var interernalMemberProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(prop => Attribute.IsDefined(prop, typeof(InternalDataMemberAttribute)));

            foreach (var property in interernalMemberProperties)
            {
                // set value from a serialized property to this deserialized property
                var internalDataMember = property.GetCustomAttribute<InternalDataMemberAttribute>();

                var sourceProperty = publicProperties.FirstOrDefault(t=> t.Name == internalDataMember.Source);
                if (sourceProperty == null)
                {
                    // A Source name without a matching public property is a configuration error,
                    // so deserialization fails outright.
                    throw new InvalidOperationException("No source property found for deserialization.");
                }

                var propertyTargetType = property.PropertyType;
                // For a collection, the target type needs a parameterless constructor and an Add
                // method. Each string is parsed as the first generic argument, for example
                // List<VisualBase> parses each string as a VisualBase.
                if (internalDataMember.IsCollection)
                {
                    // first arg is the type within a generic collection (ie: the "T" of IEnumerable<T>)
                    var propertyTargetCollectionGenericArgType = propertyTargetType.GetGenericArguments().FirstOrDefault();
                    
                    dynamic targetCollection = Activator.CreateInstance(propertyTargetType);

                    // A null source list throws here, and the whole request then fails to bind.
                    var serializedData = (IEnumerable<string>)sourceProperty.GetValue(this);
                    foreach (var dataItem in serializedData)
                    {
                        targetCollection.Add(JsonUtility.FromJson(dataItem, propertyTargetCollectionGenericArgType));
                    }

                    property.SetValue(this, targetCollection);
                }
                else
                {
                    // For a single value, the source string is parsed straight into the property
                    // type.
                    var specificData = (string)sourceProperty.GetValue(this);
                    property.SetValue(this, JsonUtility.FromJson(specificData, propertyTargetType));
                }
            }
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
