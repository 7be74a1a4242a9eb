/*
 * Sorts connector SKU strings into per-platform lists and carries organization and user details
 * alongside them. The constructor creates every list empty and MapSKUs only appends, so calling it
 * twice accumulates entries instead of replacing them.
 */
using System;
using System.Collections.Generic;

namespace GartaDex
{
    public class PlatformConnectorHelper
    {
        public List<string> BCConnectors { get; set; }
        public List<string> NAVConnectors { get; set; }
        public List<string> GPConnectors { get; set; }
        public List<string> UniversalConnectors { get; set; }
        public List<string> FSCMConnectors { get; set; }
        public List<string> EnterpriseConnectors { get; set; }

        public List<string> BudgetsConnectors { get; set; }

        public string HomeOrg { get; set; }

        public string Org { get; set; }

        public string OrgId { get; set; }

        public string UserEmail { get; set; }


        public PlatformConnectorHelper()
        {
            BCConnectors = new List<string>();
            NAVConnectors = new List<string>();
            GPConnectors = new List<string>();
            UniversalConnectors = new List<string>();
            FSCMConnectors = new List<string>();
            EnterpriseConnectors = new List<string>();
            BudgetsConnectors = new List<string>();
        }

        public void MapSKUs(List<string> connectors)
        {
            // A null list argument throws when enumerated, and a null element throws at ToUpper.
            foreach (var connector in connectors)
            {
                // Upper-casing makes the match case-insensitive, and the upper-cased form is what
                // gets stored, e.g. "x-navconn-1" is stored as "X-NAVCONN-1".
                var catConnector = connector.ToUpper();

                // The checks run in order and the first match wins, so a SKU containing both
                // "NAVCONN" and "GPCONN" lands only in NAVConnectors; SKUs matching nothing are
                // dropped.
                if (catConnector.Contains("NAVCONN"))
                {
                    NAVConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("UNICONN"))
                {
                    UniversalConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("GPCONN"))
                {
                    GPConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("BCCONN"))
                {
                    BCConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("FSCMCONN"))
                {
                    FSCMConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("TELEMETRY") || catConnector.Contains("ALY-CONN"))
                {
                    // Either TELEMETRY or ALY-CONN places the SKU in EnterpriseConnectors.
                    EnterpriseConnectors.Add(catConnector);
                }
                else if (catConnector.Contains("BUDGETS"))
                {
                    BudgetsConnectors.Add(catConnector);
                }
            }
        }
    }
}
