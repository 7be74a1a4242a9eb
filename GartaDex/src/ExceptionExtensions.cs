/*
 * Writes exceptions as log text and converts them to a data-contract ExceptionInfo and back.
 * ExceptionInfo captures the type name, message, stack trace, string-keyed simple Data entries,
 * simple serialized members and, recursively, the inner exception. Each value travels as invariant
 * text next to its assembly-qualified type name, so FromText can parse it back. ToException
 * rebuilds the inner chain first. It then tries the type's serialization constructor with the
 * stored members laid over a plain Exception's fields, then (message, inner), (message) or
 * parameterless constructors, and finally a BelroTiaException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace GartaDex
{
    /// <summary>
    /// Log text for exceptions, and their conversion to and from ExceptionInfo for crossing
    /// service and pipe boundaries.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Type, message and stack trace of the exception and of each inner exception; with
        /// includeData, also the entries of Data.
        /// </summary>
        public static string GetLogMessage(this Exception exception, bool includeData = true)
        {
            var builder = new StringBuilder();
            // Walks the chain outermost first, so the innermost cause is written last.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                    builder.AppendLine("---> Inner exception:");
                builder.Append(current.GetType().FullName).Append(": ").AppendLine(current.Message);
                if (includeData)
                {
                    // Values are written with the invariant culture, so numbers and dates read the
                    // same whatever the thread culture.
                    foreach (DictionaryEntry entry in current.Data)
                        builder.Append("  ").Append(entry.Key).Append(" = ").AppendLine(Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
                }
                // An exception that was created but never thrown has no stack trace, and that line
                // is skipped.
                if (!string.IsNullOrEmpty(current.StackTrace))
                    builder.AppendLine(current.StackTrace);
            }
            return builder.ToString();
        }

        public static ExceptionInfo Serialize(this Exception exception)
        {
            // Null in gives null out, and Deserialize does the same in reverse.
            return exception == null ? null : new ExceptionInfo(exception);
        }

        public static Exception Deserialize(this ExceptionInfo info)
        {
            return info?.ToException();
        }
    }

    /// <summary>
    /// A data-contract copy of an exception: type name, message, stack trace, the Data entries
    /// and serialized members with simple values (text, numbers, enums, dates, Guids) and the
    /// inner exception. Rebuilt exceptions are created only for types that derive from Exception,
    /// through their serialization constructor or else a (message[, inner]) one; any other or
    /// unknown type comes back as a BelroTiaException with the same message and Data.
    /// </summary>
    [DataContract(Name = "ExceptionInfo", Namespace = "https://BelroTia/Schemas/Exceptions")]
    public class ExceptionInfo
    {
        [DataContract(Name = "DataEntry", Namespace = "https://BelroTia/Schemas/Exceptions")]
        public class DataEntry
        {
            [DataMember] public string Key { get; set; }
            [DataMember] public string TypeName { get; set; }
            [DataMember] public string Value { get; set; }
        }

        public ExceptionInfo()
        {
        }

        public ExceptionInfo(Exception exception)
        {
            // The assembly-qualified name lets Type.GetType find the type in another process, as
            // long as the assembly can be loaded there.
            TypeName = exception.GetType().AssemblyQualifiedName;
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            Data = new List<DataEntry>();
            foreach (DictionaryEntry entry in exception.Data)
            {
                // A Type value is stored as its assembly-qualified name. TypeName still records
                // the runtime type of the Type object, so FromText resolves the text back with
                // Type.GetType.
                var value = entry.Value is Type type ? type.AssemblyQualifiedName : entry.Value;
                // Entries with non-string keys, null values or complex values are dropped. A
                // List<int> entry, for example, is lost.
                if (entry.Key is string key && value != null && IsSimple(value.GetType()))
                    Data.Add(new DataEntry { Key = key, TypeName = entry.Value.GetType().AssemblyQualifiedName, Value = ToText(value) });
            }
            if (exception.InnerException != null)
                InnerException = new ExceptionInfo(exception.InnerException);
            var members = new SerializationInfo(exception.GetType(), new FormatterConverter());
            // Asks the exception for the same fields a formatter would get. Besides its own
            // members, this includes base fields such as ClassName, Message, StackTraceString and
            // HResult.
            exception.GetObjectData(members, new StreamingContext(StreamingContextStates.All));
            Members = new List<DataEntry>();
            foreach (SerializationEntry member in members)
            {
                // For a null value the declared type is used, so a null string member is still
                // kept, with a null Value.
                var memberType = member.Value?.GetType() ?? member.ObjectType;
                if (IsSimple(memberType))
                    Members.Add(new DataEntry { Key = member.Name, TypeName = memberType.AssemblyQualifiedName, Value = member.Value == null ? null : ToText(member.Value) });
            }
        }

        [DataMember] public string TypeName { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public string StackTrace { get; set; }
        [DataMember] public List<DataEntry> Data { get; set; }
        [DataMember] public ExceptionInfo InnerException { get; set; }

        /// <summary>
        /// The exception's own serialized members with simple values (such as ParamName or
        /// FileName), which its serialization constructor reads back.
        /// </summary>
        [DataMember] public List<DataEntry> Members { get; set; }

        /// <summary>
        /// The XML form that Parse reads back.
        /// </summary>
        public override string ToString()
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var xmlWriter = XmlWriter.Create(writer))
                    new DataContractSerializer(typeof(ExceptionInfo)).WriteObject(xmlWriter, this);
                return writer.ToString();
            }
        }

        public static ExceptionInfo Parse(string text)
        {
            using (var reader = XmlReader.Create(new StringReader(text)))
                return (ExceptionInfo)new DataContractSerializer(typeof(ExceptionInfo)).ReadObject(reader);
        }

        public Exception ToException()
        {
            // The template is a plain Exception holding the message, the rebuilt inner exception
            // and the restored Data. Its serialized fields supply what Members cannot carry.
            var template = new Exception(Message, InnerException?.ToException());
            foreach (var entry in Data ?? new List<DataEntry>())
            {
                var value = FromText(entry);
                // Entries whose text failed to parse come back null and are left out of Data.
                if (value != null)
                    template.Data[entry.Key] = value;
            }

            // Passing false makes an unresolvable name give null instead of throwing.
            var type = TypeName == null ? null : Type.GetType(TypeName, false);
            if (type == null || !typeof(Exception).IsAssignableFrom(type) || type.IsAbstract)
                return Copy(template, new BelroTiaException(Message, template.InnerException));

            // The serialization constructor restores message, inner exception and Data in one go.
            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
            if (constructor != null)
            {
                var members = Members ?? new List<DataEntry>();
                var templateInfo = new SerializationInfo(type, new FormatterConverter());
                var info = new SerializationInfo(type, new FormatterConverter());
                var context = new StreamingContext(StreamingContextStates.All);
                template.GetObjectData(templateInfo, context);
                foreach (SerializationEntry entry in templateInfo)
                {
                    // A template field is skipped when Members has the same name, so stored fields
                    // such as ClassName, StackTraceString and HResult win. Data and InnerException
                    // are never simple, so they always come from the template.
                    if (!members.Any(m => m.Key == entry.Name))
                        info.AddValue(entry.Name, entry.Value, entry.ObjectType);
                }
                foreach (var member in members)
                    info.AddValue(member.Key, FromText(member), Type.GetType(member.TypeName, false) ?? typeof(string));
                // A constructor that throws surfaces as TargetInvocationException, and rebuilding
                // falls through to the plainer constructors below.
                try
                {
                    return (Exception)constructor.Invoke(new object[] { info, context });
                }
                catch (TargetInvocationException)
                {
                }
            }
            // These constructors take no Data, so Copy adds the template's entries afterwards.
            return Copy(template, Create(type, template.InnerException) ?? new BelroTiaException(Message, template.InnerException));
        }

        private static Exception Copy(Exception template, Exception exception)
        {
            // Keys already set by the constructor are overwritten with the transported values.
            foreach (DictionaryEntry entry in template.Data)
                exception.Data[entry.Key] = entry.Value;
            return exception;
        }

        private Exception Create(Type type, Exception inner)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Attempts run from richest to poorest. A type with only a parameterless constructor
            // loses both the message and the inner exception.
            var attempts = new[] { new object[] { Message, inner }, new object[] { Message }, new object[0] };
            foreach (var arguments in attempts)
            {
                var types = arguments.Length == 2 ? new[] { typeof(string), typeof(Exception) } : arguments.Length == 1 ? new[] { typeof(string) } : Type.EmptyTypes;
                try
                {
                    // GetConstructor matches the parameter types exactly, so a constructor taking
                    // (string, object) is not found.
                    var constructor = type.GetConstructor(flags, null, types, null);
                    if (constructor != null)
                        return (Exception)constructor.Invoke(arguments);
                }
                catch (TargetInvocationException)
                {
                }
            }
            return null;
        }

        private static bool IsSimple(Type type)
        {
            // Only types that ToText can write and FromText can read back count as simple.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static string ToText(object value)
        {
            // "o" keeps the full ticks and the Kind of a DateTime. Other values use invariant
            // text, so 1.5 is written as "1.5" even under a culture that uses a comma.
            return value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(DataEntry entry)
        {
            // An unresolvable type name leaves the value as its raw text.
            var type = entry.TypeName == null ? null : Type.GetType(entry.TypeName, false);
            try
            {
                if (type == null || type == typeof(string))
                    return entry.Value;
                if (typeof(Type).IsAssignableFrom(type))
                    return Type.GetType(entry.Value, false);
                // Enum.Parse reads the names Convert.ToString wrote, including comma-separated
                // flag combinations.
                if (type.IsEnum)
                    return Enum.Parse(type, entry.Value);
                if (type == typeof(DateTime))
                    return DateTime.ParseExact(entry.Value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(Guid))
                    return Guid.Parse(entry.Value);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse(entry.Value, CultureInfo.InvariantCulture);
                // Convert.ChangeType handles the remaining primitives and decimal. Any other type
                // gives null.
                return IsSimple(type) ? Convert.ChangeType(entry.Value, type, CultureInfo.InvariantCulture) : null;
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is OverflowException)
            {
                // Unparseable text yields null. Such a Data entry is dropped, while a member is
                // added with a null value.
                return null;
            }
        }
    }
}
