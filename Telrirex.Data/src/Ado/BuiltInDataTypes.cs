using System.ComponentModel;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Built in primitive data types
    /// </summary>
    internal enum BuiltInDataTypes
    {
        /// <summary>
        /// System.Byte
        /// </summary>
        [Description("Byte")]
        Byte,

        /// <summary>
        /// System.SByte
        /// </summary>
        [Description("SByte")]
        SByte,
        
        /// <summary>
        /// System.Int32
        /// </summary>
        [Description("Int32")]
        Int,
        
        /// <summary>
        /// System.UInt32
        /// </summary>
        [Description("UInt32")]
        UInt,

        /// <summary>
        /// System.Int16
        /// </summary>
        [Description("Int16")]
        Short,

        /// <summary>
        /// System.UInt16
        /// </summary>
        [Description("UInt16")]
        UShort,

        /// <summary>
        /// System.Int64
        /// </summary>
        [Description("Int64")]
        Long,

        /// <summary>
        /// System.UInt64
        /// </summary>
        [Description("UInt64")]
        ULong,

        /// <summary>
        /// System.Single
        /// </summary>
        [Description("Single")]
        Float,

        /// <summary>
        /// System.Double
        /// </summary>
        [Description("Double")]
        Double,

        /// <summary>
        /// System.Decimal
        /// </summary>
        [Description("Decimal")]
        Decimal,

        /// <summary>
        /// System.Boolean
        /// </summary>
        [Description("Boolean")]
        Bool,
        
        /// <summary>
        /// System.Char
        /// </summary>
        [Description("Char")]
        Char,
        
        /// <summary>
        /// System.Object
        /// </summary>
        [Description("Object")]
        Object,

        /// <summary>
        /// System.String
        /// </summary>
        [Description("String")]
        String,

        /// <summary>
        /// System.DateTime
        /// </summary>
        [Description("DateTime")]
        DateTime,

        /// <summary>
        /// System.TimeSpan
        /// </summary>
        [Description("TimeSpan")]
        TimeSpan,

        /// <summary>
        /// System.Guid
        /// </summary>
        [Description("Guid")]
        Guid,

        /// <summary>
        /// System.DBNull
        /// </summary>
        [Description("DBNull")]
        DBNull
    }
}
