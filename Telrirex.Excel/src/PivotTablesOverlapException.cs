/*
 * Carries the fixed StringResources.OverlappingPivotTablesMessage for overlapping pivot tables and
 * can wrap the exception that caused it.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Telrirex.Data;
using Telrirex.Excel.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel
{
    [Serializable]
    internal class PivotTablesOverlapException : BelroTiaException
    {
        public PivotTablesOverlapException()
            : base(StringResources.OverlappingPivotTablesMessage)
        {
        }

        public PivotTablesOverlapException(Exception inner)
            : base(StringResources.OverlappingPivotTablesMessage, inner)
        {
        }

        /// <summary>
        /// The deserialization constructor, which goes with [Serializable] so the exception can be
        /// rebuilt from serialized data.
        /// </summary>
        protected PivotTablesOverlapException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
