namespace BelviDor.Database.Entities
{
    /// <summary>
    /// A connector code of the licence last synchronized by a client (the data source service keeps them).
    /// </summary>
    public class PlatformConnector
    {
        public string Code { get; set; }
    }
}
