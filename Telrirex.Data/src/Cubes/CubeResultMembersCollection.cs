using Microsoft.AnalysisServices.AdomdClient;
using System.Collections.Generic;
using System.Linq;
using Member = Microsoft.AnalysisServices.AdomdClient.Member;
using MemberType = Telrirex.Services.Shared.Models.MemberType;

namespace Telrirex.Data.Cubes
{
    internal class CubeResultMembersCollection
    {
        private Dictionary<string, int> myFieldNameIndexes;
        private Dictionary<CubeMemberInfo, int> myFieldMemberIndexes;
        private Dictionary<string, List<CubeMemberInfo>> myFieldsByHierarchy;
        private List<CubeMemberInfo> mySortedFields;
        private List<KeyValuePair<CubeSortInfo, int>> mySortFieldsWithIndexes;

        // Gets a value indicating the 
        // number of CubeMemberInfo fields in the result set.
        public int FieldCount
        {
            // Counts every field given to the constructor, measures included.
            get { return SortedFields.Count; }
        }

        public List<KeyValuePair<CubeSortInfo, int>> SortFieldsWithIndexes
        {

            get { return mySortFieldsWithIndexes ?? (mySortFieldsWithIndexes = new List<KeyValuePair<CubeSortInfo, int>>()); }
        }

        // Gets or sets the dictionary field name indexes.
        private Dictionary<string, int> FieldNameIndexes
        {
            get { return myFieldNameIndexes ?? (myFieldNameIndexes = new Dictionary<string, int>()); }
        }

        // Gets or sets the dictionary of collection indexes for 
        // for CubeMemberInfo objects indexed by CubeMemberInfo.
        private Dictionary<CubeMemberInfo, int> FieldMemberIndexes
        {
            get { return myFieldMemberIndexes ?? (myFieldMemberIndexes = new Dictionary<CubeMemberInfo, int>()); }
        }

        // Gets or sets the hash of multiple lists of CubeMemberInfo objects 
        // grouped by ParentHierarchy UniqueName.
        private Dictionary<string, List<CubeMemberInfo>> FieldsByHierarchy
        {
            get { return myFieldsByHierarchy ?? (myFieldsByHierarchy = new Dictionary<string, List<CubeMemberInfo>>()); }
        }

        // Gets or sets the list containing the CubeMemberInfo objects sorted by
        // ParentHierarchy UniqueName.
        private List<CubeMemberInfo> SortedFields
        {
            get { return mySortedFields ?? (mySortedFields = new List<CubeMemberInfo>()); }
        }

        // Initializes a new instance of the CubeMemberResultCollection.
        public CubeResultMembersCollection(List<CubeMemberInfo> fields, IEnumerable<CubeSortInfo> sortFields,
                                           Microsoft.AnalysisServices.AdomdClient.Tuple levelTuple,
                                           TupleCollection measureTuples)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                CubeMemberInfo item = fields[i];
                // Add throws when two fields share a Name.
                FieldNameIndexes.Add(item.Name, i);
                if (item.MemberType == MemberType.Measure)
                {
                    AddMeasureIndex(item, measureTuples);
                }
                else
                {
                    // A level whose hierarchy is not in levelTuple gets no member index and then
                    // fails the TryGetFieldMemberIndex lookup.
                    AddLevelIndex(item, levelTuple);
                }
            }

            foreach (var item in sortFields)
            {
                // Measures are located by member UniqueName in the measure tuples and other fields by
                // position in fields; either can be -1 when not found.
                var index = item.Field.MemberType == MemberType.Measure ?
                        GetMeasureTupleIndex(item, measureTuples) :
                        fields.IndexOf(item.Field);

                SortFieldsWithIndexes.Add(new KeyValuePair<CubeSortInfo, int>(item, index));
            }

            // HierarchizeFields depends on the sort, which puts each hierarchy's levels together
            // and the measures last.
            SortFields(fields);
            HierarchizeFields();
        }

        public bool TryGetFieldMemberIndex(CubeMemberInfo field, out int index)
        {
            if (FieldMemberIndexes.ContainsKey(field))
            {
                index = FieldMemberIndexes[field];
                return true;
            }
            index = -1;
            return false;
        }


        // Returns the all the indexes that are associated to hierarchies --ex. Product (sub_cat, cat_name)
        // Important to NOT return indexes that are associated to Dimensions or Measures.
        // Will return 2 indexes for a two level hierarchy and only one for a single level hierarchy.
        public IEnumerable<int> GetMultipleLevelHierarchyMemberIndexes()
        {
            SortedList<int, int> indexes = new SortedList<int, int>();
            foreach (string fieldsHierarchyName in FieldsByHierarchy.Keys)
            {
                if (FieldsByHierarchy[fieldsHierarchyName].Count > 1)
                {
                    // Reports only the first (lowest LevelNumber) field of each hierarchy with
                    // more than one level; single-level ones are skipped.
                    int fieldMemberIndex = FieldMemberIndexes[FieldsByHierarchy[fieldsHierarchyName][0]];
                    indexes.Add(fieldMemberIndex, fieldMemberIndex);
                }
            }

            return indexes.Values;
        }

        // Returns the results of all the hierarchy levels to find member values.
        public List<int> GetHierarchyLevels(string hierarchyName)
        {
            List<int> hierarchyIndexes = new List<int>();
            // Throws if the hierarchy is unknown, or if any grouped field is not a CubeLevelInfo.
            hierarchyIndexes.AddRange(FieldsByHierarchy[hierarchyName].Cast<CubeLevelInfo>().Select(f => f.LevelNumber));
            return hierarchyIndexes;
        }

        public bool TryGetMemberFieldIndex(Member member, out int index)
        {
            if (FieldNameIndexes.ContainsKey(member.ParentLevel.UniqueName))
            {
                index = FieldNameIndexes[member.ParentLevel.UniqueName];
                return true;
            }
            //check for Memeber Property info, attached to the Default Hierarchy e.g. we have Store dimension which has an attribute
            //called Date_of_when_Chanin_store_Opened_in_this... . We create a UniqueName field in Dimension which would be in the form
            //[Store].[Store_id_hierarchy].Properties(1). We will never find the ParentLevel field since no Level in ur model will match
            //the UniqueName of the member. The UniqueName of the member is ... [Store].[Store_id_hierarchy].[Store_name].&[2]
            if (FieldNameIndexes.ContainsKey(member.UniqueName))
            {
                index = FieldNameIndexes[member.UniqueName];
                return true;
            }
            index = -1;
            return false;
        }

        private void AddLevelIndex(CubeMemberInfo field, Microsoft.AnalysisServices.AdomdClient.Tuple tuple)
        {
            for (int i = 0; i < tuple.Members.Count; i++)
            {
                var member = tuple.Members[i];
                // Matches on hierarchy, so the first tuple member from the field's hierarchy wins,
                // even when several levels share it.
                if (field.MemberType != MemberType.Measure &&
                    field.Parent.Name == member.ParentLevel.ParentHierarchy.UniqueName)
                {
                    FieldMemberIndexes.Add(field, i);
                    return;
                }
            }
        }

        private void AddMeasureIndex(CubeMemberInfo field, TupleCollection measureTuples)
        {
            for (int i = 0; i < measureTuples.Count; i++)
            {
                // Matches on UniqueName here, as GetMeasureTupleIndex does.
                if (measureTuples[i].Members[0].UniqueName == field.Name)
                {
                    FieldMemberIndexes.Add(field, i);
                    return;
                }
            }
        }

        // Sorts all the CubeMemberInfo objects that are Dimensions or Measures in the 
        // specified list by their Parent.UniqueName (hierarchy) and LevelNumber.
        private void SortFields(List<CubeMemberInfo> fields)
        {
            SortedFields.AddRange(fields);
            SortedFields.Sort((field1, field2) =>
            {
                int results;

                if (field1.MemberType == MemberType.Measure &&
                    field2.MemberType != MemberType.Measure)
                {
                    results = 1;
                }
                else if (field1.MemberType != MemberType.Measure &&
                         field2.MemberType == MemberType.Measure)
                {
                    results = -1;
                }
                else if (field1.MemberType == MemberType.Measure &&
                         field2.MemberType == MemberType.Measure)
                {
                    // Measures compare equal to one another, and List.Sort is unstable, so their
                    // relative order is not kept.
                    results = 0;
                }
                else
                {
                    var levelField1 = field1 as CubeLevelInfo;
                    var levelField2 = field2 as CubeLevelInfo;

                    // Same hierarchy sorts by LevelNumber; otherwise by the level's own Name,
                    // which does not keep levels of one hierarchy together unless those names sort
                    // together.
                    if (field1.Parent.Name == field2.Parent.Name)
                        results = levelField1.LevelNumber.CompareTo(levelField2.LevelNumber);
                    else
                        results = levelField1.Name.CompareTo(levelField2.Name);
                }
                return results;
            });
        }

        // Groups the fields from the SortedFields collection 
        // (already sorted by CubeMemberResultCollectiion) into 
        // groups by hierarchy -- ex. Product (sub_cat, cat_name)
        private void HierarchizeFields()
        {
            // Throws on an empty field list; with only measures, the loop stops at once and a
            // group is added under the first measure's parent.
            var lastHierarchy = SortedFields[0].Parent;
            var lastHierarchyFields = new List<CubeMemberInfo>();
            foreach (var field in SortedFields)
            {
                if (field.MemberType == MemberType.Measure)
                    break;

                var hierarchy = field.Parent;
                // Reference comparison: parents that are equal by Name but are separate objects
                // start new groups, and Add then throws on the repeated key.
                if (hierarchy != lastHierarchy)
                {
                    FieldsByHierarchy.Add(lastHierarchy.Name, lastHierarchyFields);
                    lastHierarchy = hierarchy;
                    lastHierarchyFields = new List<CubeMemberInfo> { field };
                }
                else
                {
                    lastHierarchyFields.Add(field);
                }
            }
            FieldsByHierarchy.Add(lastHierarchy.Name, lastHierarchyFields);
        }

        // Locates and returns the correct index of the the tuple in TupleCollection of measure
        // tuples that corresponds to the specified CubeSortInfo.
        private int GetMeasureTupleIndex(CubeSortInfo sortField, TupleCollection measureTuples)
        {
            int index = -1;
            for (int i = 0; i < measureTuples.Count; i++)
            {
                if (measureTuples[i].Members[0].UniqueName == sortField.Field.Name)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
    }
}
