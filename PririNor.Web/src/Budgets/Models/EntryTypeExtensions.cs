/*
 * Turns an entry type into a display caption: web entries show the online caption and Excel
 * entries show the Excel caption.
 */
using GartaDex.Resources;
using System.Web;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    static class EntryTypeExtensions
    {
        /// <summary>
        /// Converts <see cref="EntryType"/> into human-readable caption.
        /// </summary>
        /// <param name="entryType">Entry type.</param>
        public static string ToCaptionString(this EntryType entryType)
        {
            switch (entryType)
            {
                case EntryType.Web:
                    return StringResources.OnlineCaption;
                case EntryType.Excel:
                    return StringResources.ExcelCaption;
                // Every other value returns a literal dash, which is not taken from the resources
                // and so is not localized.
                default:
                    return "-";
            }
        }
    }
}
