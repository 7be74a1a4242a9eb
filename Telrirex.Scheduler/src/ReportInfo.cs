/*
 * Holds the settings of one scheduled report: input and output locations, output format and
 * layout, e-mail options, five option range/value pairs, the batch list source, the company, the
 * data source and the filters. Every string property except Company reads back empty instead of
 * null. The data source and the filters share a limit of ten: a set data source counts as one.
 * SetDataSource and AddFilter throw MaxFiltersExceededException when the total would pass ten.
 */
using System.Collections.Generic;

using TalbeTia.UI.ViewModels;
using Telrirex.Scheduler.ViewModels;

namespace Telrirex.Scheduler
{
    class ReportInfo
    {
        #region Properties and Fields

        /// <summary>
        /// This pattern repeats for the string properties below: a null field is replaced by
        /// string.Empty on first read and then stored.
        /// </summary>
        private string myBatchTemplateName;
        public string BatchTemplateName
        {
            get { return myBatchTemplateName ?? (myBatchTemplateName = string.Empty); }
            set { myBatchTemplateName = value; }
        }

        private string myInputFileName;
        public string InputFileName
        {
            get { return myInputFileName ?? (myInputFileName = string.Empty); }
            set { myInputFileName = value; }
        }

        private string myInputFolder;
        public string InputFolder
        {
            get { return myInputFolder ?? (myInputFolder = string.Empty); }
            set { myInputFolder = value; }
        }

        private string myOutputFolder;
        public string OutputFolder
        {
            get { return myOutputFolder ?? (myOutputFolder = string.Empty); }
            set { myOutputFolder = value; }
        }

        public bool IsRemoveHiddenElements { get; set; }
        public bool IsLoggingEnabled { get; set; }
        public EnumViewModel<OutputFileOrganization> OutputFileOrganizationType { get; set; }
        public OutputFormatViewModel OutputFormat { get; set; }

        public bool IsSendEmail { get; set; }
        public bool IsAttachedReportToEmail { get; set; }
        public bool IsUseSMTPForEmail { get; set; }

        private string myEmailRecipients;
        public string EmailRecipients
        {
            get { return myEmailRecipients ?? (myEmailRecipients = string.Empty); }
            set { myEmailRecipients = value; }
        }

        private string myEmailSubject;
        public string EmailSubject
        {
            get { return myEmailSubject ?? (myEmailSubject = string.Empty); }
            set { myEmailSubject = value; }
        }

        private string myEmailBody;
        public string EmailBody
        {
            get { return myEmailBody ?? (myEmailBody = string.Empty); }
            set { myEmailBody = value; }
        }

        private string myOptionRange1;
        public string OptionRange1
        {
            get { return myOptionRange1 ?? (myOptionRange1 = string.Empty); }
            set { myOptionRange1 = value; }
        }

        private string myOptionValue1;
        public string OptionValue1
        {
            get { return myOptionValue1 ?? (myOptionValue1 = string.Empty); }
            set { myOptionValue1 = value; }
        }

        private string myOptionRange2;
        public string OptionRange2
        {
            get { return myOptionRange2 ?? (myOptionRange2 = string.Empty); }
            set { myOptionRange2 = value; }
        }

        private string myOptionValue2;
        public string OptionValue2
        {
            get { return myOptionValue2 ?? (myOptionValue2 = string.Empty); }
            set { myOptionValue2 = value; }
        }

        private string myOptionRange3;
        public string OptionRange3
        {
            get { return myOptionRange3 ?? (myOptionRange3 = string.Empty); }
            set { myOptionRange3 = value; }
        }

        private string myOptionValue3;
        public string OptionValue3
        {
            get { return myOptionValue3 ?? (myOptionValue3 = string.Empty); }
            set { myOptionValue3 = value; }
        }

        private string myOptionRange4;
        public string OptionRange4
        {
            get { return myOptionRange4 ?? (myOptionRange4 = string.Empty); }
            set { myOptionRange4 = value; }
        }

        private string myOptionValue4;
        public string OptionValue4
        {
            get { return myOptionValue4 ?? (myOptionValue4 = string.Empty); }
            set { myOptionValue4 = value; }
        }

        private string myOptionRange5;
        public string OptionRange5
        {
            get { return myOptionRange5 ?? (myOptionRange5 = string.Empty); }
            set { myOptionRange5 = value; }
        }

        private string myOptionValue5;
        public string OptionValue5
        {
            get { return myOptionValue5 ?? (myOptionValue5 = string.Empty); }
            set { myOptionValue5 = value; }
        }

        private string myBatchListTable;
        public string BatchListTable
        {
            get { return myBatchListTable ?? (myBatchListTable = string.Empty); }
            set { myBatchListTable = value; }
        }

        private string myBatchListField;
        public string BatchListField
        {
            get { return myBatchListField ?? (myBatchListField = string.Empty); }
            set { myBatchListField = value; }
        }

        /// <summary>
        /// The only string property with no empty default, so it can read back null.
        /// </summary>
        public string Company { get; set; }

        private string myDataSourceName;
        /// <summary>
        /// The setter is private, so only SetDataSource changes it and the filter limit cannot be
        /// bypassed.
        /// </summary>
        public string DataSourceName
        {
            get { return myDataSourceName ?? (myDataSourceName = string.Empty); }
            private set { myDataSourceName = value; }
        }

        private string myTableId;
        public string TableId
        {
            get { return myTableId ?? (myTableId = string.Empty); }
            set { myTableId = value; }
        }

        private ReportFilterCollection myFilters;
        /// <summary>
        /// Created on first read and never replaced, so callers holding it see later changes.
        /// </summary>
        public ReportFilterCollection ReportFilters
        {
            get { return myFilters ?? (myFilters = new ReportFilterCollection()); }
        }

        public IEnumerable<ReportFilter> Filters
        {
            get { return ReportFilters; }
        }

        #endregion

        public ReportInfo() { }

        /// <summary>
        /// Clearing the data source (null or empty) never throws. Setting one checks whether it
        /// still fits beside the filters. With no current source, 9 filters pass (total 10) and 10
        /// filters throw. With a source already set, replacing it keeps the same total, so it
        /// throws only if that total is already above ten.
        /// </summary>
        public void SetDataSource(string dataSourceName)
        {
            // 9 when no source is counted yet, because setting one adds one to the total; 10 when
            // a source is already counted.
            int filterLimit = string.IsNullOrEmpty(DataSourceName) ? 9 : 10;
            if (!string.IsNullOrEmpty(dataSourceName) && GetFilterCount() > filterLimit)
            {
                throw new MaxFiltersExceededException();
            }

            DataSourceName = dataSourceName;
        }

        /// <summary>
        /// Adds the filter first, then checks the total. For example, a data source plus 9 filters
        /// makes 10; adding another makes 11, so that filter is removed by field and the exception
        /// is thrown.
        /// </summary>
        public void AddFilter(ReportFilter filter)
        {
            ReportFilters.Add(filter);

            if(GetFilterCount() > 10)
            {
                ReportFilters.Remove(filter.Field);
                throw new MaxFiltersExceededException();
            }
        }

        /// <summary>
        /// Counts the data source as one when it is set, plus every stored filter. For example, a
        /// data source and 3 filters give 4.
        /// </summary>
        private int GetFilterCount()
        {
            int filterCount = 0;

            if(!string.IsNullOrEmpty(DataSourceName))
            {
                filterCount++;
            }

            filterCount = filterCount + ReportFilters.Count;

            return filterCount;
        }
    }
}
