/*
 * Wraps a TableInfo for display, passing its caption and name through and building a
 * last-processed tooltip once, on first read.
 */
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Framework.ViewModels
{
    [Obfuscation(Exclude = true)]
    class TableInfoViewModel : ViewModelBase
    {
        private TableInfo myTableInfo;
        private string myLastProcessedToolTip;

        public TableInfo TableInfo
        {
            get { return myTableInfo; }

            private set
            {
                if (myTableInfo != value)
                {
                    myTableInfo = value;
                    OnPropertyChanged(nameof(TableInfo));
                }
            }
        }

        public string Caption
        {
            get { return TableInfo.Caption; }
        }

        public string Name
        {
            get { return TableInfo.Name; }
        }

        public string LastProcessedToolTip
        {
            get
            {
                // The tooltip is built once and then cached; TableInfo is set only in the
                // constructor, so the cached text always matches it.
                if (myLastProcessedToolTip == null)
                {
                string lastProcessed = TableInfo.LastProcessed.ToString();
                // LastProcessed.ToString() is split at its first space only: the text before it
                // becomes the date and all the rest the time. For "D 10:15:00 AM", the time part
                // is "10:15:00 AM".
                int indexOfSpace = lastProcessed.IndexOf(' ');
                string date = lastProcessed.Substring(0, indexOfSpace);
                string time = lastProcessed.Substring(indexOfSpace + 1);
                myLastProcessedToolTip = string.Format(StringResources.LastProcessedOnToolTip, date, time);
                }

                return myLastProcessedToolTip;
            }
        }

        public TableInfoViewModel(TableInfo tableInfo)
        {
            TableInfo = tableInfo;
        }
    }
}
