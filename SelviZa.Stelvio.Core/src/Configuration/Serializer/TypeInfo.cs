/*
 * Describes a parsed type name as a mutable tree: assembly, namespace, name, generic count, array
 * rank, declaring type and generic argument nodes. The binder rewrites these fields in place to
 * switch between CLR and contract names. TypeInfoStringBuilder turns the tree back into a full
 * type name.
 */
namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    using System.Collections.Generic;

    public class TypeInfo
    {
        private readonly List<TypeInfo> _genericTypeArguments = new List<TypeInfo>();
        private TypeInfo _declaringType;

        public TypeInfo(string typeName)
        {
            TypeName = typeName ?? throw new System.ArgumentNullException(nameof(typeName));
        }

        public int ArrayRank { get; set; }

        public string Assembly { get; set; }

        public TypeInfo DeclaringType
        {
            get => _declaringType;
            set
            {
                // A non-null declaring type copies its namespace onto this node, so a nested type
                // shares the outer type's namespace; null leaves Namespace unchanged.
                _declaringType = value;
                if (value != null)
                {
                    Namespace = value.Namespace;
                }
            }
        }

        public int GenericCount { get; set; }

        public IReadOnlyList<TypeInfo> GenericTypeArguments => _genericTypeArguments;

        public bool IsArray => ArrayRank > 0;

        public string Namespace { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// Returns this so that calls can be chained.
        /// </summary>
        public TypeInfo AddGenericType(TypeInfo type)
        {
            _genericTypeArguments.Add(type);
            return this;
        }

        public string GetFullTypeName()
        {
            return TypeInfoStringBuilder.GetFullTypeName(this);
        }
    }
}
