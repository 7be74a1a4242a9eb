/*
 * An immutable row for a relationship list: captions for a table and field and for the related
 * table and field, all set once in the constructor.
 */
using GartaDex;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavTableRelationshipViewModel : ViewModelBase
    {
        public string Table { get; private set; }
        public string Field { get; private set; }
        public string RelatedTable { get; private set; }
        public string RelatedField { get; private set; }

        public NavTableRelationshipViewModel(string table, string field, string relatedTable, string relatedField)
        {
            Table = table;
            Field = field;
            RelatedTable = relatedTable;
            RelatedField = relatedField;
        }
    }
}
