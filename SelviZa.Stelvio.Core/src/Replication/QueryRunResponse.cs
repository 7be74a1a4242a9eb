namespace SelviZa.Stelvio.Core.Replication;

using System;
using SelviZa.Stelvio.Core.Replication.Extensions;

/// <summary>
/// Query Run Response.
/// </summary>
public class QueryRunResponse : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="QueryRunResponse"/> class.
    /// </summary>
    /// <param name="data"><see cref="IData"/>.</param>
    /// <param name="syncTime">Sync Time.</param>
    public QueryRunResponse(IData data, DateTimeOffset? syncTime = null)
    {
        // Data is not null-checked here; Dispose tolerates a null value, while
        // SetIDataWithExceptionDecorator passes it straight to the extension.
        this.Data = data;
        this.SyncTime = syncTime;
    }

    /// <summary>
    /// Data.
    /// </summary>
    public IData Data { get; set; }

    /// <summary>
    /// Sync Time.
    /// </summary>
    public DateTimeOffset? SyncTime { get; set; }

    /// <inheritdoc />
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The response owns Data and disposes whatever it holds at that moment, including a
            // decorator set by SetIDataWithExceptionDecorator.
            this.Data?.Dispose();
        }
    }

    /// <summary>
    /// Update the IData for the current QueryRunResponse object, to capture any potential exception which
    /// might be thrown when reading values out of it with the SourceExceptionDecorator.
    /// </summary>
    public void SetIDataWithExceptionDecorator() => this.Data = this.Data.WithExceptionDecorator();
}
