/*
 * Serves as a static hub between the Excel add-in and the AI assistant pane. It holds the task
 * pane and pane view that SetAIPane stores, and pane operations do nothing until those references
 * are set. It lazily creates a shared collection service and lazily caches the trial end date and
 * the allowed table set. Report-building work is reached through public delegates that other code
 * assigns. FunctionHandler parses a function-call payload, dispatches it to the matching delegate
 * and sends a success or failure message back to the pane.
 */
using ExcelDna.Integration.CustomUI;
using Telrirex.AI.Shared;
using Telrirex.AI.Utils;
using Telrirex.Excel.Shared;
using Telrirex.Framework;
using Telrirex.Jfx.ViewModels;
using GartaDex;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Telrirex.AI
{
    public static class AiAssistManager
    {
        /// <summary>
        /// Lazy builds the service on the first read of CollectionService, with an
        /// ExcelAiTokenProvider as its token source. Lazy's default mode runs the factory only
        /// once, even when threads race for the value.
        /// </summary>
        private static readonly Lazy<AiCollectionService> myCollectionService = new Lazy<AiCollectionService>(() =>
            new AiCollectionService(new ExcelAiTokenProvider()));

        private static CustomTaskPane myAiCtp;
        private static PaneAiAssist myAiPane;
        public static Action MoveReportOptions { get; set; }
        /// <summary>
        /// These report delegates are invoked only by FunctionHandler; if one is unassigned when
        /// its function name arrives, the call throws and is reported back as a failure.
        /// </summary>
        public static Action<JArray/*Tables*/, JArray/*Joins*/, JArray/*Filters*/, bool/*SheetPerCompany*/, bool/*MoveReportOptions*/, int /*Limit*/> CreateReport;
        public static Action<JArray/*Tables*/, JArray/*Joins*/, JArray/*Filters*/,JArray/*Columns*/,JArray/*NumberFormats*/,string /*Title*/, bool/*SheetPerCompany*/, bool/*MoveReportOptions*/ ,int /*Limit*/> CreateFormattedReport;
        public static Action<JArray/*Tables*/, JArray/*Joins*/, JArray/*Filters*/, JArray/*Groups*/, JObject/*Options*/, JArray/*Columns*/,JArray/*NumberFormats*/, string/*Title*/, bool/*SheetPerCompany*/, bool /*MoveReportOptions*/ ,int/*Limit*/> CreateGroupedReport;

        /// <summary>
        /// Stays null until the first read of ReportAssistAllowedTables fills it.
        /// </summary>
        private static HashSet<string> myReportAssistAllowedTables = null;
        
        /// Provides access to the collection service instance.
        public static AiCollectionService CollectionService => myCollectionService.Value;
        private static DateTime? myEndOfFreeTrialDate = null;
        public static DateTime EndOfTrialDate
        {
            get
            {
                // The date is fetched once and then cached for the life of the process, so later
                // changes to the environment value are not seen.
                if (myEndOfFreeTrialDate.HasValue == false)
                    myEndOfFreeTrialDate = EnvironmentUtility.GetAITrialEndDate();
                return myEndOfFreeTrialDate.Value;
            }
        }

        public static HashSet<string> ReportAssistAllowedTables
        {
            get
            {
                // The ignore-case comparer makes lookups match regardless of casing, so "Customer"
                // and "CUSTOMER" count as the same table.
                return myReportAssistAllowedTables ?? (myReportAssistAllowedTables = new HashSet<string>(EnvironmentUtility.GetAIReportAssistAllowedTables(), StringComparer.OrdinalIgnoreCase));
            }
        }
        public static bool IsReportAssistEndOfTrial()
        {
            // The comparison uses >=, so the trial counts as over from the exact end moment
            // onward.
            return DateTime.Now.ToLocalTime() >= EndOfTrialDate; //end of trial date is exclusive to trial
        }

        public static void SetAIPane(CustomTaskPane aiCtp, PaneAiAssist aiPane)
        {
            myAiCtp = aiCtp;
            myAiPane = aiPane;
        }

        /// <summary>
        /// Reading Visible probes whether the stored pane is still usable. If the read throws, the
        /// reference is cleared, so this call and later ones report false.
        /// </summary>
        public static bool HasAIPaneBeenInitialized()
        {
            if (myAiCtp == null)
                return false;

            try
            {
                var _ = myAiCtp.Visible;
                return true;
            }
            catch (Exception)
            {
                myAiCtp = null;
                return false;
            }
        }

        public static bool IsAIPaneVisible()
        {
            // Comparing to true turns a missing pane (null) into false.
            return myAiCtp?.Visible == true;
        }

        public static void MakeAIPaneVisible()
        {
            //make sure the Pane is visible
            if (myAiCtp != null && myAiCtp.Visible == false)
                myAiCtp.Visible = true;
        }

        public static void ToggleAIPaneVisibility()
        {
            if (myAiCtp != null)
                myAiCtp.Visible = !myAiCtp.Visible;
        }

        public static void ToggleReportAssistant(bool isEnable)
        {
            myAiPane?.InvokeReportAssistantToggle(isEnable);
        }

        /// <summary>
        /// Newlines become the two characters backslash and n, and each double quote gets a
        /// backslash before it, before the text reaches the pane. The second newline replace finds
        /// nothing left to change. Nothing happens when no pane is set.
        /// </summary>
        public static void AskAboutData(string data, string msg)
        {
            if (myAiPane != null)
            {
                data = data.Replace("\n", "\\n");
                data = data.Replace("\"", "\\\"");
                myAiPane.InvokeDataAnalyst(data.Replace("\n", "\\n"), msg);
            }
        }
        public static void SendFunctionResponse(string args, string text)
        {
            if (myAiPane != null)
            {
                // Both strings get the same newline and quote escaping that AskAboutData uses.
                args = args.Replace("\n", "\\n").Replace("\"", "\\\"");
                text = text.Replace("\n", "\\n").Replace("\"", "\\\"");
                myAiPane.SendReportAssistFunctionResponse(args, text);
            }
        }

        /// <summary>
        /// Each of these one-line members forwards to the lazily created service; the first of them
        /// to run creates it.
        /// </summary>
        public static void DeleteCollection(string collectionId) => CollectionService.DeleteCollection(collectionId);
        public static bool IsCollectionExists(string collectionId) => CollectionService.IsCollectionExists(collectionId);
        public static string CreateCollection(string dsName, bool isJetHub = false) => CollectionService.CreateCollection(dsName, isJetHub);
        public static string IngestCollection(string collectionId, Dictionary<string, string> objects) => CollectionService.IngestCollection(collectionId, objects);
        public static void WaitForJobCompletion(string collectionId, string jobId) => CollectionService.WaitForJobCompletion(collectionId, jobId);

        /// <summary>
        /// Expects a JSON object with a "name" and an "arguments" array of name/value objects.
        /// Parsing and argument extraction happen before the try, so malformed JSON or a value of
        /// the wrong type throws to the caller instead of being reported to the pane.
        /// </summary>
        public static void FunctionHandler(string args)
        {
            dynamic jsonObj = JObject.Parse(args);

            JArray tablesJson = null;
            JArray joinsJson = null;
            JArray filtersJson = null;
            JArray groupsJson = null;
            JObject optionsJson = null;
            JArray numberFormatsJson = null;
            JArray columnFormatsJson = null;
            bool sheetPerCompany = false;
            bool moveReportOptions = false;
            string title = "";
            int limit = 0;
            // Unknown argument names are ignored, a repeated name overwrites the earlier value,
            // and absent ones keep the defaults above (null, false, empty title, limit 0).
            foreach (JObject param in (JArray)jsonObj["arguments"])
            {
                string name = (string)param["name"];
                switch (name)
                {
                    case "tables":
                        tablesJson = (JArray)param["value"];
                        break;
                    case "joins":
                        joinsJson = (JArray)param["value"];
                        break;
                    case "filters":
                        filtersJson = (JArray)param["value"];
                        break;
                    case "groups":
                        groupsJson = (JArray)param["value"];
                        break;
                    case "options":
                        optionsJson = (JObject)param["value"];
                        break;
                    // The "fontFormats" argument feeds the Columns slot of the formatted and
                    // grouped report delegates.
                    case "fontFormats":                        
                        columnFormatsJson = (JArray)param["value"];
                        break;
                    case "numberFormats":
                        numberFormatsJson = (JArray)param["value"];
                        break;
                    case "title":
                        title = (string)param["value"];
                        break;
                    case "sheetPerCompany":
                        sheetPerCompany = (bool)param["value"];
                        break;
                    case "moveReportOptions":
                        moveReportOptions = (bool)param["value"];
                        break;
                    case "limit":
                        limit = (int)param["value"];
                        break;
                }
            }
            try
            {
                string functionName = jsonObj.name.Value as string;
                if (functionName == "CreateReport")
                {
                    CreateReport(tablesJson, joinsJson, filtersJson, sheetPerCompany, moveReportOptions, limit);
                }
                else if (functionName == "CreateReportWithColumnFormatting")
                {
                    CreateFormattedReport(tablesJson, joinsJson, filtersJson, columnFormatsJson, numberFormatsJson, title, sheetPerCompany,moveReportOptions, limit);
                }
                else if (functionName == "CreateGroupedReport")
                {
                    CreateGroupedReport(tablesJson, joinsJson, filtersJson, groupsJson, optionsJson, columnFormatsJson, numberFormatsJson, title, sheetPerCompany,moveReportOptions, limit);
                }
                else if (functionName == "MoveReportOptions")
                {
                    MoveReportOptions();
                }
                // The success text is sent after any branch, including a function name that
                // matches none of the four and so runs nothing.
                SendFunctionResponse(args, "Function call succeeded");
            }
            catch (Exception ex)
            {
                // Any exception thrown by a delegate ends here, and its message is appended to the
                // failure text that goes back with the original args.
                string errorMsg = "Function call failed: " + ex.Message;
                SendFunctionResponse(args, errorMsg);
            }
        }
    }
}
