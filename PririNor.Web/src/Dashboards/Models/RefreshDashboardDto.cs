/*
 * Carries a dashboard refresh request: data source, cube, the visuals as JSON strings, a numeric
 * refresh type and the id of the visual that triggered the refresh. After deserialization, the
 * base class parses each visual string into a VisualBase in the internal Visuals list.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared.Models;
using PririNor.Web.Areas.Dashboards.Helpers;

namespace PririNor.Web.Areas.Dashboards.Models
{
    [DataContract(Name = "RefreshDashboardDto", Namespace = "http://BelroTia/TelrirexMobileService/Schemas/2015/3")]
    [Obfuscation(Exclude = true)]
    public class RefreshDashboardDto : DashboardClientControllerDtoBase
    {
        #region Json Data properties
        [DataMember(Name = "dataSourceId")]
        public long DataSourceId { get; set; }

        [DataMember(Name = "cube")]
        public string Cube { get; set; }

        [DataMember(Name = "visuals")]
        public List<string> SerializedVisuals { get; set; }

        [DataMember(Name = "refreshType")]
        public int RefreshType { get; set; }

        [DataMember(Name="triggeringVisualId")]
        public string TriggeringVisualId { get; set; }
        #endregion
        #region Deserialzed properties
        /// <summary>
        /// Source must match a public property name exactly, or OnDeserialized throws
        /// InvalidOperationException. Each string is parsed as VisualBase, the list's generic
        /// argument.
        /// </summary>
        [InternalDataMember("SerializedVisuals", IsCollection = true)]
        internal List<VisualBase> Visuals { get; set; } 
        #endregion
    }
}
