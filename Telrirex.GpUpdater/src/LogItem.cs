/*
 * Holds a tree of named log results and renders it as indented text. A node with no children
 * reports the result it was given, while a node with children derives its result from them each
 * time it is read. Text output starts at the root and recurses through the children, adding one
 * tab per level. SetResult and the constructors are the only places a node's own result and
 * message are set.
 */
namespace Telrirex.GpUpdater
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using System;

	internal class LogItem : INotifyPropertyChanged
    {
        #region Fields

        private const string LogSeparator = "; ";
        private LogItemResult myResult;

        #endregion

        #region Properties

        public string Name { get; private set; }

        /// <summary>
        /// The getter recomputes a parent's result on every read from the children's getters, so
        /// results pass upward through nested levels.
        /// </summary>
        public LogItemResult Result
        {
            get
            {
                if (this.LogItems.Count <= 0)
                {
                    return this.myResult;
                }
                bool hasWarning = false;
                bool hasNone = false;
                foreach (LogItem item in this.LogItems)
                {
                    // Any failing child ends the scan, so one failure anywhere below a node makes
                    // that node report Failure.
                    if (item.Result == LogItemResult.Failure)
                    {
                        return item.Result;
                    }
                    if (item.Result == LogItemResult.Warning)
                    {
                        hasWarning = true;
                    }
                    else if (item.Result == LogItemResult.None)
                    {
                        hasNone = true;
                    }
                }
                if (hasWarning)
                {
                    return LogItemResult.Warning;
                }
                // For example, children Success and None give Success, while children Success and
                // Success give Information, because no child was None.
                return hasNone ? LogItemResult.Success : LogItemResult.Information;
            }

            // The stored value is read only while the node has no children.
            set => this.myResult = value;


        }

  

        public string StatusMessage { get; set; }

        public IEnumerable<LogItem> Children => this.LogItems;

        private List<LogItem> LogItems { get; set; }

        #endregion

        #region Constructors

        public LogItem(string name, LogItemResult result, string statusMessage) : this(name)
        {
            this.StatusMessage = statusMessage;
            this.myResult = result;
        }

        public LogItem(string name, IEnumerable<LogItem> children) : this(name)
        {
            // The children are added once, here, into this node's own list.
            this.LogItems.AddRange(children);
        }

        public LogItem(string name)
        {
            this.LogItems = new List<LogItem>();
            this.Name = name;
            this.StatusMessage = string.Empty;
        }

        #endregion

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each line is tabs for the depth, then the uppercased result unless it is None, then the
        /// name, then the children's lines below it.
        /// </summary>
        public string ToLogEntry(int indentLevel = 0)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < indentLevel; i++)
            {
                sb.Append("\t");
            }
            if (this.Result != LogItemResult.None)
            {
                sb.Append(this.Result.ToString().ToUpper());
                sb.Append(": ");
            }
            sb.Append(this.Name);
            // Only leaves print their status message, joined to the name by the separator.
            if (!this.Children.Any())
            {
                sb.Append(LogSeparator);
                sb.Append(this.StatusMessage);
            }
            sb.Append(Environment.NewLine);
            LogItem[] childArray = this.Children.ToArray();
            for (int i = 0; i < this.Children.Count(); i++)
            {
                sb.Append(childArray[i].ToLogEntry(indentLevel + 1));
            }
            return sb.ToString();
        }

        /// <summary>
        /// On a node with children, the result set here is not reported, but the message is still
        /// stored.
        /// </summary>
        public void SetResult(LogItemResult result, string statusMessage)
        {
            this.Result = result;
            this.StatusMessage = statusMessage;
        }

        #endregion
    }
}
