/*
 * Event argument type that carries a single typed Data payload.
 */
using System;

namespace GartaDex
{
    internal class EventArgs<T> :EventArgs
    {
        public T Data { get; set; }

        public EventArgs(T data) : this()
        {
            Data = data;
        }

        private EventArgs() { }

    }
}
