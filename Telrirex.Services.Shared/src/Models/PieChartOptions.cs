/*
 * Pie chart options add no settings of their own; every member comes from the inherited chart
 * options.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "PieChartOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class PieChartOptions : ChartOptions
    {}
}
