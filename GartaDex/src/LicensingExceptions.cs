/*
 * Declares a set of BelroTiaException subclasses that a caller can catch by type, most holding
 * nothing beyond what the base keeps. Several take an inner exception as their only public
 * argument and pass a null message to the base. Only EmptyFilterException records a value: it
 * keeps the field name in the inherited Data dictionary under a fixed key and reads it back
 * through a property, not from a field.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Follows the usual four-constructor exception shape, so unlike most types here it can carry a
    /// message the caller supplies.
    /// </summary>
    [Serializable]
    internal class UnlicensedDesignerException : BelroTiaException
    {
        public UnlicensedDesignerException()
        {
        }

        public UnlicensedDesignerException(String message) : base(message)
        {
        }

        public UnlicensedDesignerException(String message, Exception inner) : base(message, inner)
        {
        }

        protected UnlicensedDesignerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Has no parameterless or message constructor, so every instance is built around an inner
    /// exception and gives the base a null message.
    /// </summary>
    [Serializable]
    internal class TaskCreationAccessException : BelroTiaException
    {
        public TaskCreationAccessException(Exception inner) : base(null, inner)
        {
        }

        protected TaskCreationAccessException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class EmptyFilterException : BelroTiaException
    {
        private const String FilterFieldKey = "FilterField";

        /// <summary>
        /// Casts whatever is stored under FilterFieldKey; a missing or null entry casts to null,
        /// and that is what an instance built with the inner-exception constructor reports.
        /// </summary>
        public String FilterField => (String)Data[FilterFieldKey];

        /// <summary>
        /// Implicitly calls the base parameterless constructor, so no message or inner exception is
        /// set, and the field name is the only payload.
        /// </summary>
        public EmptyFilterException(String filterField)
        {
            Data[FilterFieldKey] = filterField;
        }

        /// <summary>
        /// Writes nothing to Data, so FilterField reads null for instances made this way.
        /// </summary>
        public EmptyFilterException(Exception inner) : base(null, inner)
        {
        }

        protected EmptyFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Unlike EmptyFilterException, stores nothing, so it can be thrown without naming a field.
    /// </summary>
    [Serializable]
    internal class EmptyFilterFieldException : BelroTiaException
    {
        public EmptyFilterFieldException()
        {
        }

        public EmptyFilterFieldException(Exception inner) : base(null, inner)
        {
        }

        protected EmptyFilterFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CorruptRecordKeyException : BelroTiaException
    {
        public CorruptRecordKeyException()
        {
        }

        public CorruptRecordKeyException(Exception inner) : base(null, inner)
        {
        }

        protected CorruptRecordKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class CorruptJetActivationTokenException : BelroTiaException
    {
        public CorruptJetActivationTokenException(Exception inner) : base(null, inner)
        {
        }

        protected CorruptJetActivationTokenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class InvalidActivationCodeFormatException : BelroTiaException
    {
        public InvalidActivationCodeFormatException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidActivationCodeFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Can be thrown bare or around a caught cause; neither constructor sets a message.
    /// </summary>
    [Serializable]
    internal class InvalidUsernamePasswordException : BelroTiaException
    {
        public InvalidUsernamePasswordException()
        {
        }

        public InvalidUsernamePasswordException(Exception inner) : base(null, inner)
        {
        }

        protected InvalidUsernamePasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class Office365LoginCancelledException : BelroTiaException
    {
        /// <summary>
        /// The default null lets the exception be thrown with no arguments as well as around a
        /// cause, and either way the base receives a null message.
        /// </summary>
        public Office365LoginCancelledException(Exception inner = null) : base(null, inner)
        {
        }

        protected Office365LoginCancelledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class JetActivationTokenInUseException : BelroTiaException
    {
        public JetActivationTokenInUseException(Exception inner) : base(null, inner)
        {
        }

        protected JetActivationTokenInUseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class ActivationFailedException : BelroTiaException
    {
        public ActivationFailedException(Exception inner) : base(null, inner)
        {
        }

        protected ActivationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
