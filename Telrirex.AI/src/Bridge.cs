/*
 * Exposes a COM-visible object with a dual class interface. Through it, a client can fetch AI
 * tokens, decide whether the report assistant should be shown, read the collection id and UI
 * culture, pass function calls to AiAssistManager.FunctionHandler, and get function signature
 * strings from FunctionSignatures.
 */
using Telrirex.AI.Shared;
using Telrirex.AI.Utils;
using Telrirex.Framework;
using System;
using Telrirex.Excel.Shared;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Telrirex.Excel;
using Telrirex.Jfx.ViewModels;
using Newtonsoft.Json.Linq;
using Telrirex.Data.Shared.Nav;
using System.Security.AccessControl;
using TalbeTia;

namespace Telrirex.AI
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class Bridge
    {
        /// <summary>
        /// The blocking token call runs on a thread-pool thread, with forceRefresh set to true on
        /// every call.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            return await Task.Run(() =>
            {
                return Telrirex.PlatformIntegration.PlatformIntegrationService.Instance.GetAiToken(true);
            });
        }
        /// <summary>
        /// Returns nothing. The result goes to the pane through
        /// AiAssistManager.ToggleReportAssistant.
        /// </summary>
        public void IsReportAssistantConfigured()
        {
            bool showReportAssistant = true;

            if (AiAssistManager.IsReportAssistEndOfTrial())
                showReportAssistant = false;
            else
            {
                string collectionId = GetCollectionId();
                // To be shown outside the trial cutoff, the assistant needs the author-assist
                // configuration flag off, a non-empty collection id, and the collection service to
                // confirm that the collection exists.
                showReportAssistant = !JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist &&
                                      !string.IsNullOrEmpty(collectionId) && AiAssistManager.IsCollectionExists(collectionId);
            }
            AiAssistManager.ToggleReportAssistant(showReportAssistant);
        }
        public string GetCollectionId()
        {
            // Gives null when the default data source is not a NavWebServiceDataSourceInfo or has
            // no collection id.
            return (JetDataSourceSettings.DataSources.Default as NavWebServiceDataSourceInfo)?.AICollectionId?.Value;
        }

        public string GetCurrentUICulture()
        {
            return JetSettings.Instance.GetUICulture();
        }

        public void InvokeFunction(string args)
        {
            AiAssistManager.FunctionHandler(args);
        }

        public string GetNLTableFunctionSignature()
        {
            return FunctionSignatures.GetNLTableFunctionSignature();
        }

        public string GetNLRowsFunctionSignature()
        {
            return FunctionSignatures.GetNLRowsFunctionSignature();
        }
        public string GetCreateGroupedReportFunctionSignature()
        {
            return FunctionSignatures.GetCreateGroupedReportFunctionSignature();
        }
        public string GetMoveReportOptions()
        {
            return FunctionSignatures.GetMoveReportOptions();
        }

        
    }
}
