using System;

namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// A running timer; disposing it stops further ticks.
    /// </summary>
    public interface ITimer : IDisposable {
    }
}
