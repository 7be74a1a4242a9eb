/*
 * Names the utility operations; Companies is 0 and so the default, Unknown sits at 26 rather than
 * last, and Union, Difference and Intersect each also have a separate NonArray member.
 */
namespace GartaDex
{
    public enum UtilityTypes
    {
        Companies,
        Count,
        CountUnique,
        Dates,
        DataSources,
        DateFilter,
        Difference,
        Eval,
        Filter,
        Format,
        Integers,
        Intersect,
        Join,
        Link,
        Split,
        Sum,
        Union,
        Value,
        Values,
        Codeunit,
        Language,
        LinkSum,
        FlowField,
        LinkField,
        Formula,
        Slicer,
        Unknown,
        UnionNonArray,
        DifferenceNonArray,
        IntersectNonArray,
        Lookup,
        List,
        XMLA,
        GetData,
        RecordKey

    }
}
