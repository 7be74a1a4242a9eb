/*
 * Maps three System.Data.Common enum types to and from their assembly-qualified names. It matches
 * only on full name and returns null for anything else, so a caller can fall through to other
 * converters.
 */
using System;
using System.Data.Common;
using AutoMapper;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Converters
{
    public class KnownTypeToStringConverter :
        ITypeAndStringConverter
    {
        private readonly Type[] _knownTypes = {
            typeof(GroupByBehavior),
            typeof(IdentifierCase),
            typeof(SupportedJoinOperators)
        };

        public Type Convert(string source, Type destination, ResolutionContext context) => Convert(source, context);

        public string Convert(Type source, string destination, ResolutionContext context) => Convert(source, context);

        public Type Convert(string sourceMember, ResolutionContext context)
        {
            if (string.IsNullOrWhiteSpace(sourceMember))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceMember));
            }

            // Only the text before the first comma is compared, exactly and case-sensitively. For
            // example, "System.Data.Common.IdentifierCase, SomeAssembly" matches IdentifierCase
            // whatever the assembly part says. Array.Find yields null when nothing matches.
            var typeNameParts = sourceMember.Split(',');

            return Array.Find(_knownTypes, x => typeNameParts[0].Equals(x.FullName));
        }

        public string Convert(Type sourceMember, ResolutionContext context)
        {
            if (sourceMember == null)
            {
                throw new ArgumentNullException(nameof(sourceMember));
            }

            foreach (var type in _knownTypes)
            {
                // Comparing FullName rather than Type identity lets a same-named type from another
                // assembly map to the local type's assembly-qualified name.
                if (sourceMember.FullName == type.FullName)
                {
                    return type.AssemblyQualifiedName;
                }
            }

            return null;
        }
    }
}
