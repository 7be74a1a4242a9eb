/*
 * Holds a data contract's name and namespace. The name is trimmed and must be non-empty, so "  Foo
 * " becomes "Foo" and a blank name throws. A null namespace is stored as an empty string.
 */
namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    using System;

    public class ContractInfo
    {
        public ContractInfo(string contractName, string contractNamespace)
        {
            if (contractName == null)
            {
                throw new ArgumentNullException(nameof(contractName));
            }

            var name = contractName.Trim();

            if (name.Length == 0)
            {
                throw new ArgumentException(nameof(contractName));
            }

            Name = name;
            Namespace = contractNamespace ?? string.Empty;
        }

        public string Name { get; }
        public string Namespace { get; }
    }
}
