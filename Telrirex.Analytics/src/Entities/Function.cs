/*
 * Row describing function use within a run, linked by RunId. It holds call and result counts
 * together with the primary table and the data-source type code.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class Function
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public string What { get; set; }
        public byte DataSourceType { get; set; }
        public string PrimaryTable { get; set; }
        public int FunctionCount { get; set; }
        public int TotalResultCount { get; set; }
        public int MaxResultCount { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid RunId { get; set; }
	    public string EventVersion { get; set; }
    }
}
