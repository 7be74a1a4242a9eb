/*
 * Wraps a query result as an untyped object. The KnownType attributes let the serializer carry
 * either a BudgetEntry array or a jagged array of object rows in Data.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [KnownType(typeof(BudgetEntry[]))]
    [KnownType(typeof(object[][]))]
    [DataContract(Name = "BudgetQueryResult", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetQueryResult
    {
        [DataMember]
        public object Data { get; private set; }

        public BudgetQueryResult(object data)
        {
            Data = data;
        }
    }
}
