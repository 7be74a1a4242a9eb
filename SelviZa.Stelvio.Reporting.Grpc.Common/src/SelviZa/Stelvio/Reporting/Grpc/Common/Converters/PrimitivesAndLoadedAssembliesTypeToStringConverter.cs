/*
 * Resolves type names through the runtime's own Type.GetType lookup. In the other direction it
 * writes a type as its assembly-qualified name after passing that name through
 * Hacks.MapNetCoreToMscorlib.
 */
using System;
using System.Runtime.CompilerServices;
using AutoMapper;
using SelviZa.Stelvio.Core.Utils;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Converters
{
    public class PrimitivesAndLoadedAssembliesTypeToStringConverter :
        ITypeAndStringConverter
    {
        public Type Convert(string source, Type destination, ResolutionContext context) => Convert(source, context);

        public string Convert(Type source, string destination, ResolutionContext context) => Convert(source, context);

        public Type Convert(string sourceMember, ResolutionContext context)
        {
            if (string.IsNullOrWhiteSpace(sourceMember))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceMember));
            }

            // Passing false for throwOnError makes an unknown name return null rather than throw,
            // which lets a composing converter try the next one. A name without an assembly part
            // is searched only in the calling assembly and the core library.
            return Type.GetType(sourceMember, false);
        }

        public string Convert(Type sourceMember, ResolutionContext context)
        {
            if (sourceMember == null)
            {
                throw new ArgumentNullException(nameof(sourceMember));
            }

            return Hacks.MapNetCoreToMscorlib(sourceMember.AssemblyQualifiedName);
        }
    }
}
