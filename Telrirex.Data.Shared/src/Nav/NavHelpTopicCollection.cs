using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using GartaDex;


namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Represents a collection of NAV help topics.
	/// </summary>
	[DataContract]
	internal class NavHelpTopicCollection : ICloneable, IExtensibleDataObject
	{
		internal const string HelpRootElement = "NavHelp";
		private const string HelpTopicElement = "HelpTopic";
		private const string ContextIDAttribute = "ContextID";
		
		[DataMember]
		private Dictionary<string, NavHelpTopic> myTopics;

		/// <summary>
		/// Created on first use because deserialization can leave the backing dictionary null.
		/// </summary>
		private Dictionary<string, NavHelpTopic> Topics
		{
			get
			{
				if (myTopics == null)
				{
					myTopics = new Dictionary<string, NavHelpTopic>();
				}
				return myTopics;
			}
		}

		/// <summary>
		/// Gets a topic by it's table number.
		/// </summary>
		/// <param name="table">The table object number.</param>
		/// <returns>If the topic is not found, returns null.</returns>
		public NavHelpTopic this[int table]
		{
			get
			{
				// Table topics use keys like "T_18"; a field topic on that table is "T_18_2".
				string key = "T_" + table.ToString();
				NavHelpTopic topic;
				if (!Topics.TryGetValue(key, out topic))
				{
					return null;
				}
				else
				{
					return topic;
				}
			}
		}

		/// <summary>
		/// Gets a topic by it's table and field numbers.
		/// </summary>
		/// <param name="table">The table object number.</param>
		/// <param name="field">The table field number.</param>
		/// <returns>If the topic is not found, returns null.</returns>
		public NavHelpTopic this[int table, int field]
		{
			get
			{
				string key = "T_" + table.ToString() + "_" + field.ToString();
				NavHelpTopic topic;
				if (!Topics.TryGetValue(key, out topic))
				{
					return null;
				}
				else
				{
					return topic;
				}
			}
		}

		/// <summary>
		/// Gets the topics count in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return Topics.Count;
			}
		}

		/// <summary>
		/// Gets the help directory of the collection.
		/// </summary>
		[DataMember]
		public string Directory
		{
			get;
			private set;
		}

		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Instantiates a NavHelpTopicCollection for help topics from the received directory.
		/// </summary>
		/// <param name="directory">The directory to load the configuration from.</param>
		public NavHelpTopicCollection(string directory)
		{
			Directory = directory ?? throw new ArgumentNullException("directory");
		}

		/// <summary>
		/// Instantiates a new empty instance of the NavHelpTopicCollection class.
		/// </summary>
		public NavHelpTopicCollection()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Adds a help topic to the collection.
		/// </summary>
		/// <param name="contextId">The help topic context id of the topic. Topics with an already known context id are ignored.</param>
		/// <param name="topic">The help topic to be added.</param>
		public void Add(string contextId, NavHelpTopic topic)
		{
			// Only context ids starting with "T_" are kept, so non-table topics are dropped; the
			// first topic for an id wins.
			if (contextId.StartsWith("T_") && !Topics.ContainsKey(contextId))
			{
				Topics.Add(contextId, topic);
			}
		}

		/// <summary>
		/// Loads the received XML in the collection of help topics.
		/// </summary>
		/// <param name="element">The element containing the XML to be loaded.</param>
		public void LoadXml(XmlElement element)
		{
			if (element != null)
			{
				foreach (XmlElement helpTopic in element.GetElementsByTagName(HelpTopicElement))
				{
					NavHelpTopic navHelp = new NavHelpTopic();
					// Topics without a ContextID attribute are skipped. Unlike Add, this does not
					// check the "T_" prefix; the first topic for an id wins.
					string contextId = helpTopic.GetAttribute(ContextIDAttribute);
					if (!string.IsNullOrEmpty(contextId) && !Topics.ContainsKey(contextId))
					{
						navHelp.LoadXml(helpTopic);
						Topics.Add(contextId, navHelp);
					}
				}
			}
		}

		/// <summary>
		/// Writes all the NavHelpTopic in the collection to the provided XmlWriter.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the collection details.</param>
		public void WriteXml(XmlWriter writer)
		{
			// An empty collection writes nothing, and the Directory value is never written to XML.
			if (Topics.Count > 0)
			{
				writer.WriteStartElement(HelpRootElement);
				foreach (string contextId in Topics.Keys)
				{
					writer.WriteStartElement(HelpTopicElement);
					writer.WriteAttributeString(ContextIDAttribute, contextId);
					Topics[contextId].WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Checks if the collection is equal to the provided object.
		/// </summary>
		/// <param name="obj">The object to check with.</param>
		/// <returns>True if the collection of help topics are the same, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			NavHelpTopicCollection compareTo = (NavHelpTopicCollection)obj;
			if (Directory != compareTo.Directory)
			{
				return false;
			}
			if (Count != compareTo.Count)
			{
				return false;
			}
			// Topics are matched by value only, so two collections with the same topics under
			// different ids compare as equal.
			foreach (NavHelpTopic navHelp in Topics.Values)
			{
				if (!compareTo.Topics.ContainsValue(navHelp))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Calculates the current object's hash code.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			int result = 0;
			foreach (NavHelpTopic navHelp in Topics.Values)
			{
				result = result ^ navHelp.GetHashCode();
			}
			// Null and empty Directory both hash to 0, while Equals still tells them apart.
			result = result ^ (string.IsNullOrEmpty(Directory) ? 0 : Directory.GetHashCode());
			return result;
		}

		#region ICloneable Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			NavHelpTopicCollection collection = new NavHelpTopicCollection(Directory);
			foreach (KeyValuePair<string, NavHelpTopic> keyValuePair in Topics)
			{
				// Topics are shared, not cloned, so changing a topic in the copy changes it in the
				// original too.
				collection.Add(keyValuePair.Key, keyValuePair.Value);
			}
			return collection;
		}

		#endregion
	}

	/// <summary>
	/// Represents a NAV help topic.
	/// </summary>
	internal class NavHelpTopic : ICloneable
	{
		private const string MasterFileElement = "MasterFile";
		private const string HelpFileElement = "HelpFile";
		private const string TopicFileElement = "TopicFile";
		private const string WindowElement = "Window";
		private const string DefaultWindow = "$global_Hide";

		private string myWindowVal;

		/// <summary>
		/// Gets the master help file.
		/// </summary>
		public string MasterFile
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the help file this topic resides in. Can be the master file for whole help or a file for part of the help.
		/// </summary>
		public string HelpFile
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the help topic in the HelpFile.
		/// </summary>
		public string TopicFile
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the window value of the NAV window object.
		/// </summary>
		public string WindowVal
		{
			get
			{
				// Null or empty falls back to the default window, so an empty Window element in
				// XML reads back as the default.
				if (!string.IsNullOrEmpty(myWindowVal))
				{
					return myWindowVal;
				}
				else
				{
					return DefaultWindow;
				}
			}
			set
			{
				myWindowVal = value;
			}
		}

		/// <summary>
		/// Gets whether both the master file and the help file are set.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(MasterFile) && !string.IsNullOrEmpty(HelpFile);
			}
		}

		/// <summary>
		/// Loads the received XML into the NAV help topic.
		/// </summary>
		/// <param name="element">The element containing the XML.</param>
		public void LoadXml(XmlElement element)
		{
			// Only the first matching descendant of each kind is used; missing elements leave the
			// current value untouched.
			if (element.GetElementsByTagName(MasterFileElement).Count > 0)
			{
				MasterFile = element.GetElementsByTagName(MasterFileElement)[0].InnerText;
			}
			if (element.GetElementsByTagName(HelpFileElement).Count > 0)
			{
				HelpFile = element.GetElementsByTagName(HelpFileElement)[0].InnerText;
			}
			if (element.GetElementsByTagName(TopicFileElement).Count > 0)
			{
				TopicFile = element.GetElementsByTagName(TopicFileElement)[0].InnerText;
			}
			if (element.GetElementsByTagName(WindowElement).Count > 0)
			{
				WindowVal = element.GetElementsByTagName(WindowElement)[0].InnerText;
			}
		}

		/// <summary>
		/// Writes the topic details to an Xml file.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the topic details.</param>
		public void WriteXml(XmlWriter writer)
		{
			// Null values are written as empty elements, which read back as empty strings rather
			// than null.
			writer.WriteElementString(MasterFileElement, MasterFile);
			writer.WriteElementString(HelpFileElement, HelpFile);
			writer.WriteElementString(TopicFileElement, TopicFile);
			writer.WriteElementString(WindowElement, WindowVal);
		}

		/// <summary>
		/// Checks if the two objects are equal.
		/// </summary>
		/// <param name="obj">The object to check with.</param>
		/// <returns>True if the object are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			NavHelpTopic compareTo = (NavHelpTopic)obj;
			if (HelpFile != compareTo.HelpFile)
			{
				return false;
			}
			if (MasterFile != compareTo.MasterFile)
			{
				return false;
			}
			if (TopicFile != compareTo.TopicFile)
			{
				return false;
			}
			if (WindowVal != compareTo.WindowVal)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Calculates the current object's hash code.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			int ret = 0;

			// Null and empty strings both hash to 0, while Equals tells them apart.
			ret = 0 ^ (string.IsNullOrEmpty(HelpFile) ? 0 : HelpFile.GetHashCode()) ^ (string.IsNullOrEmpty(MasterFile) ? 0 : MasterFile.GetHashCode()) ^
				(string.IsNullOrEmpty(TopicFile) ? 0 : TopicFile.GetHashCode()) ^ (string.IsNullOrEmpty(WindowVal) ? 0 : WindowVal.GetHashCode());

			return ret;
		}

		#region ICloneable Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			return new NavHelpTopic { HelpFile = HelpFile, MasterFile = MasterFile, TopicFile = TopicFile, WindowVal = WindowVal };
		}
		#endregion
	}
}
