/*
 * Wraps a value's text form in the configured quotation character on both sides, with a null value
 * giving just the two quotes.
 */
namespace SelviZa.Stelvio.Core.Replication.Extensions
{
    public static class DataFileConfigurationExtensions
    {
        public static string ApplyQuote(this DataFileConfiguration dataFileConfiguration, object value)
        {
            return $"{dataFileConfiguration.FieldQuotationCharacter}{value}{dataFileConfiguration.FieldQuotationCharacter}";
        }
    }
}
