/*
 * Wraps another IData so that an exception thrown while reading data files, the data mode, field
 * information, values or rows reaches the caller as a SourceConnectorException, keeping the
 * original message and the original exception as its inner exception. Each member delegates to the
 * wrapped object inside its own try/catch, and results pass through otherwise unchanged. Event
 * subscriptions and disposal go straight to the wrapped object, without conversion.
 */
namespace SelviZa.Stelvio.Core.Replication;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Core.Exceptions;

/// <summary>
/// Decorator for exceptions thrown when reading from <see cref="IData"/> objects.
/// </summary>
public class SourceExceptionDecorator : IData
{
    /// <summary>
    /// The decorated source is set once by the constructor, which rejects null. It is disposed
    /// together with this decorator.
    /// </summary>
    private readonly IData _data;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceExceptionDecorator"/> class.
    /// </summary>
    /// <param name="data">IData to decorate.</param>
    public SourceExceptionDecorator(IData data) => this._data = data ?? throw new ArgumentNullException(nameof(data));

    /// <inheritdoc />
    public IEnumerable<IDataFile> DataFiles
    {
        get
        {
            try
            {
                // Only exceptions thrown by the getter itself are caught here. The sequence is
                // returned as is, so anything raised later while enumerating it reaches the caller
                // unconverted.
                return this._data.DataFiles;
            }
            catch (Exception ex)
            {
                throw new SourceConnectorException(ex.Message, ex);
            }
        }
    }

    /// <inheritdoc />
    public DataMode DataMode
    {
        get
        {
            try
            {
                return this._data.DataMode;
            }
            catch (Exception ex)
            {
                throw new SourceConnectorException(ex.Message, ex);
            }
        }
    }

    /// <inheritdoc />
    public int FieldCount
    {
        get
        {
            try
            {
                return this._data.FieldCount;
            }
            catch (Exception ex)
            {
                throw new SourceConnectorException(ex.Message, ex);
            }
        }
    }

    /// <inheritdoc />
    public async Task<int> GetFieldCountAsync()
    {
        try
        {
            // Awaiting inside the try is what lets this catch see a fault in the returned task.
            // Returning the task without awaiting it would let asynchronous failures pass through
            // unconverted.
            return await this._data.GetFieldCountAsync();
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public IList<Field> GetFields()
    {
        try
        {
            return this._data.GetFields();
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public async Task<IList<Field>> GetFieldsAsync()
    {
        try
        {
            return await this._data.GetFieldsAsync();
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public void GetValues(object[] record)
    {
        try
        {
            this._data.GetValues(record);
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public async Task GetValuesAsync(object[] record)
    {
        try
        {
            await this._data.GetValuesAsync(record);
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public bool Read()
    {
        try
        {
            return this._data.Read();
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public async Task<bool> ReadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The token is passed through unchanged. Because the catch takes every Exception, a
            // cancellation raised by the wrapped read is also rethrown as
            // SourceConnectorException.
            return await this._data.ReadAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            throw new SourceConnectorException(ex.Message, ex);
        }
    }

    /// <inheritdoc />
    public event EventHandler<DataOpenEventArgs> Opened
    {
        // The handler is stored on the wrapped source's event, so removing it through either
        // object removes the same subscription.
        add => this._data.Opened += value;
        remove => this._data.Opened -= value;
    }

    /// <inheritdoc />
    public event EventHandler<DataOpenEventArgs> Opening
    {
        add => this._data.Opening += value;
        remove => this._data.Opening -= value;
    }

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
            // This disposes the wrapped source as well, which ties its lifetime to this decorator.
            // Exceptions from it are not converted.
            this._data.Dispose();
        }
    }
}
