using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using PririNor.Application;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.AutoPilot {
    /// <summary>
    /// Runs one report: the input workbook is converted and run by the report engine with the
    /// command's parameters as option values, saved to the output path and, when recipients are
    /// given, mailed (SMTP with /S, Outlook otherwise).
    /// </summary>
    internal class AutoPilot {
        /// <summary>
        /// Information when the report ran, Error when the engine reported a failure; the
        /// failure itself is in Exception.
        /// </summary>
        public AutoPilotMessageType? ResultStatus { get; private set; }

        public Exception Exception { get; private set; }

        public void Run(AutoPilotCommand command) {
            JetLogger.Instance.Log();
            command.CheckNotNull(nameof(command));

            if (!File.Exists(command.InputPath)) {
                throw new FileNotFoundException(string.Format(StringResources.FileNotFoundMessage, command.InputPath), command.InputPath);
            }

            JetDataSourceSettings.DataSources.Reload();
            AutoPilotProgram.Log("Running report: " + command.InputPath);
            // The engine matches option values by id: a first conversion counts the options, the second gives each its own.
            var workbook = File.ReadAllBytes(command.InputPath);
            var count = CreateApplication(workbook).ConvertReport(CancellationToken.None).ReportOptions?.Count() ?? 0;
            var converted = CreateApplication(workbook, Enumerable.Range(0, count).Select(i => Guid.NewGuid()).ToArray()).ConvertReport(CancellationToken.None);
            if (converted.Error != null) {
                throw converted.Error.Deserialize();
            }

            var options = converted.ReportOptions.ToList();
            foreach (var option in options) {
                var parameter = command.Parameters.FirstOrDefault(p => p.Key.IsEquivalentTo(option.Title));
                if (parameter.Key != null) option.Value = parameter.Value;
            }

            using (var application = CreateApplication(converted.Workbook)) {
                var result = application.RunReport(CancellationToken.None, command.Debug, true, options);
                if (result.Error != null) {
                    ResultStatus = AutoPilotMessageType.Error;
                    Exception = result.Error.Deserialize();
                    return;
                }

                var outputPath = GetOutputPath(command);
                File.WriteAllBytes(outputPath, result.Workbook);
                AutoPilotProgram.Log("Report saved: " + outputPath);
                SendMail(command, outputPath);
            }

            ResultStatus = AutoPilotMessageType.Information;
        }

        /// <summary>
        /// An existing folder gets a file of the input's name; no output path overwrites the input.
        /// </summary>
        private static string GetOutputPath(AutoPilotCommand command) {
            if (string.IsNullOrEmpty(command.OutputPath)) return command.InputPath;
            return Directory.Exists(command.OutputPath) ? Path.Combine(command.OutputPath, Path.GetFileName(command.InputPath)) : command.OutputPath;
        }

        private static NimbusApplication CreateApplication(byte[] workbook, Guid[] reportOptionIds = null) {
            var dataSources = JetDataSourceSettings.DataSources.Select(d => d.ToSettings()).ToArray();
            var defaultName = dataSources.Length > 0 ? JetDataSourceSettings.DataSources.Default?.Name : null;
            return new NimbusApplication(new NimbusApplicationArgs(CultureInfo.CurrentCulture.LCID, defaultName ?? string.Empty, null, dataSources, workbook,
                                                                   Guid.NewGuid(), reportOptionIds, null, 0, Guid.Empty, false, Guid.Empty));
        }

        private static void SendMail(AutoPilotCommand command, string outputPath) {
            if (string.IsNullOrEmpty(command.EmailList)) return;

            IJetMail mail = command.EmailUsingSmtp ? (IJetMail)SmtpMail.Instance : OutlookMail.Instance;
            mail.Subject = string.IsNullOrEmpty(command.EmailSubject) ? Path.GetFileName(outputPath) : command.EmailSubject;
            mail.Body = command.EmailBody ?? string.Empty;
            AddRecipients(mail, command.EmailList, MailRecipientType.To);
            AddRecipients(mail, command.EmailCcList, MailRecipientType.Cc);
            AddRecipients(mail, command.EmailBccList, MailRecipientType.Bcc);
            if (command.AttachReportToEmail) mail.AttachmentPath = outputPath;
            mail.Send();
            mail.ClearRecipients();
        }

        private static void AddRecipients(IJetMail mail, string list, MailRecipientType type) {
            foreach (var address in list.Split(new[] { AutoPilotCommand.EmailSeparator }, StringSplitOptions.RemoveEmptyEntries)) {
                mail.AddRecipient(address.Trim(), type);
            }
        }
    }
}
