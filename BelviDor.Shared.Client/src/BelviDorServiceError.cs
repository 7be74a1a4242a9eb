/*
 * Error payload read from failed responses or built for connection failures, then localized into
 * TranslatedMessage.
 */
namespace BelviDor.Shared.Client
{
    public class BelviDorServiceError
    {
        public int Code { get; set; }

        public string DefaultMessage { get; set; }

        public string TranslatedMessage { get; set; }

        public string[] Parameters { get; set; }

    }
}
