namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    using SelviZa.Stelvio.Core.Connectors;
    using SelviZa.Stelvio.Core.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IReportingFactory" /> that creates <see cref="IReporting" /> by composing multiple <see cref="IConnectorFactory" />.
    /// </summary>
    public class ComposedReportingFactory : IReportingFactory
    {
        /// <summary>
        /// Instantiate a new instance of <see cref="ComposedReportingFactory" />.
        /// </summary>
        /// <param name="factories">The collection of <see cref="IConnectorFactory" />.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="factories" /> is null.
        /// </exception>
        public ComposedReportingFactory([NotNull] IEnumerable<IConnectorFactory> factories)
        {
            if (factories == null)
            {
                throw new ArgumentNullException(nameof(factories));
            }

            // The factories are copied once, so later changes to the source sequence have no
            // effect and the order they were given in is kept for matching.
            _factories = factories.ToList();
        }

        /// <inheritdoc />
        public bool TryCreateReporting(SettingsBase settings, out IReporting reporting)
        {
            // Only the first factory whose IsMatch accepts the settings is used, so when several
            // match, the earlier one in the list wins.
            var factory = _factories.FirstOrDefault(item => item.IsMatch(settings));
            if (factory != null)
            {
                // Exceptions from Create are not caught, so a matching factory that fails makes
                // the whole call throw instead of returning false.
                var connector = factory.Create(settings);
                reporting     = connector.Reporting;
                return true;
            }

            reporting = null;
            return false;
        }

        private readonly List<IConnectorFactory> _factories;
    }
}
