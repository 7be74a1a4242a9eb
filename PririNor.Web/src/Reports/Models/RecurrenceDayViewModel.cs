/*
 * Holds one selectable day option with an id, a caption and a selected flag, with value equality
 * over all three fields for objects of exactly the same type.
 */
using System.Web;

namespace PririNor.Web.Areas.Reports.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RecurrenceDayViewModel
    {
        #region Properties

        public int Id { get; set; }

        public string Name { get; set; }

        public bool Selected { get; set; }
        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            RecurrenceDayViewModel other = (RecurrenceDayViewModel)obj;

            if (this.Id != other.Id)
            {
                return false;
            }

            if (this.Name != other.Name)
            {
                return false;
            }

            if (this.Selected != other.Selected)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// A null name hashes to 0, which matches Equals, where two null names compare equal.
        /// </summary>
        public override int GetHashCode() =>
            0 ^
            Id.GetHashCode() ^
            (Name == null ? 0 : Name.GetHashCode()) ^
            Selected.GetHashCode();
    }
}
