using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AnalysisServices.AdomdClient;
using MemberType = Telrirex.Services.Shared.Models.MemberType;
using MemberNumberFormat = Telrirex.Services.Shared.Models.MemberNumberFormat;
using HierarchyType = Telrirex.Services.Shared.Models.HierarchyType;


namespace Telrirex.Data.Cubes
{
    // Contains the unique information based on the level, which is really just a Key Label dictionary.
    internal class CubeLevelInfo : CubeMemberInfo
    {
        /// <summary>
        /// Keys are unique names mapped to captions; keys are unique, but one caption may map to
        /// several keys in myLabelKeys.
        /// </summary>
        private System.Collections.Generic.SortedList<string, string> myKeyLabels;
        private System.Collections.Generic.SortedList<string, List<string>> myLabelKeys;
        private List<Microsoft.AnalysisServices.AdomdClient.Member> myMembers;
        /// <summary>
        /// Members and the key/label maps use separate locks because KeyLabels loading reads
        /// Members, which takes MembersLock while LoadMembersLock is held.
        /// </summary>
        private Object MembersLock { get; } = new Object();
        private Object LoadMembersLock { get; } = new Object();

        // Delegate for the LevelRecordRequested event.
        public event EventHandler<ItemsRequestedEventArgs<List<Microsoft.AnalysisServices.AdomdClient.Member>>> LevelMembersRequested;

        // Enumerates all key-label pairs (unique member name => caption).
        public IEnumerable<KeyValuePair<string, string>> Values
        {
            get { return KeyLabels; }
        }

        // Gets the level number.
        public int LevelNumber { get; private set; }

        // The name of the cube containing the level.
        public string CubeName { get; private set; }

        // All the members for this level
        public IEnumerable<Microsoft.AnalysisServices.AdomdClient.Member> Members
        {
            get
            {
                // Double-checked lazy load: the event is raised at most once, unless the handler
                // leaves Items null, in which case it is raised again on the next access.
                if (myMembers == null)
                {
                    lock (MembersLock)
                    {
                        if (myMembers == null)
                        {
                            var args = new ItemsRequestedEventArgs<List<Microsoft.AnalysisServices.AdomdClient.Member>>();
                            OnLevelMembersRequested(args);
                            // With no handler subscribed Items stays at its default, and
                            // LoadLevelMembers would then enumerate that.
                            myMembers = args.Items;
                        }
                    }
                }
                return myMembers;
            }
        }

        // Gets the underlying KeyLabel dictionary, creating it if necessary.
        private System.Collections.Generic.SortedList<string, string> KeyLabels
        {
            get
            {
                if (myKeyLabels == null)
                {
                    lock (LoadMembersLock)
                    {
                        if (myKeyLabels == null)
                            LoadLevelMembers();
                    }
                }
                return myKeyLabels;
            }
        }

        // Gets the underlying LabelKeys dictionary, creating it if necessary.
        private System.Collections.Generic.SortedList<string, List<string>> LabelKeys
        {
            get
            {
                if (myLabelKeys == null)
                {
                    lock (LoadMembersLock)
                    {
                        if (myLabelKeys == null)
                            LoadLevelMembers();
                    }
                }
                return myLabelKeys;
            }
        }

        // Initializes a new instance of CubeLevelInfo.
        public CubeLevelInfo(string uniqueName, string name, string caption, int fieldType, CubeMemberInfo parent, string cubeName, int levelNumber = 0)
            : base(uniqueName, name, caption, fieldType, MemberType.Level, HierarchyType.Attribute, parent)
        {
            CubeName = cubeName;
            LevelNumber = levelNumber;
        }

        // Determines the valueType (key, label, or unknown) of the value. Also, determines if the value is already
        // qualified. Qualified means that the value has brackets around the key or label, which is qualified by
        // the level.
        public CubeValueType GetValueType(string value, out bool isQualified)
        {
            string qualifiedValue;
            if (IsKey(value, out qualifiedValue))
            {
                // isQualified is true only when the raw value itself was a key, not when
                // qualifying it made it match.
                isQualified = qualifiedValue == value;
                return CubeValueType.Key;
            }
            else if (IsLabel(value, out isQualified))
            {
                return CubeValueType.Label;
            }
            else
            {
                return CubeValueType.Unknown;
            }
        }


        // Return all the keys from CubeLevel that do not belong to excludeValues. Can be a Label or Key value. returns all possible keys for the label.
        public IEnumerable<string> GetKeys(IEnumerable<string> excludeValues)
        {
            SortedList<string, string> excludeKeys = GetKeysToExclude(excludeValues);

            // Keys come out in the culture-insensitive-case sort order of KeyLabels.
            return KeyLabels.Where(value => !excludeKeys.ContainsKey(value.Key)).Select(value => value.Key);
        }

        // Returns all keys from CubeLevel. Optionally qualifies keys. 
        public IEnumerable<string> GetKeys(string value)
        {
            string qualifiedValue;
            if (IsKey(value, out qualifiedValue))
            {
                return new string[] { qualifiedValue };
            }
            else
            {
                string[] keys;
                // This overload resolves bare or qualified labels through TryGetLabel; an unknown
                // value gives an empty array, not null.
                if (IsLabel(value, out keys))
                {
                    return keys;
                }
                else
                {
                    return Array.Empty<string>();
                }
            }
        }

        // Raises the KeyRecordRequested event and passes up the supplied ItemRequestedEventArgs.
        protected virtual void OnLevelMembersRequested(ItemsRequestedEventArgs<List<Microsoft.AnalysisServices.AdomdClient.Member>> e)
        {
            LevelMembersRequested?.Invoke(this, e);
        }

        // Loads the list of all Keys and Labels from the metadata into the KeyLabel and LabelKey dictionaries that are
        // used for masking. This is encapsulated so that it is only done when these dictionaries are accessed and not
        // in the constructor.
        private void LoadLevelMembers()
        {
            // Both maps ignore case with the current culture, so 'abc' and 'ABC' collide; a
            // duplicate UniqueName makes Add throw.
            var keyLabels = new System.Collections.Generic.SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
            var labelKeys = new System.Collections.Generic.SortedList<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);
            foreach (Microsoft.AnalysisServices.AdomdClient.Member member in Members)
            {
                keyLabels.Add(member.UniqueName, member.Caption);
                if (!labelKeys.ContainsKey(member.Caption))
                {
                    labelKeys.Add(member.Caption, new List<string> { member.UniqueName });
                }
                else
                {
                    labelKeys[member.Caption].Add(member.UniqueName);
                }
            }
            // Both fields are assigned only after a full build, so a reader outside the lock never
            // sees a half-filled map.
            myKeyLabels = keyLabels;
            myLabelKeys = labelKeys;
        }

        // Determines if the value is a key (unique ID). The qualified value will be output in the qualifiedValue parameter.
        // The qualifiedValue will be turned into the unique key for this level, assuming it is one. In some situation with
        // cubes, you may have to specify a value like '[Customer].&[1234]'. This method basically figures out whether the
        // value specified is a key or not and also builds the qualifiedValue parameter, which will be used by the server
        // query.
        private bool IsKey(string value, out string qualifiedValue)
        {
            qualifiedValue = value;
            // Tries the value as given first, then in '[Parent].&[value]' form, e.g. '865' is
            // checked as '[Customer].&[865]'.
            if (KeyLabels.ContainsKey(value))
            {
                return true;
            }
            else
            {
                qualifiedValue = QualifyKey(value);
                return KeyLabels.ContainsKey(qualifiedValue);
            }
        }

        // Determines if the value is a label. If it is a possible label value then isQualified will be true.
        // Further validation using TryGetLabel may take place to set isQualified.
        // If valid label then this returned from this method.
        private bool IsLabel(string value, out bool isQualified)
        {
            isQualified = false;
            if (LabelKeys.ContainsKey(value))
            {
                return true;
            }
            else if (TryGetLabel(value, out string label) && LabelKeys.ContainsKey(label))
            {
                isQualified = true;
                return true;
            }
            return false;
        }

        // All the possible keys for a label
        private bool IsLabel(string value, out string[] keys)
        {
            keys = null;
            if (TryGetLabel(value, out string label) && LabelKeys.ContainsKey(label))
            {
                keys = LabelKeys[label].ToArray();
                return true;
            }
            return false;
        }

        // Removes the parent containing the level name from the string if it exists, assigning the result to the 
        // label variable and returning a boolean indicating whether the label was successfully found.
        private bool TryGetLabel(string value, out string label)
        {
            label = value;
            if (LabelKeys.ContainsKey(value))
            {
                return true;
            }
            else if (value.StartsWith(this.Parent.Name, StringComparison.Ordinal))
            {
                // E.g. '[Customer].[ABC]' with parent '[Customer]' leaves '.[ABC' after TrimEnd,
                // and Substring(2) then gives 'ABC'; for '.&[ABC' Substring(3) likewise gives 'ABC'.
                label = value.Substring(this.Parent.Name.Length, value.Length - this.Parent.Name.Length).TrimEnd(']');
                if (label.Length > 2)
                {
                    label = label.Substring(label.StartsWith(".&[", StringComparison.Ordinal) ? 3 : 2);
                    return true;
                }
            }
            return false;
        }

        // Makes a string that references a level (e.g. '865' becomes '[Customer].&[865]').
        private string QualifyKey(string key)
        {
            return string.Format("{0}.&[{1}]", Parent.Name, key);
        }

        // Matches the passed in values to Keys. Matches labels to all possible keys.
        // Returns all values in KeyLabels and Labels from LabelKeys that match the given parameter values.
        private SortedList<string, string> GetKeysToExclude(IEnumerable<string> excludeValues)
        {
            // Uses the default comparer, so its lookups are case-sensitive, unlike KeyLabels,
            // whose keys are what get added here.
            var excludeKeys = new SortedList<string, string>();
            // Excluded values can only be keys or labels.
            foreach (string value in excludeValues)
            {
                // Exact match key
                if (KeyLabels.ContainsKey(value) && !excludeKeys.ContainsKey(value))
                {
                    excludeKeys.Add(value, value);
                }

                if (LabelKeys.ContainsKey(value))
                {
                    // list of exact match keys for a label
                    foreach (string labelKey in LabelKeys[value])
                    {
                        if (!excludeKeys.ContainsKey(labelKey))
                        {
                            excludeKeys.Add(labelKey, labelKey);
                        }
                    }
                }

                // Label match qualified key
                string qualifiedKey = QualifyKey(value);
                if (KeyLabels.ContainsKey(qualifiedKey) && !excludeKeys.ContainsKey(qualifiedKey))
                {
                    excludeKeys.Add(qualifiedKey, qualifiedKey);
                }

                // label that is in CubeLevel.LabelKeys but was given as a fully qualified name
                // e.g. [Cube].[Level].&[Label]
                string fqLabel = string.Empty;
                if (TryGetLabel(value, out fqLabel) && LabelKeys.ContainsKey(fqLabel))
                {
                    // list of exact match keys for a label
                    foreach (string labelKey in LabelKeys[fqLabel])
                    {
                        if (!excludeKeys.ContainsKey(labelKey))
                        {
                            excludeKeys.Add(labelKey, labelKey);
                        }
                    }
                }
            }
            return excludeKeys;
        }
    }
}
