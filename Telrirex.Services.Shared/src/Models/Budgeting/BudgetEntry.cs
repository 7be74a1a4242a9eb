/*
 * Data contract for one budget entry: an amount change for a period, who contributed and who
 * approved it, its approval state, and the dimension values it applies to. It has no constructor
 * and no equality override, so instances compare by reference.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetEntry", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetEntry : IExtensibleDataObject
    {
        [DataMember]
        public decimal DeltaAmount { get; set; }
        [DataMember]
        public string Contributor { get; set; }
        [DataMember]
        public string Approver { get; set; }
        [DataMember]
        public DateTime OperationDate { get; set; }
        [DataMember]
        public DateTime PeriodStart { get; set; }
        [DataMember]
        public DateTime PeriodEnd { get; set; }
        [DataMember]
        public string Assignment { get; set; }
        [DataMember]
        public bool Approved { get; set; }
        [DataMember]
        public StringFilterPair[] DimensionValues { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
