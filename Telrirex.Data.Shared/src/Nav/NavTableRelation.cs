/*
 * Models a named relation to another table together with its field relations, and passes requests
 * for a related field outward. When the field relation collection raises LoadRelatedField, the
 * handler wraps the request in a LoadTableRelatedFieldEventArgs that carries this relation's Name.
 * It raises this relation's own LoadRelatedField and copies the answer back into the caller's
 * args. NavTableRelationCollection subscribes to that event, so a request travels from the field
 * relations up to the table relation collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using XmlUtility = GartaDex.XmlUtility;

namespace Telrirex.Data.Shared.Nav
{
    #region NavTableRelation Class

    [DebuggerDisplay("{Name}")]
    [DataContractAttribute]
    [Obfuscation(Exclude = true)]
    internal class NavTableRelation : IExtensibleDataObject
    {
        #region Class Constants

        private const string XmlTableRelationElement = "tableRelation";
        #endregion

        #region Class Properties and Initialization

        private const string XmlNameAttribute = "name";

        [DataMemberAttribute]
        public string Name { get; private set; }

        [DataMemberAttribute]
        public NavFieldRelationCollection FieldRelations { get; private set; }

        public ExtensionDataObject ExtensionData { get; set; }

        public NavTableRelation(string name) : this(name, null)
        {
        }

        /// <summary>
        /// An empty name throws with "name" as the message. The constructor subscribes to the
        /// collection it creates here. If FieldRelations is later replaced, the new collection has
        /// no such subscription.
        /// </summary>
        public NavTableRelation(string name, IEnumerable<NavFieldRelation> fields)
        {
            if (name == null)
            {
                throw new ArgumentNullException(XmlNameAttribute);
            }

            if (name == string.Empty)
            {
                throw new ArgumentException(XmlNameAttribute);
            }

            Name = name;

            FieldRelations = new NavFieldRelationCollection(fields);

            FieldRelations.LoadRelatedField += FieldRelations_LoadRelatedField;
        }

        #endregion

        #region Events

        public event EventHandler<LoadTableRelatedFieldEventArgs> LoadRelatedField;

        #endregion

        #region Class Methods

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var myInfo = (NavTableRelation)obj;

            return Name.Equals(myInfo.Name) && FieldRelations.Equals(myInfo.FieldRelations);
        }

        public override int GetHashCode()
        {
            return 0 ^ Name.GetHashCode() ^ FieldRelations.GetHashCode();
        }

        /// <summary>
        /// The object initializer replaces the FieldRelations collection that the constructor
        /// subscribed to. A relation loaded here therefore passes on no requests until
        /// HandleRelatedFieldLoad is called. The name read from the attribute still goes through
        /// the constructor's null and empty checks.
        /// </summary>
        public static NavTableRelation LoadXml(XmlElement element, string fieldName = "")
        {
            if (element == null || element.Name != XmlTableRelationElement)
            {
                return null;
            }

            // Field relations are read only from the first child element; further children are
            // ignored.
            var info = new NavTableRelation(XmlUtility.GetStringAttributeValue(element.Attributes[XmlNameAttribute]))
            {
                FieldRelations = NavFieldRelationCollection.LoadXml(element.SelectSingleNode("*") as XmlElement, fieldName)
            };

            return info;
        }

        /// <summary>
        /// Each call adds one more subscription, and the handler then runs once per subscription
        /// for each request.
        /// </summary>
        public void HandleRelatedFieldLoad()
        {
            FieldRelations.LoadRelatedField += FieldRelations_LoadRelatedField;
            FieldRelations.HandleRelatedFieldLoad();
        }

        /// <summary>
        /// Performs the same relay as the private handler. Its signature fits
        /// EventHandler&lt;LoadRelatedFieldEventArgs&gt;, so it can be subscribed directly to a
        /// field relation event.
        /// </summary>
        public void LoadRelatedFields(object sender, LoadRelatedFieldEventArgs eventArgs)
        {
            var e = new LoadTableRelatedFieldEventArgs(Name);
            OnLoadRelatedField(e);
            eventArgs.RelatedField = e.RelatedField;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartElement(XmlTableRelationElement);
            writer.WriteAttributeString(XmlNameAttribute, Name);
            FieldRelations.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region Helper Methods

        protected virtual void OnLoadRelatedField(LoadTableRelatedFieldEventArgs e)
        {
            LoadRelatedField?.Invoke(this, e);
        }

        /// <summary>
        /// With no subscriber, the new args keep RelatedField null. That null then overwrites
        /// whatever the caller's args held.
        /// </summary>
        private void FieldRelations_LoadRelatedField(object sender, LoadRelatedFieldEventArgs e)
        {
            var eventArgs = new LoadTableRelatedFieldEventArgs(Name);
            OnLoadRelatedField(eventArgs);
            e.RelatedField = eventArgs.RelatedField;
        }

        #endregion
    }

    #endregion

    #region LoadTableRelatedFieldEventArgs Class

    /// <summary>
    /// Carries the related table's name to the subscriber and the subscriber's RelatedField answer
    /// back. RelatedTable is fixed at construction.
    /// </summary>
    internal class LoadTableRelatedFieldEventArgs : EventArgs
    {
        #region Initialization

        public LoadTableRelatedFieldEventArgs(string relatedTable) : this()
        {
            RelatedTable = relatedTable;
        }

        private LoadTableRelatedFieldEventArgs()
        {
        }

        #endregion

        #region Class Properties

        public string RelatedTable { get; private set; }

        public string RelatedField { get; set; }

        #endregion
    }

    #endregion
}
