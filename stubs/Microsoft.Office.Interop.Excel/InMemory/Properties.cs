// Stand-in for Excel's custom sheet properties and Office's custom document properties (part of the
// Excel interop stand-in): named values kept with the in-memory sheet or workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal class PropertyClass : CustomProperty, DocumentProperty
    {
        private readonly List<PropertyClass> myOwner;

        public PropertyClass(List<PropertyClass> owner, string name, object value)
        {
            myOwner = owner;
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        public void Delete()
        {
            myOwner.Remove(this);
        }
    }

    internal class PropertiesClass : CustomProperties, DocumentProperties
    {
        public List<PropertyClass> List { get; } = new List<PropertyClass>();

        public int Count => List.Count;

        public DocumentProperty this[object Index] => Index is string name
            ? List.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw A1.Error("Invalid procedure call or argument")
            : List[Convert.ToInt32(Index) - 1];

        public CustomProperty Add(string Name, object Value)
        {
            var property = new PropertyClass(List, Name, Value);
            List.Add(property);
            return property;
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (List.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw A1.Error("Invalid procedure call or argument");
            }
            return (DocumentProperty)Add(Name, Value);
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }
}
