/*
 * Pairs a structure node id with a new order number for reordering requests; no checks are made,
 * and ExtensionData keeps unknown serialized members on round trips.
 */
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "BudgetStructureNodeOrderNumberModel")]
	internal class BudgetStructureNodeOrderNumberModel : IExtensibleDataObject
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int OrderNumber { get; set; }
        #region IExtensibleDataObject

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
	}
}
