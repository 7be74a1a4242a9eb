/*
 * Publishes an event object of any type through one generic method.
 */
namespace BelviDor.Accounts.Core
{
    public interface IEventPublisher
    {
        void Publish<TEvent>(TEvent eventToPublish);
    }
}
