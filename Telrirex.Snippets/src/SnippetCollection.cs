using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using GartaDex;

namespace Telrirex.Snippets
{
    /// <summary>
    /// The snippets of one folder. Each snippet is the file "Name.snippet" in <see cref="Path"/>:
    /// adding a snippet writes its file, removing it deletes the file and renaming renames it.
    /// </summary>
    internal class SnippetCollection : Collection<Snippet>
    {
        private const string SnippetExtension = ".snippet";

        public SnippetCollection(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Gets the folder of the snippets.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Loads every snippet file of the folder. A file that does not load is passed to the
        /// callback and left out.
        /// </summary>
        public static SnippetCollection LoadXml(string path, Action<BelroTiaException> exceptionCallback)
        {
            SnippetCollection snippets = new SnippetCollection(path);
            foreach (string file in Directory.GetFiles(path, "*" + SnippetExtension))
            {
                try
                {
                    using (XmlTextReader reader = new XmlTextReader(file))
                    {
                        // Loaded files are listed without being written back.
                        snippets.Items.Add(Snippet.LoadXml(reader, System.IO.Path.GetFileNameWithoutExtension(file)));
                    }
                }
                catch (BelroTiaException e)
                {
                    exceptionCallback?.Invoke(e);
                }
            }
            return snippets;
        }

        /// <summary>
        /// Renames the snippet and its file.
        /// </summary>
        public void Rename(Snippet snippet, string name)
        {
            string oldPath = GetPath(snippet.Name);
            if (File.Exists(oldPath))
            {
                File.Move(oldPath, GetPath(name));
            }
            snippet.Name = name;
        }

        /// <summary>
        /// Gets the file of the snippet with the given name.
        /// </summary>
        public string GetPath(string name)
        {
            return System.IO.Path.Combine(Path, name) + SnippetExtension;
        }

        protected override void InsertItem(int index, Snippet item)
        {
            base.InsertItem(index, item);
            Save(item);
        }

        protected override void RemoveItem(int index)
        {
            string path = GetPath(this[index].Name);
            base.RemoveItem(index);
            // The file may already be gone (moved or deleted outside the list).
            File.Delete(path);
        }

        private void Save(Snippet snippet)
        {
            using (XmlTextWriter writer = new XmlTextWriter(GetPath(snippet.Name), System.Text.Encoding.Unicode) { Formatting = Formatting.Indented })
            {
                snippet.WriteXml(writer);
            }
        }
    }
}
