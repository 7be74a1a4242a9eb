namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    using JetBrains.Annotations;
    using Core.Connectors;
    using Core.Configuration;

    /// <summary>
    /// Interface for implementing a <see cref="IReporting" /> factory based on data source configuration.
    /// </summary>
    public interface IReportingFactory
    {
        /// <summary>
        /// Try to create an instance of <see cref="IReporting" /> based on the provided configuration.
        /// </summary>
        /// <param name="reporting">
        /// When successful this parameter will contain an instance of <see cref="IReporting" />.
        /// </param>
        /// <returns>True when successful. Otherwise false.</returns>
        bool TryCreateReporting([NotNull] SettingsBase settings, [CanBeNull] out IReporting reporting);
    }
}
