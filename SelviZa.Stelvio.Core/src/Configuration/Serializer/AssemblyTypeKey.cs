/*
 * Pairs an assembly name with a type name as a value key, compared and hashed on both strings,
 * with a null name treated as empty.
 */
using System;

namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    /// <summary>
    /// Used to uniquely identify an assembly and type in that assembly.
    /// </summary>
    internal readonly struct AssemblyTypeKey : IEquatable<AssemblyTypeKey>
    {
        private string AssemblyName { get; }
        private string TypeName { get; }

        public AssemblyTypeKey(string assemblyName, string typeName)
        {
            AssemblyName = assemblyName;
            TypeName = typeName;
        }

        public override string ToString()
        {
            // Puts the type first, then the assembly, in the same order as an assembly-qualified
            // type name.
            return TypeName + ", " + AssemblyName;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so the assembly hash is scaled before it is
            // mixed in, and keys with their two names swapped usually hash differently.
            return (AssemblyName ?? "").GetHashCode() * 397 ^ (TypeName ?? "").GetHashCode();
        }

        public override bool Equals(object obj)
        {              
            // Null or any other type gives false.
            return obj is AssemblyTypeKey && Equals((AssemblyTypeKey)obj);
        }
        
        public bool Equals(AssemblyTypeKey other)
        {
            // Case-sensitive ordinal comparison that matches GetHashCode's null handling, so keys
            // that are equal always hash alike.
            return (AssemblyName ?? "") == (other.AssemblyName ?? "")
                   && (TypeName ?? "") == (other.TypeName ?? "");
        }
    }
}
