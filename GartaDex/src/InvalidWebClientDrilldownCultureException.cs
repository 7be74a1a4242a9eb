/*
 * Exception that holds a culture name. The name is passed to the base as the message argument and
 * stored in Data under Culture, and the Culture property reads it back.
 */
using System;

namespace GartaDex
{
    [Serializable]
    internal class InvalidWebClientDrilldownCultureException : BelroTiaException
    {
        private const string CultureKey = "Culture";

        public string Culture => (string)Data[CultureKey];

        /// <summary>
        /// Chains with a null inner exception so the Data entry is written in one place.
        /// </summary>
        public InvalidWebClientDrilldownCultureException( string culture ) : this( culture: culture, inner: null )
        {
        }

        public InvalidWebClientDrilldownCultureException( string culture, Exception inner ) : base( culture, inner )
        {
            this.Data[CultureKey] = culture;
        }
    }
}
