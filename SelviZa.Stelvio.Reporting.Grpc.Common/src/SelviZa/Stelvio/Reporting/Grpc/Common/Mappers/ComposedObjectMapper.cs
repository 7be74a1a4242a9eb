/*
 * Combines several object mappers into one by trying each in turn and taking the first that
 * reports success, for both string-to-object and object-to-string mapping.
 */
using System;
using System.Collections.Generic;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Mappers
{
    public class ComposedObjectMapper : Abstractions.IObjectMapper
    {
        /// <summary>
        /// The sequence is enumerated anew on every call, so its enumeration order decides which
        /// mapper wins when more than one can handle a data type.
        /// </summary>
        private readonly IEnumerable<Abstractions.IObjectMapper> _objectMappers;

        public ComposedObjectMapper(IEnumerable<Abstractions.IObjectMapper> objectMappers)
        {
            _objectMappers = objectMappers ?? throw new ArgumentNullException(nameof(objectMappers));
        }

        public bool ToObject(Abstractions.ValueDescriptor<string> valueDescriptor, out object result)
        {
            foreach (var objectMapper in _objectMappers)
            {
                if (objectMapper.ToObject(valueDescriptor, out result))
                {
                    return true;
                }
            }

            // Reached when no mapper claimed the value, including when the sequence is empty.
            result = null;
            return false;
        }

        public bool ToString(Abstractions.ValueDescriptor<object> valueDescriptor, out string result)
        {
            foreach (var objectMapper in _objectMappers)
            {
                if (objectMapper.ToString(valueDescriptor, out result))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }
    }
}
