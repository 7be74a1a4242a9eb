/*
 * Defines six internal exception types that all derive from BelroTiaException and differ only by
 * type, named for an unlicensed user, a user not found, no internet connection, denied permission,
 * a timeout and an unexpected failure. None adds fields or logic. Each offers the same four
 * constructors, which pass a message, an inner exception or serialization data unchanged to the
 * base class, so callers can catch one specific case or the shared base type.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class PlatformUnlicensedUserException : BelroTiaException
    {
        /// <summary>
        /// The parameterless constructor adds nothing of its own, and the message is left to the
        /// base class.
        /// </summary>
        public PlatformUnlicensedUserException()
        {
        }

        public PlatformUnlicensedUserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes inner to the base constructor so that a lower-level exception can travel with
        /// this one when it is wrapped.
        /// </summary>
        public PlatformUnlicensedUserException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor that forwards info and context unchanged. Together with
        /// [Serializable], it lets a formatter that calls this signature rebuild the exception.
        /// </summary>
        protected PlatformUnlicensedUserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class PlatformUserNotFoundException : BelroTiaException
    {
        public PlatformUserNotFoundException()
        {
        }

        public PlatformUserNotFoundException(string message) : base(message)
        {
        }

        public PlatformUserNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PlatformUserNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same shape as the other types, so it can be caught separately by its type alone.
    /// </summary>
    [Serializable]
    internal class PlatformNoActiveInternetConnectionException : BelroTiaException
    {
        public PlatformNoActiveInternetConnectionException()
        {
        }

        public PlatformNoActiveInternetConnectionException(string message) : base(message)
        {
        }

        public PlatformNoActiveInternetConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PlatformNoActiveInternetConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class PlatformPermissionDeniedException : BelroTiaException
    {
        public PlatformPermissionDeniedException()
        {
        }

        public PlatformPermissionDeniedException(string message) : base(message)
        {
        }

        public PlatformPermissionDeniedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PlatformPermissionDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    internal class PlatformTimeoutException : BelroTiaException
    {
        public PlatformTimeoutException()
        {
        }

        public PlatformTimeoutException(string message) : base(message)
        {
        }

        public PlatformTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PlatformTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The shape matches its siblings, with four constructors that all forward straight to
    /// BelroTiaException.
    /// </summary>
    [Serializable]
    internal class PlatformUnexpectedException : BelroTiaException
    {
        public PlatformUnexpectedException()
        {
        }

        public PlatformUnexpectedException(string message) : base(message)
        {
        }

        public PlatformUnexpectedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PlatformUnexpectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
