// Stand-in for the ADODB COM interop assembly: the connection object that the OLE DB data-link
// dialog edits, holding only its connection string.
namespace ADODB
{
    public interface _Connection
    {
        string ConnectionString { get; set; }
        string Provider { get; set; }
    }

    public class Connection : _Connection
    {
        public string ConnectionString { get; set; }
        public string Provider { get; set; }
    }
}
