/*
 * Groups dimension values into a set that has no column besides its Id. The values come through
 * DimensionSetValue link rows, and budget numbers and staging numbers refer to a set.
 */
namespace BelviDor.Database.Entities
{
    using System.Collections.Generic;
    
    public class DimensionSet
    {
        public DimensionSet()
        {
            this.BudgetNumbers = new HashSet<BudgetNumber>();
            this.StagingNumbers = new HashSet<BudgetFormStagingNumber>();
            this.DimensionSetValues = new HashSet<DimensionSetValue>();
        }
        public long Id { get; set; }
    
        public virtual ICollection<BudgetNumber> BudgetNumbers { get; set; }
        public virtual ICollection<BudgetFormStagingNumber> StagingNumbers { get; set; }
        public virtual ICollection<DimensionSetValue> DimensionSetValues { get; set; }
    }
}
