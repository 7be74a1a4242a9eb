/*
 * Describes a connector type: its name and settings Type, source, target, reporting, filter and
 * test-connection capability checks, and a query validator.
 */
using System;

using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IConnectorType
    {
        string Name { get; }

        bool CanTestConnection();

        Type GetSettingsType();

        bool IsFilterSupported();

        bool IsReporting();

        bool IsSource();

        bool IsSupported();

        bool IsTarget();

        IQueryValidator GetValidator();
    }
}
