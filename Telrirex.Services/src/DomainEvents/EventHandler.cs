/*
 * Base for handlers that each process one event type, TEvent.
 */
namespace Telrirex.Services.DomainEvents
{
    internal abstract class EventHandler<TEvent>
    {
        public abstract void Handle(TEvent eventToHandle);
    }
}
