/*
 * Describes a connector as an identified, named unit that bundles its type, reporting access, data
 * source and data target, and returns its settings. ConnectorType is its only settable member.
 */
using SelviZa.Stelvio.Core.Connectors.Source;
using SelviZa.Stelvio.Core.Connectors.Target;
using SelviZa.Stelvio.Core.Replication;
using System.IO.Abstractions;
using System.Data.Common;
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IConnector
    {
        string Id { get; }

        string Name { get; }

        IConnectorType ConnectorType { get; set; }

        IReporting Reporting { get; }

        ISource Source { get; }

        ITarget Target { get; }

        SettingsBase GetSettings();
    }
}
