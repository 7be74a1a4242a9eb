/*
 * Data-contract form of an exception, carrying its message, stack trace and type name as plain
 * strings.
 */
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Exceptions.Models
{
    [DataContract(Namespace = "stelvio")]
    public class ExceptionDetail
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [DataMember]
        public string TypeName { get; set; }
    }
}
