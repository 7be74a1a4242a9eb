/*
 * Carries a request for the values of one hierarchy level in a cube of a given data source, with
 * lowercase JSON keys set by DataMember names. It declares no InternalDataMember properties, so
 * the base OnDeserialized step has nothing to convert.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace PririNor.Web.Areas.Dashboards.Models
{
    [DataContract(Name = "GetDateUserHierarchyCubeLevelValuesDto", Namespace = "http://BelroTia/TelrirexMobileService/Schemas/2015/3")]
    [Obfuscation(Exclude = true)]
    public class GetDateUserHierarchyCubeLevelValuesDto : DashboardClientControllerDtoBase
    {
        [DataMember(Name = "dataSourceId")]
        public long DataSourceId { get; set; }

        [DataMember(Name = "cube")]
        public string Cube { get; set; }

        [DataMember(Name = "hierarchy")]
        public string Hierarchy { get; set; }

        [DataMember(Name = "level")]
        public string Level { get; set; }
    }
}
