/*
 * Immutable description of one column in an index: its name, sort direction and optional length,
 * all fixed at construction.
 */
using System;

namespace SelviZa.Stelvio.Core.Replication
{
    public class IndexField
    {
        public IndexField(string fieldName, SortOrder sortOrder = SortOrder.Ascending, int? length = null)
        {
            // Only null or empty names are rejected; a name made only of spaces is accepted.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "fieldName");
            }

            FieldName = fieldName;
            SortOrder = sortOrder;
            Length = length;
        }

        public string FieldName { get; }
        public int? Length { get; }
        public SortOrder SortOrder { get; }
    }
}
