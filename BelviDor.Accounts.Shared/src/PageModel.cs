/*
 * Generic page of results: the page number and page size, together with that page's array of T
 * items.
 */
using System.Runtime.Serialization;

namespace BelviDor.Accounts.Shared
{
    [DataContract]
    public class PageModel<T>
    {
        [DataMember]
        public int Page { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public T[] Items { get; set; }
    }
}
