using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Scheduler
{
  /// <summary>
  /// This exception is thrown when trying to execute a render file with more than the allowed number of
  /// runtime or user runtime filters.
  /// </summary>
  [Serializable]
  class MaxFiltersExceededException : BelroTiaException
  {
    public MaxFiltersExceededException()
      : base()
    {
    }

    public MaxFiltersExceededException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Keeps the underlying failure available as InnerException.
    /// </summary>
    public MaxFiltersExceededException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Used by the runtime to rebuild this exception on deserialization, such as across AppDomain
    /// boundaries; without it, deserialization throws.
    /// </summary>
    protected MaxFiltersExceededException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
