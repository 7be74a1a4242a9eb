/*
 * Maps CLR types to and from the type names Json.NET writes and reads, so that [DataContract]
 * types appear under their contract name, with the contract namespace in the assembly slot.
 * BindToName rewrites each contract type found in a type's parsed name and caches the result per
 * Type. BindToType reverses this. It looks contract names up first in explicitly registered known
 * types, then in contracts scanned from loaded assemblies. It then lets the default binder load
 * the CLR type and rejects any type that IsBindableType refuses. All caches are static, so every
 * binder instance shares them.
 */
namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Utils;

    public class DataContractSerializationBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Maps each assembly name to that assembly's contract types, keyed by contract namespace
        /// and contract name. It is not readonly because ClearCaches sets it to null to force a
        /// rescan, so it is read only through LazyAssemblyContractsCache.
        /// </summary>
        private static CacheStore<AssemblyName, CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>>
            _assemblyContractsCache;

        private static readonly object _assemblyContractsCacheLock = new object();
        /// <summary>
        /// Maps a serialized Type to its already rewritten TypeInfo, so BindToName parses and
        /// transforms each type once.
        /// </summary>
        private static readonly CacheStore<Type, TypeInfo> _bindToNameCache = new CacheStore<Type, TypeInfo>();
        /// <summary>
        /// Maps the assembly and type name read from JSON to the bound Type; results found through
        /// the known-type path are not stored here.
        /// </summary>
        private static readonly CacheStore<AssemblyTypeKey, Type> _bindToTypeCache = new CacheStore<AssemblyTypeKey, Type>();

        /// <summary>
        /// Uses the same keys as _knownTypesBindToTypeCache, but holds the type together with its
        /// contract; TryGetContractTypeInfoType searches it before any scanned assembly.
        /// </summary>
        private static readonly CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>
            _knownAssemblyContractsCache = new CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>();

        /// <summary>
        /// BindToType treats this as a switch, skipping the known-type path entirely while it is
        /// empty, and uses it to detect a registered contract name.
        /// </summary>
        private static readonly CacheStore<AssemblyTypeKey, Type> _knownTypesBindToTypeCache = new CacheStore<AssemblyTypeKey, Type>();

        static DataContractSerializationBinder()
        {
            // Subscribing means assemblies loaded later are scanned when they load. If the lazy
            // cache has not been built yet, the first load event builds it through
            // LazyAssemblyContractsCache, which scans every loaded assembly.
            AppDomain.CurrentDomain.AssemblyLoad -= OnAppDomainAssemblyLoaded;
            AppDomain.CurrentDomain.AssemblyLoad += OnAppDomainAssemblyLoaded;
        }

        private static CacheStore<AssemblyName, CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>>
            LazyAssemblyContractsCache
        {
            get
            {
                // Assemblies loaded later are added by the AssemblyLoad handler. This check runs
                // under the lock, so other threads wait until the initial scan is complete, and
                // LoadAssemblyContracts re-enters it and skips assemblies already present.
                lock (_assemblyContractsCacheLock)
                {
                    if (_assemblyContractsCache == null)
                    {
                        _assemblyContractsCache = new CacheStore<AssemblyName, CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>>();
                        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                        foreach (var assembly in loadedAssemblies)
                        {
                            LoadAssemblyContracts(assembly);
                        }
                    }

                    return _assemblyContractsCache;
                }
            }
        }

        /// <summary>
        /// Types without [DataContract] are dropped because GetTypeContract returns null for them.
        /// Each remaining type is keyed by contract namespace and name, e.g. ExportConfig becomes
        /// ("stelvio", "ExportConfig"). A later type with the same key overwrites an earlier one,
        /// and nothing is removed until ClearKnownTypes runs.
        /// </summary>
        public static void AddKnownTypes(IList<Type> types)
        {
            var typesWithGeneratedContractInfo =
                types.Select(type => new {type, contract = GetTypeContract(type)})
                    .Where(a => a.contract != null)
                    .Select(a => (type: a.type, contract: a.contract));

            foreach (var knownType in typesWithGeneratedContractInfo)
            {
                var typeKey = new AssemblyTypeKey(knownType.contract.Namespace, knownType.contract.Name);
                _knownTypesBindToTypeCache.Set(typeKey, knownType.type);
                _knownAssemblyContractsCache.Set(typeKey, knownType);
            }
        }

        /// <summary>
        /// Setting the lazy cache to null makes the next lookup rescan every loaded assembly. The
        /// two binding caches are cleared because they hold results derived from the old contracts.
        /// </summary>
        public static void ClearCaches()
        {
            ClearKnownTypes();

            lock (_assemblyContractsCacheLock)
            {
                _assemblyContractsCache = null;
            }

            _bindToNameCache.Clear();
            _bindToTypeCache.Clear();
        }

        /// <summary>
        /// Once both caches are empty, BindToType skips the known-type path. Results already stored
        /// in _bindToTypeCache stay there.
        /// </summary>
        public static void ClearKnownTypes()
        {
            _knownTypesBindToTypeCache.Clear();
            _knownAssemblyContractsCache.Clear();
        }

        /// <summary>
        /// Return type namespace and name for DataContract serialization by the Type.
        /// If there is DataContract attribute for Type, the value will be from the DataContract(Name, Namespace).
        /// Otherwise null is returned.
        /// </summary>
        /// <param name="type">The type to obtain the contract info for.</param>
        /// <returns>Contract info for the given Type.</returns>
        /// <exception cref="ArgumentNullException">If the passed type is null.</exception>
        /// <exception cref="ArgumentException">If the passed type, or its underlying type, is null.</exception>
        public static ContractInfo GetTypeContract(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // An array uses its element type's attribute, so Foo[] gets Foo's contract.
            var originalType = type;
            if (type.IsArray)
            {
                originalType = type.GetElementType();
            }

            if (originalType == null)
            {
                throw new ArgumentException("Expects type to be non-null.");
            }

            if (Attribute.GetCustomAttribute(originalType, typeof(DataContractAttribute)) is DataContractAttribute dataContract)
            {
                // Without an explicit contract Name, the CLR name is used, which already carries
                // the arity suffix, e.g. "Pair`2".
                var dataContractName = originalType.Name;
                if (!string.IsNullOrEmpty(dataContract.Name))
                {
                    // An explicit Name gets the arity appended, e.g. Name "Pair" on a type with
                    // two type parameters becomes "Pair`2". Because the original type argument is
                    // passed here, an array of a generic type gets no suffix.
                    dataContractName = GetTypeNameWithGeneric(type, dataContract.Name);
                }

                return new ContractInfo(dataContractName, dataContract.Namespace);
            }

            return null;
        }

        /// <summary>
        /// Reflection gives a nested type the generic parameters of its declaring type as well. The
        /// declaring type's count is therefore subtracted: Inner&lt;U&gt; nested in Outer&lt;T&gt;
        /// reports 2 arguments, 2 - 1 = 1, giving "Name`1".
        /// </summary>
        private static string GetTypeNameWithGeneric(Type type, string typeName)
        {
            if (type.IsGenericType)
            {
                var numberOfGenericParams = type.IsNested && type.DeclaringType != null
                    ? type.GetGenericArguments().Length - type.DeclaringType.GetGenericArguments().Length
                    : type.GetGenericArguments().Length;

                if (numberOfGenericParams > 0)
                {
                    typeName = $"{typeName}`{numberOfGenericParams}";
                }
            }

            return typeName;
        }

        private static void LoadAssemblyContracts(Assembly assembly)
        {
            lock (_assemblyContractsCacheLock)
            {
                var assemblyName = assembly.GetName();
                if (!LazyAssemblyContractsCache.ContainsKey(assemblyName))
                {
                    var assemblyTypeCache = new CacheStore<AssemblyTypeKey, (Type type, ContractInfo contractInfo)>();
                    // The assembly's entry is stored before its types are scanned. Types come from
                    // SafeGetTypesInAssembly, so an assembly whose types fail to load ends up with
                    // an empty entry instead of an exception.
                    LazyAssemblyContractsCache.Set(assemblyName, assemblyTypeCache);
                    var types = SafeGetTypesInAssembly(assembly);
                    foreach (var type in types)
                    {
                        var contractInfo = GetTypeContract(type);
                        if (contractInfo != null)
                        {
                            var key = new AssemblyTypeKey(contractInfo.Namespace, contractInfo.Name);
                            assemblyTypeCache.Set(key, (type: type, contractInfo: contractInfo));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions are written to the console instead of propagating out of the AssemblyLoad
        /// event.
        /// </summary>
        private static void OnAppDomainAssemblyLoaded(object sender, AssemblyLoadEventArgs args)
        {
            try
            {
                LoadAssemblyContracts(args.LoadedAssembly);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Renames the core library assembly to "mscorlib". The type name is passed by ref so that
        /// Hacks.MapNetCoreToMscorlib can rewrite it in the same call.
        /// </summary>
        private static string RenameNetAssemblyName(string assemblyName, ref string typeName)
        {
            if (assemblyName == "System.Private.CoreLib")
            {
                assemblyName = "mscorlib";
            }

            typeName = Hacks.MapNetCoreToMscorlib(typeName);

            return assemblyName;
        }

        /// <summary>
        /// GetTypes can throw for assemblies whose types cannot all be loaded; in that case this
        /// returns no types at all from that assembly.
        /// </summary>
        private static Type[] SafeGetTypesInAssembly(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to get types from assembly: \nAssembly: " + assembly.FullName +
                                  "\nLocation: " + assembly.Location);
                Console.WriteLine(e);
                return new Type[0];
            }
        }

        /// <summary>
        /// Puts the contract name into TypeName and the contract namespace into Assembly. Namespace
        /// and DeclaringType are cleared so that only the contract name and namespace are written.
        /// Namespace is cleared first; setting DeclaringType to null leaves it untouched.
        /// </summary>
        private static void TransformOriginalTypeInfoToContractType(TypeInfo typeInfo, ContractInfo contract)
        {
            typeInfo.TypeName = TypeInfoParser.ParseTypeNameWithoutGeneric(contract.Name);
            typeInfo.Assembly = contract.Namespace ?? string.Empty;
            typeInfo.Namespace = string.Empty;
            typeInfo.DeclaringType = null;
        }

        /// <summary>
        /// TypeInfoParser.ZipTypeAndTypeInfo pairs each Type with its node in the parsed name. Only
        /// nodes whose type has a contract are rewritten. The mutated TypeInfo is cached and reused
        /// for every later call with that Type.
        /// </summary>
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            if (!_bindToNameCache.TryGetValue(serializedType, out var typeInfo))
            {
                typeInfo = TypeInfoParser.FromType(serializedType);
                var typeToTypeInfoZip = TypeInfoParser.ZipTypeAndTypeInfo(serializedType, typeInfo);

                foreach (var(type, currentTypeInfo) in typeToTypeInfoZip)
                {
                    var contract = GetTypeContract(type);
                    if (contract != null)
                    {
                        TransformOriginalTypeInfoToContractType(currentTypeInfo, contract);
                    }
                }

                _bindToNameCache.Set(serializedType, typeInfo);
            }

            typeName = typeInfo.GetFullTypeName();
            assemblyName = typeInfo.Assembly;
        }

        /// <summary>
        /// The cache key uses the renamed assembly and type name, so names from .NET Core and .NET
        /// Framework writers share entries.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            assemblyName = RenameNetAssemblyName(assemblyName, ref typeName);
            var typeKey = new AssemblyTypeKey(assemblyName, typeName);
            var type = default(Type);
            TypeInfo typeInfo = null;

            if (_knownTypesBindToTypeCache.Any())
            {
                typeInfo = TypeInfoParser.ParseFullTypeName(typeName);
                typeInfo.Assembly = assemblyName;
                var knownTypeKey = new AssemblyTypeKey(assemblyName, typeInfo.TypeName);

                // The cached type only confirms that the contract name is registered. The returned
                // type comes from rebinding the parsed name, and it is not cached.
                if (_knownTypesBindToTypeCache.TryGetValue(knownTypeKey, out type) && type != null)
                {
                    // only rebind to namespace, then let default binder load type
                    type = BindToType(typeInfo);
                }
            }

            // This runs when there are no known types or the name did not match one. The parse is
            // reused if the known-type path already made it, and the bound type is cached under
            // the original key.
            if (type == null && !_bindToTypeCache.TryGetValue(typeKey, out type))
            {
                if (typeInfo == null)
                {
                    typeInfo = TypeInfoParser.ParseFullTypeName(typeName);
                    typeInfo.Assembly = assemblyName;
                }

                var realType = BindToType(typeInfo);
                type = realType;
                _bindToTypeCache.Set(typeKey, type);
                return type;
            }

            return type;
        }

        /// <summary>
        /// Restores each contract node to its CLR namespace, name, assembly and declaring type
        /// before the default binder resolves the rebuilt full name.
        /// </summary>
        private Type BindToType(TypeInfo typeInfo)
        {
            var types = TypeInfoParser.EnumerateAllTypes(typeInfo).ToList();

            foreach (var currentTypeInfo in types)
            {
                if (TryGetContractTypeInfoType(currentTypeInfo, out var contractType))
                {
                    TransformContractTypeToOriginalType(currentTypeInfo, contractType);
                }
            }

            var typeAssembly = typeInfo.Assembly;
            var rawTypeName = typeInfo.GetFullTypeName();
            var boundType = base.BindToType(typeAssembly, rawTypeName);

            // A type name in the JSON can only produce a type that IsBindableType accepts;
            // anything else throws JsonSerializationException.
            if (!IsBindableType(boundType))
            {
                throw new JsonSerializationException($"Type '{rawTypeName}, {typeAssembly}' is not a data contract type.");
            }

            return boundType;
        }

        /// <summary>
        /// Accepts value types, string, object, contract types, arrays of accepted types, and
        /// generics whose definition is a value type, is IEnumerable or has a contract, as long as
        /// every type argument is also accepted. For example, List&lt;string&gt; passes: its
        /// definition implements IEnumerable and string is accepted.
        /// </summary>
        private static bool IsBindableType(Type type)
        {
            if (type == null)
            {
                return false;
            }

            if (type.IsArray)
            {
                return IsBindableType(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (!definition.IsValueType && !typeof(IEnumerable).IsAssignableFrom(definition) && GetTypeContract(definition) == null)
                {
                    return false;
                }

                return type.GetGenericArguments().All(IsBindableType);
            }

            return type.IsValueType || type == typeof(string) || type == typeof(object) || GetTypeContract(type) != null;
        }

        private void TransformContractTypeToOriginalType(TypeInfo contractTypeInfo, Type type)
        {
            // Namespace is set before DeclaringType, whose setter then overwrites it with the
            // declaring type's namespace for nested types.
            var realTypeInfo = TypeInfoParser.FromType(type);
            contractTypeInfo.Namespace = realTypeInfo.Namespace;
            contractTypeInfo.TypeName = realTypeInfo.TypeName;
            contractTypeInfo.Assembly = realTypeInfo.Assembly;
            contractTypeInfo.DeclaringType = realTypeInfo.DeclaringType;
        }

        private bool TryGetContractTypeInfoType(TypeInfo typeInfo, out Type type)
        {
            type = null;
            // The key includes the generic count, e.g. "Pair`2", so it matches the keys built from
            // GetTypeContract names.
            var rawTypeName = TypeInfoStringBuilder.GetTypeNameWithGenericCount(typeInfo);
            var assemblyName = typeInfo.Assembly;
            var assemblyKey = new AssemblyTypeKey(assemblyName, rawTypeName);
            // Known types are searched first, so they win over scanned assemblies. Reading
            // LazyAssemblyContractsCache may trigger the initial scan. Among assemblies, the first
            // match the enumeration reaches is used.
            var allTypeCaches = new[] {_knownAssemblyContractsCache}.Concat(LazyAssemblyContractsCache.Values);

            foreach (var cache in allTypeCaches)
            {
                if (cache.TryGetValue(assemblyKey, out var result))
                {
                    type = result.type;
                    break;
                }
            }

            return type != null;
        }
    }
}
