/*
 * Implements IDataSerializer with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace BelviDor.Shared.Client
{
    public class JsonSerializer : IDataSerializer
    {
        #region Public Methods

        public TObject Deserialize<TObject>(string data)
        {
            // Null, empty or whitespace input throws, so an empty response body fails here.
            if (string.IsNullOrWhiteSpace(data))
                throw new ArgumentNullException(nameof(data));

            try
            {
                return JsonConvert.DeserializeObject<TObject>(data);
            }
            catch (JsonReaderException)
            {
                // Only malformed JSON is mapped here, and the reader exception is not kept as the
                // inner exception. Other Json.NET errors, such as JsonSerializationException for a
                // type mismatch, pass through unchanged.
                throw new InvalidOperationException("data did not match the expected type.");
            }
        }

        public string Serialize(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        #endregion
    }
}
