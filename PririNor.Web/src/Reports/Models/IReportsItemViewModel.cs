/*
 * Describes the read-only shape shared by folder and report entries in report lists; Type tells
 * which one an item is, and the time fields may be null.
 */
using System;
using System.Reflection;

namespace PririNor.Web.Areas.Reports.Models
{
  [Obfuscation(Exclude = true)]
  public interface IReportsItemViewModel
  {
    Guid Id { get; }
    string Name { get; }
    string Description { get; }
    string Status { get; }
    string DataSource { get; }
    string Company { get; }
    DateTime? Time { get; }
    string Duration { get; }
    DateTime? Published { get; }
    string OwnerName { get; }
    ReportVersionViewModel CurrentVersion { get; }
    ReportsItemViewModelType Type { get; }
  }

  public enum ReportsItemViewModelType
  {
    Folder,
    Report
  }
}
