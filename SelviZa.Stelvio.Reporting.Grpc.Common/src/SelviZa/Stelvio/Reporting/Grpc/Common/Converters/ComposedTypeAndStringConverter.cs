/*
 * Tries a sequence of converters in order and returns the first non-null answer, in either
 * direction. When every converter returns null, or the sequence is empty, it throws
 * NotSupportedException naming the input. The sequence is enumerated afresh on each call. An
 * exception from any inner converter escapes without the remaining converters being tried.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Converters
{
    public class ComposedTypeAndStringConverter :
        ITypeAndStringConverter
    {
        /// <summary>
        /// Order is significant: a converter that answers earlier hides every later one for that
        /// input.
        /// </summary>
        private readonly IEnumerable<ITypeAndStringConverter> _mappers;

        public ComposedTypeAndStringConverter(IEnumerable<ITypeAndStringConverter> converters) => _mappers = converters ?? throw new ArgumentNullException(nameof(converters));

        public Type Convert(string source, Type destination, ResolutionContext context) => Convert(source, context);

        public string Convert(Type source, string destination, ResolutionContext context) => Convert(source, context);

        public Type Convert(string sourceMember, ResolutionContext context)
        {
            if (string.IsNullOrWhiteSpace(sourceMember))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceMember));
            }

            foreach (var converter in _mappers)
            {
                var type = converter.Convert(sourceMember, context);

                if (type != null)
                {
                    return type;
                }
            }

            throw new NotSupportedException($"Data Type not supported '{sourceMember}'");
        }

        public string Convert(Type sourceMember, ResolutionContext context)
        {
            if (sourceMember == null)
            {
                throw new ArgumentNullException(nameof(sourceMember));
            }

            foreach (var converter in _mappers)
            {
                var typeAsString = converter.Convert(sourceMember, context);

                if (typeAsString != null)
                {
                    return typeAsString;
                }
            }

            // The message uses the assembly-qualified name so that types sharing a full name can
            // be told apart.
            throw new NotSupportedException($"Data Type not supported '{sourceMember.AssemblyQualifiedName}'");
        }
    }
}
