/*
 * Collects help topics from every *.hh XML file in one language folder into a single collection
 * keyed by ID. LoadHelpTopics checks the folder, creates the collection and hands each file to
 * ParseHelpFile, which adds to that shared collection. Each Event element becomes a topic. Its
 * Master, Slave and Topic texts fill MasterFile, HelpFile and TopicFile, and its Window text fills
 * WindowVal, with a default when Window is absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.Data.Nav
{
    internal class NavHelpFileParser
    {
        private const string EventElementName = "Event";
        private const string IdElementName = "ID";
        private const string MasterElementName = "Master";
        private const string SlaveElementName = "Slave";
        private const string TopicElementName = "Topic";
        private const string WindowElementName = "Window";
        private const string DefaultWindow = "$global_Hide";
        private const string HelpFileExtension = "*.hh";

        public static NavHelpTopicCollection LoadHelpTopics(string languagePath)
        {
            // A null, empty or missing folder yields null rather than an empty collection, so
            // callers must check for null.
            if (string.IsNullOrEmpty(languagePath) || !Directory.Exists(languagePath)) 
            {
                return null;
            }

            var topics = new NavHelpTopicCollection(languagePath);
            var languageDirectory = new DirectoryInfo(languagePath);
            // Only files in the folder itself that match *.hh are read, and all of them add to the
            // same collection, so their topics are merged.
            foreach (var helpFile in languageDirectory.GetFiles(HelpFileExtension)) 
            {
                ParseHelpFile(helpFile.FullName, topics);
            }

            return topics;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "0")]
        private static void ParseHelpFile(string fileName, NavHelpTopicCollection topics)
        {
            XmlDocument xDoc = new XmlDocument();            
            // With no resolver, external DTDs and entities that the file refers to are not
            // fetched.
            xDoc.XmlResolver = null;

            try
            {
                // The file is opened for reading with read sharing. An XmlException is swallowed
                // and parsing goes on with whatever xDoc holds, but I/O errors propagate.
                using (FileStream docStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    xDoc.Load(docStream);
                }
            }
            catch (XmlException)
            {
                // An exception may occur if the end users have access to 
                // the help file and modify it.
            }

            // GetElementsByTagName searches all descendants. Event elements anywhere in the
            // document count, and each lookup below takes the first matching descendant of that
            // event.
            foreach (XmlElement element in xDoc.GetElementsByTagName(EventElementName))
            {
                NavHelpTopic topic = new NavHelpTopic();
                if (element.GetElementsByTagName(MasterElementName).Count > 0) 
                {
                    topic.MasterFile = element.GetElementsByTagName(MasterElementName)[0].InnerText;
                }

                if (element.GetElementsByTagName(SlaveElementName).Count > 0) 
                {
                    topic.HelpFile = element.GetElementsByTagName(SlaveElementName)[0].InnerText;
                }

                if (element.GetElementsByTagName(TopicElementName).Count > 0) 
                {
                    topic.TopicFile = element.GetElementsByTagName(TopicElementName)[0].InnerText;
                }

                // An event with no Window element gets the default window value instead of staying
                // unset.
                topic.WindowVal = element.GetElementsByTagName(WindowElementName).Count > 0 ? element.GetElementsByTagName(WindowElementName)[0].InnerText : DefaultWindow;
                
                // Events without an ID element are built but never added, so they are dropped.
                if (element.GetElementsByTagName(IdElementName).Count > 0) 
                {
                    var id = element.GetElementsByTagName(IdElementName)[0].InnerText;
                    topics.Add(id, topic);
                }
            }
        }
    }
}
