/*
 * Keeps localized strings in insertion order for enumeration and in a TagComparer-keyed Hashtable
 * for case-insensitive membership tests.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GartaDex
{
    public class LocalizedStringCollection : IEnumerable<LocalizedString>
    {
        Hashtable myTagHashtable;
        List<LocalizedString> myTagList;

        Hashtable TagHashtable => myTagHashtable ?? (myTagHashtable = new Hashtable(new TagComparer()));

        List<LocalizedString> TagList => myTagList ?? (myTagList = new List<LocalizedString>());

        public void Add(CultureInfo culture, string value)
        {
            var newTag = new LocalizedString(culture, value);
            TagList.Add(newTag);
            // Hashtable.Add throws ArgumentException when an equal tag is already present, for
            // example the same culture with "Red" after "RED".
            TagHashtable.Add(newTag, newTag);
        }

        public bool Contains(string value)
        {
            // TagComparer hashes the plain string in upper case, as LocalizedString does, and then
            // compares it with each candidate's Equals using that tag's culture.
            return TagHashtable.ContainsKey(value);
        }

        public IEnumerator<LocalizedString> GetEnumerator()
        {
            return TagList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
