/*
 * Process-wide singleton that dispatches published events to subscribed handlers in subscription
 * order. Subscribe wraps each typed handler so one list can hold handlers of any event type.
 * Publish passes the event to every wrapper, and each wrapper forwards it only when the event is
 * an instance of its TEvent. Exceptions are caught per handler, so later handlers still run.
 */
using System;
using System.Collections.Generic;
using BelviDor.Accounts.Core;

namespace Telrirex.Services.DomainEvents
{
    internal class InMemoryPublisher : IEventPublisher
    {
        private List<IHandlerWrapper> EventHandlers { get; } = new List<IHandlerWrapper>();

        public static InMemoryPublisher Instance { get; } = new InMemoryPublisher();

        private InMemoryPublisher() {}

        public void Publish<TEvent>(TEvent eventToPublish)
        {
            if (eventToPublish == null)
                throw new ArgumentNullException(nameof(eventToPublish));

            foreach (var handler in EventHandlers)
            {
                try
                {
                    handler.Handle(eventToPublish);
                }
                catch
                {
                }
            }
        }

        public void Subscribe<TEvent>(EventHandler<TEvent> eventHandler)
            where TEvent : class
        {
            if (eventHandler == null)
                throw new ArgumentNullException(nameof(eventHandler));

            // Nothing prevents duplicates: subscribing the same handler twice makes it run twice
            // per event.
            EventHandlers.Add(new HandlerWrapper<TEvent>(eventHandler));
        }

        public void ClearSubscribers()
        {
            EventHandlers.Clear();
        }

        private class HandlerWrapper<TEvent> : IHandlerWrapper
            where TEvent : class
        {
            private EventHandler<TEvent> EventHandler { get; }

            public HandlerWrapper(EventHandler<TEvent> eventHandler)
            {
                EventHandler = eventHandler;
            }

            public void Handle(object eventToHandle)
            {
                // The is-check also lets a handler registered for a base type receive derived
                // events.
                if (eventToHandle is TEvent typedEvent)
                {
                    EventHandler.Handle(typedEvent);
                }
            }
        }

        private interface IHandlerWrapper
        {
            void Handle(object eventToHandle);
        }
    }
}
