/*
 * Data contract for a named budget period of a given type, spanning a start and end date and
 * identified by Id. Equality covers all five members.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetPeriodModel", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetPeriodModel : IExtensibleDataObject
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public BudgetPeriodType PeriodType { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public DateTime EndDate { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        public BudgetPeriodModel(long id, BudgetPeriodType periodType, string name, DateTime startDate, DateTime endDate)
        {
            Id = id;
            Name = name;
            PeriodType = periodType;
            StartDate = startDate;
            EndDate = endDate;
        }

        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }
            var other = (BudgetPeriodModel)obj;

            if(Id != other.Id) {
                return false;
            }

            if(PeriodType != other.PeriodType) {
                return false;
            }

            // Ordinal, case-sensitive comparison, where two null names count as equal.
            if(Name != other.Name) {
                return false;
            }

            if(StartDate != other.StartDate) {
                return false;
            }

            if(EndDate != other.EndDate) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When Name is null, the nullable sum of id, type and name hashes is null, and only then
        /// is the sum of the two date hashes used. With a name such as "Q1", the dates are ignored,
        /// so periods differing only in dates hash alike while Equals still separates them.
        /// </summary>
        public override int GetHashCode()
        {
            return (Id.GetHashCode() + PeriodType.GetHashCode() + Name?.GetHashCode()) ?? (StartDate.GetHashCode() + EndDate.GetHashCode());
        }
    }
}
