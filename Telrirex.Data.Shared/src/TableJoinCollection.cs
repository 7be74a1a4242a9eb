/*
 * A typed collection of TableJoin objects that adds nothing to CollectionBase's members.
 */
using GartaDex;
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Telrirex.Data.Shared
{
    [Serializable, DataContract]
    internal class TableJoinCollection : CollectionBase<TableJoin>
    {
    }
}
