/*
 * Carries one field's map from integer values to captions. TableInfo raises it as
 * ValueCaptionsRequested, using the field's Name as FieldId and passing along the dictionary that
 * came from the field's own event.
 */
using System;
using System.Collections.Generic;

namespace Telrirex.Data
{
    internal class ValueCaptionEventArgs : EventArgs
    {
        #region Properties

        public string FieldId { get; private set; }

        public Dictionary<int, string> ValueCaptions { get; private set; }

        #endregion

        #region Constructors

        public ValueCaptionEventArgs(string fieldId, Dictionary<int, string> valueCaptions)
            : this()
        {
            FieldId = fieldId;
            ValueCaptions = valueCaptions;
        }

        private ValueCaptionEventArgs()
        { }

        #endregion
    }
}
