/*
 * Supplies the AI collection service with its report-assist URL, tokens and current user id by
 * reading them from the PlatformIntegrationService singleton.
 */
using Telrirex.AI.Shared;
using Telrirex.PlatformIntegration;
using Telrirex.PlatformIntegration.Models;

namespace Telrirex.AI
{
    internal class ExcelAiTokenProvider : IAiTokenProvider
    {
        public string AiReportAssistUrl =>
            PlatformIntegrationService.Instance.AiReportAssistUrl;
        public  string GetAiToken(bool forceRefresh) =>
            PlatformIntegrationService.Instance.GetAiToken(forceRefresh);

        public string CurrentUserId
        {
            get
            {
                CloudUser user = PlatformIntegrationService.Instance.GetCurrentCloudUser();
                // Gives null when there is no current cloud user.
                return user?.UserId.ToString();
            }
        }
    }
}
