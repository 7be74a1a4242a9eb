using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GartaDex;
using GartaDex.Resources;
using Regex = GartaDex.Regex;
using StringExtensions = GartaDex.StringExtensions;

namespace Telrirex.Framework
{
	/// <summary>
	/// A command encapsulation providing parameters for EstimatePilot, building AutoPilot commands and running AutoPilot.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Instances of this class expose properties associated with running AutoPilot.
	/// </para>
	/// </remarks>
	/// <example>Building and running an AutoPilot command:
	/// <code lang="C#">
	/// AutoPilotCommand command = new AutoPilotCommand();
	/// command.InputPath = "inputPath.xls";
	/// command.OutputPath = "outputPath.xls";
	/// command.Mode = AutoPilotModes.Publish;
	/// command.Debug = false;
	/// command.LogFilePath = "logFile.log";
	/// command.EmailList = "recipient@mail.example";
	/// command.EmailCcList = "copy.recipient@mail.example";
	/// command.EmailSubject = "According to all known laws of aviation";
	/// command.EmailUsingSmtp = true;
	/// command.EmailBody = "there is no way a bee should be able to fly";
	/// command.AttachReportToEmail = true;
	/// command.RemoveHiddenElements = true;
	/// command.RunInBackground = false;
	/// Process.Start(AutoPilotCommand.AutoPilotPath, command.ToString());
	/// </code>
	/// </example>
	/// <seealso cref="AutoPilotModes"/>
	public class AutoPilotCommand
	{
		#region Command Codes

		// The command codes
		private const string InputCode = "I";
		private const string OutputCode = "O";
		private const string ModeCode = "M";
		private const string DebugCode = "D";
		private const string LogFileCode = "L";
		private const string EmailCode = "E";
		private const string ErrorLogCode = "EL";
		private const string EmailCcCode = "CC";
		private const string EmailBccCode = "BCC";
		private const string BatchCode = "X";
		private const string ParametersCode = "P";
		private const string SmtpCode = "S";
		private const string M365Code = "M365";
		private const string EmailBodyCode = "B";
		private const string EmailSubjectCode = "U";
		private const string NotificationOnlyCode = "N";
		private const string ErrorLogNotificationCode = "ELN";
		private const string RemoveHiddenElementsCode = "R";
		private const string IdCode = "ID";

		#endregion

		#region Parsing Support

		private const string Switch = "/";

		// Format: /<code> [<argument>]
		//      or /P [<pname1> <pvalue1> ... <pnamen> <pvaluen>]
		private const string ParsePattern = @"/(?<code>[\w]+)([\s]+(?<argument>""([^""]|"""")*""|[^/\s]{1}[\S]*))*";
		private const string CodeGroupName = "code";
		private const string ArgumentGroupName = "argument";
		public const string AutoPilotFilename = "AutoPilot.exe";
		public const string EmailCharacter = "@";
		public const char EmailSeparator = ';';
		public const string QuoteReplacement = "&quot;";
		public const string RunInBackgroundCode = "RUNINBACKGROUND";

		#endregion

		#region Backing Fields

		private string myInputPath;
		private string myOutputPath;
		private string myLogFilePath;
		private string myEmailList;
		private string myCcEmailList;
		private string myBccEmailList;
		private string myEmailRange;
		private string myEmailCcRange;
		private string myEmailBccRange;
		private string myBatchRange;
		private string myEmailErrorLogList;
		private ParameterPairCollection myParameters;
		
		#endregion
		
		#region Properties

		/// <summary>Gets or sets the path of the file for AutoPilot to consume.</summary>
		/// <remarks>Can be either an absolute or relative path.</remarks>
		/// <value>The path of the file for AutoPilot to consume.</value>
		public string InputPath
		{
            get { return myInputPath ?? (myInputPath = string.Empty); }
            set { myInputPath = value; }
		}

		/// <summary>Gets or sets the directory where AutoPilot is to save the output file.</summary>
		/// <remarks>
		/// <note type="caution">
		/// The path must be a directory.
		/// </note>
		/// </remarks>
		/// <value>The directory where AutoPilot is to save the output file.</value>
		public string OutputPath
		{
			get { return myOutputPath ?? (myOutputPath = string.Empty); }
			set { myOutputPath = value; }
		}

		/// <summary>Gets or sets the AutoPilot mode.</summary>
		/// <value>The mode of AutoPilot.</value>
		/// <seealso cref="AutoPilotModes"/>
		internal AutoPilotModes Mode { get; set; }

		/// <summary>Sets debug mode.</summary>
		/// <value><lang cref="true"/> if debugging is enabled; otherwise false.</value>
		public bool Debug { get; set; }

		/// <summary>Gets or sets the physical path of the log file for AutoPilot to use when logging.</summary>
		/// <remarks>Can be either absolute or relative.</remarks>
		/// <value>The physical path of the log file for AutoPilot to use when logging.</value>
		public string LogFilePath
		{
			get { return myLogFilePath ?? (myLogFilePath = string.Empty); }
			set { myLogFilePath = value; }
		}

		/// <summary>Gets or sets whether logging is enabled.</summary>
		/// <value><lang cref="true"/> if logging is enabled; otherwise false.</value>
		public bool LoggingEnabled { get; set; }

		/// <summary>
		/// Gets or sets the To address(es) to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The To address(es) to which an email with the output reports are to be sent.</value>
		public string EmailList
		{
            get { return myEmailList ?? (myEmailList = string.Empty); }
            set { myEmailList = value; }
		}

		/// <summary>
		/// Gets or sets the To address(es) to which an email is sent if any of the output reports have an error.
		/// </summary>
		/// <value>The To address(es) to which an email is sent if any of the output reports have an error.</value>
		public string EmailErrorLogList
		{
			get { return myEmailErrorLogList ?? (myEmailErrorLogList = string.Empty); }
			set { myEmailErrorLogList = value; }
		}

		/// <summary>
		/// Gets or sets the CC address(es) to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The CC address(es) to which an email with the output reports are to be sent.</value>
		public string EmailCcList
		{
			get { return myCcEmailList ?? (myCcEmailList = string.Empty); }
			set { myCcEmailList = value; }
		}

		/// <summary>
		/// Gets or sets the BCC address(es) to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The BCC address(es) to which an email with the output reports are to be sent.</value>
		public string EmailBccList
		{
			get { return myBccEmailList ?? (myBccEmailList = string.Empty); }
			set { myBccEmailList = value; }
		}

		/// <summary>
		/// Gets or sets the To email address range containing addresses to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The To email address range to which an email with the output reports are to be sent.</value>
		public string EmailRange
		{
			get { return myEmailRange ?? (myEmailRange = string.Empty); }
			set { myEmailRange = value; }
		}

		/// <summary>
		/// Gets or sets the CC email address range containing addresses to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The CC email address range to which an email with the output reports are to be sent.</value>
		public string EmailCcRange
		{
			get { return myEmailCcRange ?? (myEmailCcRange = string.Empty); }
			set { myEmailCcRange = value; }
		}

		/// <summary>
		/// Gets or sets the BCC email address range containing addresses to which an email with the output reports are to be sent.
		/// </summary>
		/// <value>The BCC email address range to which an email with the output reports are to be sent.</value>
		public string EmailBccRange
		{
			get { return myEmailBccRange ?? (myEmailBccRange = string.Empty); }
			set { myEmailBccRange = value; }
		}

		/// <summary>
		/// Gets or sets the batch range.
		/// </summary>
		/// <value>The batch range.</value>
		public string BatchRange
		{
			get { return myBatchRange ?? (myBatchRange = string.Empty); }
			set { myBatchRange = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether to attach the report to the email via SMTP.
		/// </summary>
		/// <value>
		/// <lang cref="true">true</lang> if AutoPilot should use SMTP for attaching reports; otherwise, <lang cref="false"/>.
		/// </value>
		public bool EmailUsingSmtp { get; set; }

		/// <summary>
		/// Gets or sets the body of the email to which reports are sent.
		/// </summary>
		/// <value>The body of the email to which reports are sent.</value>
		public string EmailBody { get; set; }

		/// <summary>
		/// Gets or sets either the subject of the email to which reports are sent, or the subject of the report.
		/// </summary>
		/// <value>The either subject of the email to which reports are sent, or the subject of the report.</value>
		public string EmailSubject { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether AutoPilot should attach the output reports to the email.
		/// </summary>
		/// <value>
		/// <lang cref="true">true</lang> if AutoPilot should attach the output reports to the email; otherwise, <lang cref="false"/>.
		/// </value>
		public bool AttachReportToEmail { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether AutoPilot should attach the error log to the email.
		/// </summary>
		/// <value>
		/// <lang cref="true">true</lang> if AutoPilot should attach the error log to the email; otherwise, <lang cref="false"/>.
		/// </value>
		public bool AttachErrorLogToEmail { get; set; }

		/// <summary>If <lang cref="true" /> or set using the /R command: Removes all hidden elements from jRow###.## and jProgress###.## files after report generation.</summary>
		/// <value><lang cref="true" /> if hidden elements from jRow###.## and jProgress###.## 
		/// files are to be removed after report generation; otherwise, <lang cref="false" />.</value>
		public bool RemoveHiddenElements { get; set; }

		/// <summary>If <lang cref="true" /> or set using the /RUNINBACKGROUND command: Offloads the EstimatePilot process to an out-of-process, only running Telrirex.TrayApplication.exe.</summary>
		/// <value><lang cref="true" /> if EstimatePilot is to be run in background mode; otherwise, <lang cref="false" />.</value>
		public bool RunInBackground { get; set; }

		/// <summary>
		/// Id to aid in the correlation of processes. Is flowed to the client and back.
		/// </summary>
		public string Id { get; set; }

		/// <summary>Gets or sets pairs of parameter names and their associated values.</summary>
		/// <value>Pairs of parameter names and their associated values.</value>
		/// <seealso cref="ParameterPairCollection"/>
		internal ParameterPairCollection Parameters
		{
			get { return myParameters ?? (myParameters = new ParameterPairCollection(new KeyValuePair<string, string>[0])); }
			set { myParameters = value; }
		}

		/// <summary>
		/// Gets the AutoPilot path.
		/// </summary>
		/// <value>The AutoPilot path.</value>
		public static string AutoPilotPath
		{
			get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AutoPilotFilename); }
		}
		
		#endregion
		
		#region CTOR

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoPilotCommand"/> class.
		/// </summary>
		public AutoPilotCommand()
		{
			this.AttachReportToEmail = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoPilotCommand"/> class based upon command line arguments.
		/// </summary>
		/// <param name="arguments">The command arguments.</param>
		/// <exception cref="BelroTiaException">Thrown when an attempt is made to create the
		/// instance of the <see cref="AutoPilotCommand"/> class with invalid parameters.</exception>
		public AutoPilotCommand(string arguments) : this()
		{
			for (Match match = ValidateArgumentString(arguments); match.Success ; match = match.NextMatch())
			{
				string current = match.Groups[CodeGroupName].Value.ToUpper();
				CaptureCollection arg = match.Groups[ArgumentGroupName].Captures;

				if (!ValidateCode(current))
				{
					throw new BelroTiaException(
						string.Format(StringResources.InvalidAutoPilotSwitchMessage, current));
				}

				if (arg.Count > 1)
				{
					// This is valid only if it is a parameters pair.
					if (current != ParametersCode)
					{
						throw new BelroTiaException(
							string.Format(StringResources.InvalidArgumentsMessage, current));
					}

					if ((arg.Count % 2) != 0)
					{
						throw new BelroTiaException(StringResources.InvalidParamaterNumberMessage);
					}

					this.ParseParameters(arg);
				}
				else
				{
					this.ParseArgument(current, match.Groups[ArgumentGroupName].Value);
				}
			}
		}

        /// <summary>
        /// Splits a command line into arguments.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The arguments.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if commandLine is null or empty.</exception>
        public static string[] SplitCommandLine(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {
                throw new ArgumentNullException("commandLine");
            }

            var arguments = new List<string>();

            if (Regex.IsMatch(commandLine, @"((^[\s]*|[\s]+)(?<argument>""([^""]|"""")+"")|(^[\s]*|[\s]+)(?<argument>[^\s]+))+"))
            {
                var match = Regex.Match(commandLine, @"((^[\s]*|[\s]+)(?<argument>""([^""]|"""")+"")|(^[\s]*|[\s]+)(?<argument>[^\s]+))+");
                arguments.AddRange(match.Groups[ArgumentGroupName].Captures.Cast<Capture>().Select(capture => StringExtensions.Unquote(capture.Value, "\"")));
            }

            return arguments.ToArray();
        }

		#endregion
		
		#region Private Methods

		// Validates C.
		private bool ValidateCode(string code)
		{
			switch (code)
			{
				case ParametersCode:
				case RemoveHiddenElementsCode:
				case ErrorLogCode:
				case EmailCcCode:
				case RunInBackgroundCode:
				case IdCode:
				case EmailBccCode:
				case ErrorLogNotificationCode:
				case M365Code:
				case BatchCode:
				case EmailBodyCode:
				case EmailSubjectCode:
				case NotificationOnlyCode:
				case SmtpCode:
				case EmailCode:
				case DebugCode:
				case LogFileCode:
				case InputCode:
				case OutputCode:
				case ModeCode:
					return true;
			}

			return false;
		}

		// Parses argument A according to code C.
		private void ParseArgument(string code, string value)
		{
			value = StringExtensions.Unquote(value, "\"");

			switch (code)
			{
				case InputCode:
					this.ParseInputPath(value);
					break;
				case OutputCode:
					this.ParseOutputPath(value);
					break;
				case ModeCode:
					this.ParseMode(value);
					break;
				case DebugCode:
					this.ParseDebug(value);
					break;
				case LogFileCode:
					this.ParseLogFilePath(value);
					break;
				case EmailCode:
					this.ParseEmail(value, MailRecipientType.To);
					break;
				case ErrorLogCode:
					this.EmailErrorLogList = value.Trim(EmailSeparator);
					break;
				case EmailCcCode:
					this.ParseEmail(value, MailRecipientType.Cc);
					break;
				case EmailBccCode:
					this.ParseEmail(value, MailRecipientType.Bcc);
					break;
				case BatchCode:
					this.ParseBatchRange(value);
					break;
				case SmtpCode:
					this.EmailUsingSmtp = true;
					break;
				case EmailBodyCode:
					this.EmailBody = value;
					break;
				case EmailSubjectCode:
					this.EmailSubject = value;
					break;
				case NotificationOnlyCode:
					this.AttachReportToEmail = false;
					break;
				case RemoveHiddenElementsCode:
					this.RemoveHiddenElements = true;
					break;
				case RunInBackgroundCode:
					this.RunInBackground = true;
					break;
				case IdCode:
					this.Id = value;
					break;
				case ErrorLogNotificationCode:
					AttachErrorLogToEmail = value.ToLower().Contains("true");
					break;
				case ParametersCode:
					throw new BelroTiaException(StringResources.InvalidParamaterNumberMessage);
			}
		}

		// Parses the captures to build a series of command parameter pairs.
		private void ParseParameters(CaptureCollection captures)
		{
			KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[captures.Count / 2];
			int used = 0;

			string pname = string.Empty;
			foreach (Capture capture in captures)
			{
                if ((used % 2) == 0)
				{
					pname = StringExtensions.Unquote(capture.Value, "\"");
				}
				else
				{
					string pvalue = StringExtensions.Unquote(capture.Value, "\"");
					parameters[(used - 1) / 2] = new KeyValuePair<string, string>(pname, pvalue);
				}

				used++;
			}

			this.Parameters = new ParameterPairCollection(parameters);
		}

		// Parses input path P into arguments.
		private void ParseInputPath(string inputPath)
		{
			if (string.IsNullOrEmpty(inputPath))
			{
				throw new BelroTiaException(StringResources.InputPathMissingMessage);
			}

			this.InputPath = inputPath;
		}

		// Parses output path P into arguments.
		private void ParseOutputPath(string outputPath)
		{
			if (string.IsNullOrEmpty(outputPath))
			{
				throw new BelroTiaException(StringResources.OutputPathMissingMessage);
			}

			this.OutputPath = outputPath;
		}

		// Parses mode M into arguments.
		private void ParseMode(string mode)
		{
			try
			{
				this.Mode = (AutoPilotModes)Enum.Parse(typeof(AutoPilotModes), mode, true);
			}
			catch (ArgumentException)
			{
				throw new BelroTiaException(string.Format(StringResources.InvalidAutoPilotModeMessage, mode));
			}
		}

		// Parses debug mode P.
		private void ParseDebug(string logFilePath)
		{
			this.Debug = true;
			// Log file should only be parsed here if it is not already set.
			// It should only be set here in the case where it is not, so as to allow overriding of /L by /D.
			if (!this.LoggingEnabled || string.IsNullOrEmpty(this.LogFilePath))
			{
				this.LogFilePath = StringExtensions.Unquote(logFilePath, "\"");
			}
		}

		// Parses log file L into arguments.
		private void ParseLogFilePath(string logFilePath)
		{
			this.LoggingEnabled = true;

			if (!string.IsNullOrEmpty(logFilePath))
			{
				this.LogFilePath = logFilePath;
			}
		}

		// Parses email recipient R of given type M into arguments.
		private void ParseEmail(string recipients, MailRecipientType mailRecipientType)
		{
			if (string.IsNullOrEmpty(recipients))
			{
				throw new BelroTiaException(StringResources.EmailRecipientMissingMessage);
			}

			switch (mailRecipientType)
			{
				case MailRecipientType.To:
					if (!recipients.Contains(EmailCharacter))
					{
						this.EmailRange = recipients;
					}
					else
					{
						this.EmailList = recipients.Trim(EmailSeparator);
					}
					break;

				case MailRecipientType.Cc:
					if (!recipients.Contains(EmailCharacter))
					{
						this.EmailCcRange = recipients;
					}
					else
					{
						this.EmailCcList = recipients.Trim(EmailSeparator);
					}
					break;

				case MailRecipientType.Bcc:
					if (!recipients.Contains(EmailCharacter))
					{
						this.EmailBccRange = recipients;
					}
					else
					{
						this.EmailBccList = recipients.Trim(EmailSeparator);
					}
					break;
			}
		}

		// Parses batch range R into aruments.
		private void ParseBatchRange(string range)
		{
			if (string.IsNullOrEmpty(range))
			{
				throw new BelroTiaException(StringResources.BatchRangeMissingMessage);
			}

			this.BatchRange = range;
		}

		// Appends value V to comand C as argument of code P.
		private void AppendArgument(StringBuilder command, string code, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				command.Append(" ");
				command.Append(Switch);
				command.Append(code);
				command.Append(" ");
				command.Append(StringExtensions.Quote(value, "\""));
			}
		}

		// Appends value V to comand C as argument of code P iff D is set.
		private void AppendArgument(StringBuilder command, string code, string value, bool shouldAppend)
		{
			if (shouldAppend)
			{
				command.Append(" ");
				command.Append(AutoPilotCommand.Switch);
				command.Append(code);
				if (!string.IsNullOrEmpty(value))
				{
					command.Append(" ");
					command.Append(StringExtensions.Quote(value, "\""));
				}
			}
		}

		// Appends the parameter pairs to command C.
		private void AppendParameters(StringBuilder command)
		{
			if (this.Parameters.Count > 0)
			{
				command.Append(" ");
				command.Append(AutoPilotCommand.Switch);
				command.Append(ParametersCode);

				foreach (KeyValuePair<string, string> pair in this.Parameters)
				{
					command.Append(" ");
					command.Append(StringExtensions.Quote(pair.Key, "\""));
					command.Append(" ");
					command.Append(StringExtensions.Quote(pair.Value, "\""));
				}
			}
		}

		// Validates the argument string A.
		private Match ValidateArgumentString(string arguments)
		{
			Regex reg = new Regex(ParsePattern);

			if (string.IsNullOrEmpty(arguments) || !reg.IsMatch(arguments))
			{
				throw new BelroTiaException(string.Format(StringResources.InvalidAutoPilotArgumentsMessage, arguments));
			}

			return reg.Match(arguments);
		}

		#endregion
		
		#region ToString

		/// <summary>
		/// Returns a <see cref="AutoPilotCommand"/> in string format.
		/// </summary>
		/// <returns>A <see cref="AutoPilotCommand"/> in string format.</returns>
		public override string ToString()
		{
			StringBuilder command = new StringBuilder();

			this.AppendArgument(command, ModeCode, this.Mode.ToString());
			this.AppendArgument(command, InputCode, this.InputPath);
			this.AppendArgument(command, OutputCode, this.OutputPath);
			this.AppendArgument(command, DebugCode, this.LogFilePath, this.Debug);
			this.AppendArgument(command, LogFileCode, this.LogFilePath, this.LoggingEnabled);
			this.AppendArgument(command, EmailCode, this.EmailRange);
			this.AppendArgument(command, EmailCode, this.EmailList);
			this.AppendArgument(command, ErrorLogCode, this.EmailErrorLogList);
			this.AppendArgument(command, EmailCcCode, this.EmailCcRange);
			this.AppendArgument(command, EmailCcCode, this.EmailCcList);
			this.AppendArgument(command, EmailBccCode, this.EmailBccRange);
			this.AppendArgument(command, EmailBccCode, this.EmailBccList);
			this.AppendArgument(command, BatchCode, this.BatchRange);
			this.AppendArgument(command, SmtpCode, string.Empty, this.EmailUsingSmtp);
			this.AppendArgument(command, EmailBodyCode, this.EmailBody);
			this.AppendArgument(command, EmailSubjectCode, this.EmailSubject);
			this.AppendArgument(command, NotificationOnlyCode, string.Empty, !this.AttachReportToEmail);
			this.AppendArgument(command, ErrorLogNotificationCode, AttachErrorLogToEmail.ToString());
			this.AppendArgument(command, RemoveHiddenElementsCode, string.Empty, this.RemoveHiddenElements);
			this.AppendArgument(command, RunInBackgroundCode, string.Empty, this.RunInBackground);
			this.AppendArgument(command, IdCode, this.Id);
			// This must be the last argument because it is a flexible number of arguments.
			this.AppendParameters(command);
			return command.ToString().Trim();
		}
		
		#endregion
	}
}
