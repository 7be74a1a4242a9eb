namespace PririNor
{
    internal static class NimbusConstants
    {
        /// <summary>
        /// Data contract namespace of the report models (the one SheetSummary carries).
        /// </summary>
        public const string XmlNameSpace = "http://BelroTia/Nimbus/Schemas/2015/3";
    }
}
