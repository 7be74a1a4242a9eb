/*
 * Wraps another type/string converter and memoizes its answers in two concurrent dictionaries, one
 * per direction, so each distinct name or Type normally reaches the inner converter once. The
 * inner converter only sees the ResolutionContext from the first lookup of a key. Later calls with
 * other contexts get the stored result.
 */
using System;
using System.Collections.Concurrent;
using AutoMapper;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.Converters
{
    public class CachedTypeAndStringConverter :
        ITypeAndStringConverter
    {
        private readonly ConcurrentDictionary<Type, string> _resolvedTypeNames;
        private readonly ConcurrentDictionary<string, Type> _resolvedTypes;
        private readonly ITypeAndStringConverter _targetMapper;

        public CachedTypeAndStringConverter(ITypeAndStringConverter targetMapper)
        {
            _targetMapper = targetMapper ?? throw new ArgumentNullException(nameof(targetMapper));
            _resolvedTypes = new ConcurrentDictionary<string, Type>();
            _resolvedTypeNames = new ConcurrentDictionary<Type, string>();
        }

        /// <summary>
        /// The destination argument is ignored; both three-argument overloads forward to the
        /// two-argument ones.
        /// </summary>
        public Type Convert(string source, Type destination, ResolutionContext context) => Convert(source, context);

        public string Convert(Type source, string destination, ResolutionContext context) => Convert(source, context);

        public Type Convert(string sourceMember, ResolutionContext context)
        {
            // Blank input is rejected before the cache is touched, so it is never stored or passed
            // inward.
            if (string.IsNullOrWhiteSpace(sourceMember))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceMember));
            }

            // GetOrAdd may run the factory more than once under contention; only one result is
            // stored. A null from the inner converter is stored too, so a miss is remembered.
            return _resolvedTypes.GetOrAdd(sourceMember, typeAsString => _targetMapper.Convert(typeAsString, context));
        }

        public string Convert(Type sourceMember, ResolutionContext context)
        {
            if (sourceMember == null)
            {
                throw new ArgumentNullException(nameof(sourceMember));
            }

            // Keys are Type objects, so two same-named types from different assemblies are cached
            // separately.
            return _resolvedTypeNames.GetOrAdd(sourceMember, type => _targetMapper.Convert(type, context));
        }
    }
}
