/*
 * Converts between objects and strings for request bodies, results and error payloads.
 */
namespace BelviDor.Shared.Client
{
    public interface IDataSerializer
    {
        TObject Deserialize<TObject>(string data);
        string Serialize(object data);
    }
}
