/*
 * Describes one keyword an argument accepts: a tag, a second display value, a description, an
 * internal-use flag and optional extra arguments. Equality covers the first four of these.
 */
using GartaDex.Resources;

namespace Telrirex.Functions
{
    internal class JetFunctionKeyword
    {
        #region Members

        public string Tag { get; set; }

        public string LocalValue { get; set; }

        public string Description { get; set; }

        public bool InternalUseOnly { get; set; }

        public object[] Args { get; set; }

        #endregion

        #region Methods

        public JetFunctionKeyword(string tag, string localValue, string description, bool internalUseOnly = false, params object[] args)
        {
            Tag = tag;
            LocalValue = localValue;
            Description = description;
            InternalUseOnly = internalUseOnly;
            Args = args;
        }
        /// <summary>
        /// Args is left out of the comparison, so keywords that differ only in Args are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (JetFunctionKeyword)obj;
            if (Tag != other.Tag)
            {
                return false;
            }

            if (LocalValue != other.LocalValue)
            {
                return false;
            }

            if (Description != other.Description)
            {
                return false;
            }

            if (InternalUseOnly != other.InternalUseOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XORs the hashes of the same four properties that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = 0;
            ret ^= Tag.GetHashCode();
            ret ^= LocalValue.GetHashCode();
            ret ^= Description.GetHashCode();
            ret ^= InternalUseOnly.GetHashCode();

            return ret;
        }

        #endregion
    }
}
