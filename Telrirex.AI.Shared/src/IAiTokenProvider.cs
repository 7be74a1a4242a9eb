/*
 * Exposes a service URL, the current user id, and a token getter whose flag requests a refresh.
 */
namespace Telrirex.AI.Shared
{
    public interface IAiTokenProvider
    {
        string AiReportAssistUrl { get; }
        string GetAiToken(bool forceRefresh);

        string CurrentUserId { get;  }
    }
}
