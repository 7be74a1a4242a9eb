/*
 * Turns a TypeInfo back into a CLR full type name in the layout TypeInfoParser reads: namespace
 * and dot, declaring types each followed by "+", the name with its backtick arity, bracketed
 * assembly-qualified generic arguments, then any array suffix. A Dictionary`2 with arguments A and
 * B thus ends in "Dictionary`2[[A, a],[B, b]]".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    public static class TypeInfoStringBuilder
    {
        public static string GetFullTypeName(TypeInfo type)
        {
            // Rejects declaring types that hold generic arguments, because this layout writes
            // arguments only after the innermost name.
            ValidStateSanityCheck(type);
            var sb = new StringBuilder();
            BuildNamespacePrefix(sb, type);
            BuildDeclaringTypePrefix(sb, type);
            sb.Append(GetTypeNameWithGenericCount(type));
            BuildGenericTypeArguments(sb, type);
            BuildArray(sb, type);
            return sb.ToString();
        }

        public static string GetFullTypeNameWithAssembly(TypeInfo type)
        {
            // Appends the assembly after ", ", the separator that SplitTypeAssembly splits on.
            return GetFullTypeName(type) + ", " + type.Assembly;
        }

        public static string GetTypeNameWithGenericCount(TypeInfo type)
        {
            // TypeName List with GenericCount 1 gives "List`1"; a count of 0 gives the bare name.
            if (type.GenericCount > 0)
                return $"{type.TypeName}`{type.GenericCount}";
            else
                return type.TypeName;
        }

        private static void BuildArray(StringBuilder sb, TypeInfo type)
        {
            if (!type.IsArray)
                return;

            // Writes ArrayRank - 1 commas, so rank 1 gives "[]" and rank 3 gives "[,,]".
            sb.Append("[" + string.Concat(Enumerable.Repeat(",", type.ArrayRank - 1)) + "]");
        }

        private static void BuildDeclaringTypePrefix(StringBuilder sb, TypeInfo type)
        {
            var declaringTypeInfos = GetDeclaringTypeInfos(type);
            foreach (var typeInfo in declaringTypeInfos)
            {
                // Declaring types arrive outermost first and contribute only their name and arity.
                sb.Append(GetTypeNameWithGenericCount(typeInfo));
                sb.Append("+");
            }
        }

        private static void BuildGenericTypeArguments(StringBuilder sb, TypeInfo typeInfo)
        {
            var generics = typeInfo.GenericTypeArguments;
            if (!generics.Any()) 
                return;

            sb.Append("[");
            int currentIndex = 0;
            // Each argument is written assembly-qualified inside its own brackets, joined by
            // commas with no space; nested arguments recurse through GetFullTypeName.
            foreach (var fullTypeNameWithAssembly in generics.Select(GetFullTypeNameWithAssembly))
            {
                if (currentIndex++ > 0)
                    sb.Append(",");

                sb.Append("[");
                sb.Append(fullTypeNameWithAssembly);
                sb.Append("]");
            }

            sb.Append("]");
        }

        private static void BuildNamespacePrefix(StringBuilder sb, TypeInfo type)
        {
            if (string.IsNullOrEmpty(type.Namespace))
                return;

            sb.Append(type.Namespace);
            sb.Append(".");
        }

        private static List<TypeInfo> GetDeclaringTypeInfos(TypeInfo type)
        {
            var currendDeclaringType = type.DeclaringType;

            var declaringTypeInfos = new List<TypeInfo>();
            // loop to top most type in the declaring class hierachy
            while (currendDeclaringType != null)
            {
                // Inserting at the front while walking outward leaves the list ordered outermost
                // first.
                declaringTypeInfos.Insert(0, currendDeclaringType);
                currendDeclaringType = currendDeclaringType.DeclaringType;
            }

            return declaringTypeInfos;
        }

        private static void ValidStateSanityCheck(TypeInfo type)
        {
            var declaringTypes = GetDeclaringTypeInfos(type);
            if (declaringTypes.Exists(x => x.GenericTypeArguments.Count > 0))
                throw new InvalidOperationException("Parent types should not have generic type arguments");
        }
    }
}
