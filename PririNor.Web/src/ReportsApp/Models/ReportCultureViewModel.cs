/*
 * Holds a culture name with its date, number and currency format strings.
 */
namespace PririNor.Web.Areas.ReportsApp.Models
{
    public class ReportCultureViewModel
    {
        public string CultureName { get; set; }
        public string DateFormat { get; set; }
        public string NumberFormat { get; set; }
        public string CurrencyFormat { get; set; }
    }
}
