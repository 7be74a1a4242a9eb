/*
 * Pairs a report id with a flag telling whether that report is shared globally.
 */
using System;
using System.Reflection;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class ReportShare
    {
        public Guid Id { get; set; }

        public bool IsSharedGlobally { get; set; }
    }
}
