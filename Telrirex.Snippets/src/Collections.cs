/*
 * Defines three routed UI commands bound to F2, Ctrl+N and Ctrl+F, with captions taken from string
 * resources, plus an immutable option record with value equality. The record requires a title, a
 * value and a value name, while the lookup formula may be null. Equals and GetHashCode both use
 * all four fields, so equal records hash alike.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using GartaDex.Resources;

namespace Telrirex.Snippets {
    [Obfuscation(Exclude = true)]
    public static class Commands {

        /// <summary>
        /// The same resource caption serves as both the command's text and its name.
        /// </summary>
        public static readonly ICommand Rename = new RoutedUICommand(StringResources.RenameCaption, StringResources.RenameCaption, typeof(UIElement), new InputGestureCollection(new List<InputGesture> { new KeyGesture(Key.F2) }));
        public static readonly ICommand NewSnippet = new RoutedUICommand(StringResources.NewSnippetCaption, StringResources.NewSnippetCaption, typeof(UIElement), new InputGestureCollection(new List<InputGesture> { new KeyGesture(Key.N, ModifierKeys.Control) }));
        public static readonly ICommand NewFolder = new RoutedUICommand(StringResources.NewFolderCaption, StringResources.NewFolderCaption, typeof(UIElement), new InputGestureCollection(new List<InputGesture> { new KeyGesture(Key.F, ModifierKeys.Control) }));

    }


    internal class OptionSnippet {
        public string Title { get; }
        public string Value { get; }
        public string LookupFormula { get; }
        public string ValueName { get; }

        /// <summary>
        /// Only lookupFormula may be null; a null in any other argument throws before the object
        /// exists.
        /// </summary>
        public OptionSnippet(string title, string value, string valueName, string lookupFormula = null) {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Value = value ?? throw new ArgumentNullException(nameof(value));
            ValueName = valueName ?? throw new ArgumentNullException(nameof(valueName));
            LookupFormula = lookupFormula;
        }
        
        public OptionSnippet Clone() {
            return new OptionSnippet(Title, Value, ValueName, LookupFormula);
        }

        public override bool Equals(Object obj) {
            // Comparing exact runtime types means an instance of a derived type never equals a
            // base instance, even when all fields match.
            if(obj == null || GetType() != obj.GetType()) {
                return false;
            }
            OptionSnippet other = (OptionSnippet)obj;
            if (Title != other.Title) { return false; }
            if (Value != other.Value) { return false; }
            if (ValueName != other.ValueName) { return false; }
            return LookupFormula == other.LookupFormula;
        }

        /// <summary>
        /// A null formula adds 0. The sum ignores field order, so swapping Title and Value gives
        /// the same hash, but Equals still tells them apart.
        /// </summary>
        public override Int32 GetHashCode() {
            return
                Title.GetHashCode() +
                Value.GetHashCode() +
                ValueName.GetHashCode() +
                (LookupFormula?.GetHashCode() ?? 0);
        }
    }
}
