/*
 * Parses CLR full type name strings, the format of Type.FullName, into TypeInfo trees and walks
 * those trees. ParseFullTypeName matches the namespace, the type name with its generic arity and a
 * chain of "+" nested types in one regex. It then passes any bracketed tail to
 * ParseGenericOrArray, which uses ParseArray for rank suffixes or ParseGenericArguments for
 * assembly-qualified argument lists; the latter calls ParseFullTypeName again for each argument.
 * FromType ties a reflected Type to the parsed result. EnumerateAllTypes and ZipTypeAndTypeInfo
 * flatten a tree in one order: generic arguments first, then declaring types, then the type
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    public static class TypeInfoParser
    {
        /// <summary>
        /// Optional namespace: a greedy run of characters other than +, backtick and [, backtracked
        /// to the last dot before the type name; for "System.Collections.Generic.List`1" it
        /// captures "System.Collections.Generic".
        /// </summary>
        private const string NAMESPACE_PATTERN = @"(?:(?<Namespace>[^+`\[]+)\.)?";
        /// <summary>
        /// Names may use letters, digits, underscore and angle brackets, so a name such as
        /// &lt;&gt;c also matches; an optional backtick arity is captured as Generic.
        /// </summary>
        private const string TypeNamePattern = @"(?<Type>(?<TypeName>[<>_a-zA-Z0-9]+)(?:`(?<Generic>\d+))?)";
        /// <summary>
        /// Zero or more "+Name`N" segments; the repeated group keeps one capture per segment, and
        /// ParseFullTypeName reads these through Captures.
        /// </summary>
        private const string NestedTypePattern = @"(\+(?<NestedType>(?<NestedTypeName>[<>_a-zA-Z0-9]+)(?:`(?<NestedGeneric>\d+))?))*";
        /// <summary>
        /// Everything from the first [ onward, covering generic argument lists and array suffixes,
        /// is left to the character scanner below.
        /// </summary>
        private const string TailPattern = @"(?<Tail>\[.+)?";
        /// <summary>
        /// Anchored at both ends and compiled, with a 100 ms match timeout; exceeding it makes
        /// Match throw RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex _regex = 
            new Regex(
            $"^{NAMESPACE_PATTERN}{TypeNamePattern}{NestedTypePattern}{TailPattern}$", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));


        /// <summary>
        /// Flattens all generic type arguments neested inside the current type.
        /// </summary>
        public static IEnumerable<TypeInfo> EnumerateAllTypes(TypeInfo typeInfo)
        {
            // Post-order walk: each generic argument's subtree is yielded first, so for
            // Dictionary`2 with arguments String and Int32 the order is String, Int32,
            // Dictionary`2.
            foreach (var item in typeInfo.GenericTypeArguments.SelectMany(EnumerateAllTypes))
            {
                yield return item;
            }

            // Declaring types are walked the same way, so an outer type and any arguments it holds
            // come before the nested type.
            if (typeInfo.DeclaringType != null)
            {
                foreach (var typeInfoItem in EnumerateAllTypes(typeInfo.DeclaringType))
                {
                    yield return typeInfoItem;
                }
            }

            yield return typeInfo;
        }

        /// <summary>
        /// Parses type.FullName, then attaches the reflected assembly name and, for arrays, the
        /// rank; for a generic type it checks the parsed argument count against reflection.
        /// </summary>
        public static TypeInfo FromType(Type type)
        {
            var typeInfo = ParseFullTypeName(type.FullName);
            typeInfo.Assembly = type.Assembly.FullName;
            if (type.IsArray)
            {
                typeInfo.ArrayRank = type.GetArrayRank();
            }

            if (type.IsGenericType)
            {
                // Throws when the counts differ, for example 2 runtime arguments against 1 parsed
                // argument.
                if (type.GenericTypeArguments.Length != typeInfo.GenericTypeArguments.Count)
                    throw new InvalidOperationException($"Expect generic count to match parsed type. Expect {type.GenericTypeArguments.Length} but was {typeInfo.GenericTypeArguments.Count}");
            }

            return typeInfo;
        }

        public static TypeInfo ParseFullTypeName(string input)
        {
            // Input the regex cannot match, such as an empty string or a name with a character
            // outside the allowed set before the first [, throws FormatException.
            var match = _regex.Match(input);
            void ThrowIfMatchFails()
            {
                if (!match.Success)
                    throw new FormatException();
            }

            ThrowIfMatchFails();

            var typeName = match.Groups["TypeName"].Value;
            var generic = match.Groups["Generic"].Success ? int.Parse(match.Groups["Generic"].Value) : 0;
            // This first TypeInfo is the outermost type and is the only one that receives the
            // namespace; arity defaults to 0 when there is no backtick.
            var currentTypeInfo = new TypeInfo(typeName) {Namespace = match.Groups["Namespace"].Value, GenericCount = generic};

            // Captures are sorted by position so nested segments are handled outer to inner. Name
            // and arity captures are tied to their segment by span containment rather than by list
            // index, because a segment without a backtick has no arity capture and the index lists
            // would drift apart.
            var declaringTypeCaptures = match.Groups["NestedType"].Captures.Cast<Capture>().OrderBy(x => x.Index).ToList();
            var declaringTypeNameCaptures = match.Groups["NestedTypeName"].Captures.Cast<Capture>().OrderBy(x => x.Index).ToList();
            var declaringGenericCaptures = match.Groups["NestedGeneric"].Captures.Cast<Capture>().OrderBy(x => x.Index).ToList();
            foreach (var nested in declaringTypeCaptures)
            {
                var nestedTypeCapture = declaringTypeNameCaptures.Find(x => IsCaptureSubsetOf(nested, x))
                                        ?? throw new InvalidOperationException("Expect to find subset of type but was not found. " + nested.Value);

                var nestedGenericCapture = declaringGenericCaptures.Find(x => IsCaptureSubsetOf(nested, x));
                // Each segment wraps the previous TypeInfo as its DeclaringType, so the returned
                // object is the innermost type; "A.B+C`1+D" yields D, declared in C with arity 1,
                // declared in B with namespace A.
                currentTypeInfo = new TypeInfo(nestedTypeCapture.Value) {DeclaringType = currentTypeInfo};
                if (nestedGenericCapture != null)
                {
                    var nestedGenericCount = int.Parse(nestedGenericCapture.Value);
                    currentTypeInfo.GenericCount = nestedGenericCount;
                }
            }

            // The tail is read as a run of bracket groups, each call moving index past what it
            // consumed; "List`1[[X, x]][]" first adds argument X to the innermost type and then
            // sets rank 1 on it.
            var tail = match.Groups["Tail"];
            if (tail.Success)
            {
                int index = tail.Index;
                while (index < input.Length)
                {
                    ParseGenericOrArray(input, ref index, currentTypeInfo);
                }
            }

            return currentTypeInfo;
        }

        /// <summary>
        /// Keeps the text before the first backtick, so "List`1" gives "List"; a name without a
        /// backtick is returned unchanged.
        /// </summary>
        public static string ParseTypeNameWithoutGeneric(string typeName)
        {
            var split = typeName.Split('`');
            return split[0];
        }

        /// <summary>
        /// Splits at the first comma outside any brackets, so commas inside generic argument lists
        /// stay with the type: "List`1[[A, a]], lib, Version=1.0" gives type "List`1[[A, a]]" and
        /// assembly "lib, Version=1.0". Throws FormatException when there is no such comma.
        /// </summary>
        public static void SplitTypeAssembly(string input, out string type, out string assembly)
        {
            int depth = 0;
            for (int i = 0; i < input.Length; i++)
            {
                var c = input[i];
                switch (c)
                {
                    case '[':
                        depth++;
                        break;
                    case ']':
                        depth--;
                        break;
                    case ',':
                        if (depth == 0)
                        {
                            type = input.Substring(0, i).Trim();
                            assembly = input.Substring(i + 1).Trim();
                            return;
                        }

                        break;
                    default:
                        break;
                }
            }

            throw new FormatException();
        }

        /// <summary>
        /// Both ends are inclusive: a parent at index 5 with length 4 spans 5..8, so an item at 6
        /// with length 3 (6..8) lies inside it.
        /// </summary>
        private static bool IsCaptureSubsetOf(Capture parent, Capture item)
        {
            var itemStart = item.Index;
            var itemEnd = item.Index + item.Length - 1;
            var parentStart = parent.Index;
            var parentEnd = parent.Index + parent.Length - 1;
            return itemStart >= parentStart && itemEnd <= parentEnd;
        }

        /// <summary>
        /// Starts at the opening [ and counts commas until the closing ], so "[]" gives rank 1 and
        /// "[,,]" gives rank 3; index ends just past the ], and a missing ] throws FormatException.
        /// </summary>
        private static int ParseArray(string input, ref int index)
        {
            var i = index;
            var currentRank = 1;
            var end = false;
            for (; i < input.Length; i++)
            {
                var c = input[i];
                if (c == ',')
                    currentRank++;
                if (c == ']')
                    end = true;

                if (end)
                {
                    index = i + 1;
                    break;
                }
            }

            if (!end)
                throw new FormatException("Missing ] in array suffix");

            return currentRank;
        }

        /// <summary>
        /// Expects index at the outer [ of a list such as "[[A, a],[B, b]]". Depth 1 means inside
        /// the outer list: a [ seen at depth 1 starts an argument, and the ] that brings depth back
        /// to 1 ends it. Brackets deeper inside an argument are left to the recursive
        /// ParseFullTypeName call, and the ] that returns depth to 0 ends the list.
        /// </summary>
        private static List<TypeInfo> ParseGenericArguments(string input, ref int index)
        {
            var i = index;
            bool end = false;
            int depth = 0;
            int typeStart = 0;
            var types = new List<TypeInfo>();
            for (; i < input.Length; i++)
            {
                var c = input[i];
                switch (c)
                {
                    case '[':
                        if (depth == 1)
                        {
                            typeStart = i;
                        }

                        depth++;
                        break;
                    case ']':
                        depth--;
                        if (depth == 1)
                        {
                            // Strips the argument's own brackets before splitting; every argument
                            // must carry an assembly part, otherwise SplitTypeAssembly throws.
                            var substring = input.Substring(typeStart, i - typeStart + 1);
                            var typeString = substring.Substring(1, substring.Length - 2);
                            SplitTypeAssembly(typeString, out var type, out var assembly);
                            var typeInfo = ParseFullTypeName(type);
                            typeInfo.Assembly = assembly;
                            types.Add(typeInfo);
                        }

                        if (depth == 0)
                        {
                            end = true;
                        }

                        break;
                }

                if (end)
                    break;
            }

            // If the list never closes, i equals input.Length, so index passes the end and the
            // caller's loop stops.
            index = i + 1;
            return types;
        }

        /// <summary>
        /// Dispatches on the character after the [: a comma or ] means an array suffix, another [
        /// means a generic argument list; anything else, including end of input read as '\0',
        /// throws FormatException.
        /// </summary>
        private static void ParseGenericOrArray(string input, ref int index, TypeInfo type)
        {
            var isArray = false;
            var isGenericArgument = false;

            void ThrowIfBadInput(int i)
            {
                var c = input[i];
                if (c != '[')
                    throw new FormatException($"Should be [ but was '{c}'");
            }

            ThrowIfBadInput(index);

            var next = index + 1 < input.Length ? input[index + 1] : '\0';
            switch (next)
            {
                case ',':
                case ']':
                    isArray = true;
                    break;
                case '[':
                    isGenericArgument = true;
                    break;
                default:
                    throw new FormatException($"Unexpected next char: {next}");
            }

            if (isArray)
            {
                var currentRank = ParseArray(input, ref index);
                type.ArrayRank = currentRank;
            }

            if (isGenericArgument)
            {
                var declaringTypes = ParseGenericArguments(input, ref index);
                foreach (var declaringType in declaringTypes)
                {
                    type.AddGenericType(declaringType);
                }
            }
        }

        /// <summary>
        /// Walks a reflected Type and its parsed TypeInfo in step, in the same order as
        /// EnumerateAllTypes, yielding each Type paired with its TypeInfo; generic arguments are
        /// paired by position.
        /// </summary>
        public static IEnumerable<(Type type, TypeInfo typeInfo)> ZipTypeAndTypeInfo(Type type, TypeInfo typeInfo)
        {
            if (typeInfo.GenericTypeArguments.Any())
            {
                Type currentType = type;
                // For an array, the generic arguments belong to the element type, so in
                // "List`1[[X, x]][]" the arguments of List`1 are paired rather than those of the
                // array.
                if (typeInfo.IsArray)
                {
                    currentType = type.GetElementType();
                }

                // GetElementType returns null when the reflected type is not an array, and that
                // case is reported here.
                if (currentType == null)
                    throw new InvalidOperationException($"Expect type '{typeInfo.TypeName}' but was null");

                for (int index = 0; index < typeInfo.GenericTypeArguments.Count; index++)
                {
                    // Runtime arguments are indexed by the parsed count, so a runtime type with
                    // fewer arguments than were parsed throws IndexOutOfRangeException.
                    var argumentType = currentType.GenericTypeArguments[index];
                    var argumentTypeInfo = typeInfo.GenericTypeArguments[index];
                    foreach (var tuple in ZipTypeAndTypeInfo(argumentType, argumentTypeInfo))
                    {
                        yield return tuple;
                    }
                }
            }

            // Declaring types are reached through the element type for arrays;
            // typeInfo.DeclaringType must be set whenever the reflected type is nested.
            var declaringSource = typeInfo.IsArray ? type.GetElementType() : type;
            if (declaringSource?.DeclaringType != null)
            {
                foreach (var tuple in ZipTypeAndTypeInfo(declaringSource.DeclaringType, typeInfo.DeclaringType))
                {
                    yield return tuple;
                }
            }
            
            // The pair for the type itself always comes last, after everything it contains.
            yield return (type, typeInfo);
        }
    }
}
