using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GartaDex;
using GartaDex.Resources;

namespace TalbeTia
{
	/// <summary>
	/// AutoPilot command object.
	/// </summary>
	internal class AutoPilotCommand
	{
		#region Constants

		#region Public Constants

		/// <summary>
		/// File name for the AutoPilot executable.
		/// </summary>
		public const string AutoPilotFilename = "AutoPilot.exe";

		/// <summary>
		/// The character that standard email addresses are guarenteed to contain.
		/// </summary>
		public const string EmailCharacter = "@";

		/// <summary>
		/// Characters that email addresses can be separated by.
		/// </summary>
		public const char EmailSeparator = ';';

		/// <summary>
		/// Replacement characters for quotation characters in arguments.
		/// </summary>
		public const string QuoteReplacement = "&quot;";

		#endregion Public Constants

		#region Internal Constants

		/// <summary>
		/// Command code for specifying background processing.
		/// </summary>
		public const string RunInBackgroundCode = "RUNINBACKGROUND";

		#endregion Internal Constants

		#region Private Constants

		/// <summary>
		/// Command code for the input file path.
		/// </summary>
		private const string InputCode = "I";

		/// <summary>
		/// Command code for the output file path.
		/// </summary>
		private const string OutputCode = "O";

		/// <summary>
		/// Command code for the task mode.
		/// </summary>
		private const string ModeCode = "M";

		/// <summary>
		/// Command code for the debug path.
		/// </summary>
		private const string DebugCode = "D";

		/// <summary>
		/// Command code for the log file path.
		/// </summary>
		private const string LogFileCode = "L";

		/// <summary>
		/// Command code for the email recipient.
		/// </summary>
		private const string EmailCode = "E";

		/// <summary>
		/// Command code for the batch range.
		/// </summary>
		private const string BatchCode = "X";

		/// <summary>
		/// Command code for the parameters.
		/// </summary>
		private const string ParametersCode = "P";

		/// <summary>
		/// Command code that specifies sending email with SSL.
		/// </summary>
		private const string SmtpCode = "S";

		/// <summary>
		/// Command code for the specified email body.
		/// </summary>
		private const string EmailBodyCode = "B";

		/// <summary>
		/// Command code for the specified email subject.
		/// </summary>
		private const string EmailSubjectCode = "U";

		/// <summary>
		/// Command code that specifies the email should not contain the report.
		/// </summary>
		private const string NotificationOnlyCode = "N";

		/// <summary>
		/// Command code that specifies the report should not include any hidden columns or rows.
		/// </summary>
		private const string RemoveHiddenElementsCode = "R";
		
		/// <summary>
		/// Command code that specifies the id of the source application initiating the AutoPilot process.
		/// </summary>
		private const string IdCode = "ID";

		/// <summary>
		/// Indicates the beginning of a command line switch.
		/// </summary>
		private const string Switch = "/";

		/// <summary>
		/// A regex pattern that matches valid command line arguments.
		/// </summary>
		private const string ParsePattern = "/(?<code>[\\w]+)([\\s]+(?<argument>\"([^\"]|\"\")*\"|[^/\\s]{1}[\\S]*))*";

		/// <summary>
		/// Name of the group that component parts of the command line switch are matched to.
		/// </summary>
		private const string CodeGroupName = "code";

		/// <summary>
		/// Name of the group that switch arguments are matched to.
		/// </summary>
		private const string ArgumentGroupName = "argument";

		#endregion Private Constants

		#endregion Constants

		#region Attributes

		#region Private Attributes

		/// <summary>
		/// Path of the file to be processed with AutoPilot.
		/// </summary>
		private string myInputPath;

		/// <summary>
		/// Path to where AutoPilot should write the specified output to.
		/// </summary>
		private string myOutputPath;

		/// <summary>
		/// Path of the file to log AutoPilot activity to.
		/// </summary>
		private string myLogFilePath;

		/// <summary>
		/// Lists of email addresses that the completed AutoPilot process will be sent to.
		/// </summary>
		private string myEmailList;

		/// <summary>
		/// Range in JRBatch that contains a list of email addresses that the completed AutoPilot process will be sent to.
		/// </summary>
		private string myEmailRange;

		/// <summary>
		/// Range in JRBatch that will be processed.
		/// </summary>
		private string myBatchRange;

		/// <summary>
		/// Values to override parameter values in the report specified by <see cref="InputPath"/> if it is a JET or WDB file.
		/// </summary>
		private ParameterPairCollection myParameters;

		#endregion Private Attributes

		#endregion Attributes

		#region Properties

		#region Public Properties

		/// <summary>
		/// Path of the file to be processed with AutoPilot.
		/// </summary>
		public string InputPath
		{
			// Never returns null. A missing or null-assigned path reads back as an empty string,
			// which ToString then omits.
			get { return myInputPath ?? (myInputPath = string.Empty); }
			set { myInputPath = value; }
		}

		/// <summary>
		/// Path to where AutoPilot should write the specified output to.
		/// </summary>
		public string OutputPath
		{
			get { return myOutputPath ?? (myOutputPath = string.Empty); }
			set { myOutputPath = value; }
		}

		/// <summary>
		/// AutoPilot task mode.
		/// </summary>
		internal AutoPilotModes Mode { get; set; }

		/// <summary>
		/// Indicates whether activity should also be written to the log at <see cref="LogFilePath"/>
		/// at a more verbose level of detail.
		/// </summary>
		public bool Debug { get; set; }

		/// <summary>
		/// Path of the file to log AutoPilot activity to.
		/// </summary>
		public string LogFilePath
		{
			get { return myLogFilePath ?? (myLogFilePath = string.Empty); }
			set { myLogFilePath = value; }
		}

        /// <summary>
        /// Indicates whether activity should be logged.
        /// </summary>
        /// Activity will also be logged if <see cref="Debug"/> is <c>true</c>.
        public bool LoggingEnabled { get; set; }

		/// <summary>
		/// The lists of email addresses that the completed AutoPilot process will be sent to.
		/// </summary>
		public string EmailList
		{
			get { return myEmailList ?? (myEmailList = string.Empty); }
			set { myEmailList = value; }
		}

		/// <summary>
		/// The range in JRBatch that contains a list of email addresses that the completed AutoPilot process will be sent to.
		/// </summary>
		public string EmailRange
		{
			get { return myEmailRange ?? (myEmailRange = string.Empty); }
			set { myEmailRange = value; }
		}

		/// <summary>
		/// Range in JRBatch that will be processed.
		/// </summary>
		public string BatchRange
		{
			get { return myBatchRange ?? (myBatchRange = string.Empty); }
			set { myBatchRange = value; }
		}

		/// <summary>
		/// Indicates whether email should be sent using SSL over SMTP.
		/// </summary>
		public bool EmailUsingSmtp { get; set; }

		/// <summary>
		/// The body of the generated email.
		/// </summary>
		public string EmailBody { get; set; }

		/// <summary>
		/// The subject of the generated email.
		/// </summary>
		public string EmailSubject { get; set; }

		/// <summary>
		/// Indicates where the completed report should be attached to the distributed email.
		/// </summary>
		public bool AttachReportToEmail { get; set; }

		/// <summary>
		/// Indicates whether the report produced will not contain any hidden columns or rows.
		/// </summary>
		/// This is a JApplication specific setting.  It is not supported in Excel.
		public bool RemoveHiddenElements { get; set; }

		/// <summary>
		/// Indicates whether the task should be performed in the background.
		/// </summary>
		public bool RunInBackground { get; set; }

		/// <summary>
		/// Id of the source application that initiates the AutoPilot process.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Values to override parameter values in the report specified by <see cref="InputPath"/> if it is a JET or WDB file.
		/// </summary>
		internal ParameterPairCollection Parameters
		{
			get
			{
				if (myParameters == null)
				{
					// Never returns null. An unset collection becomes an empty one, so callers can
					// read Count without a check.
					myParameters = new ParameterPairCollection(new KeyValuePair<string, string>[0]);
				}

				return myParameters;
			}
			set { myParameters = value; }
		}

		/// <summary>
		/// The absolute path where the AutoPilot.exe resides, or should reside.
		/// </summary>
		public static string AutoPilotPath { get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AutoPilotFilename); } }

		#endregion Public Properties

		#endregion Properties

		#region Construction

		/// <summary>
		/// Creates a new instance of <see cref="AutoPilotCommand"/>.
		/// </summary>
		public AutoPilotCommand()
		{
			// The report is attached unless /N is parsed. ToString writes /N only when this is
			// false.
			AttachReportToEmail = true;
		}

		/// <summary>
		/// Creates a new instance of <see cref="AutoPilotCommand"/> from the specified command line string arguments.
		/// </summary>
		/// <param name="arguments">Command line string arguments.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="arguments"/> is <c>null</c>.</exception>
		/// <exception cref="BelroTiaException"> <paramref name="arguments"/> is not in a valid format.</exception>
		public AutoPilotCommand(string arguments)
			: this()
		{
			// ValidateArgumentString throws unless the pattern matches somewhere. Each match is
			// then one switch with its arguments. Text the pattern never matches, such as anything
			// before the first "/", is skipped rather than rejected.
			for (Match match = ValidateArgumentString(arguments); match.Success; match = match.NextMatch())
			{
				// Upper-casing makes switches case-insensitive, so "/runinbackground" and "/id"
				// match their constants.
				string code = match.Groups[CodeGroupName].Value.ToUpper();
				// Captures holds every argument token after the switch, while the group's Value
				// used below holds only the last one.
				CaptureCollection captures = match.Groups[ArgumentGroupName].Captures;

				if (!ValidateCode(code))
				{
					throw new BelroTiaException(string.Format(StringResources.InvalidAutoPilotSwitchMessage, code));
				}

				// Only /P may carry more than one argument. Any other switch followed by two or
				// more tokens is rejected here.
				if (captures.Count > 1)
				{
					if (code != ParametersCode)
					{
						throw new BelroTiaException(string.Format(StringResources.InvalidArgumentsMessage, code));
					}

					// Parameter names and values alternate, so an odd count leaves a name with no
					// value. For example "/P Year 2020 Region" gives three captures and is
					// rejected.
					if (captures.Count % 2 != 0)
					{
						throw new BelroTiaException(StringResources.InvalidParamaterNumberMessage);
					}

					ParseParameters(captures);
				}
				else
				{
					// For flag switches such as /S or /N the group is empty and Value is an empty
					// string, which those cases ignore.
					ParseArgument(code, match.Groups[ArgumentGroupName].Value);
				}
			}
		}

		#endregion

		#region Methods

		#region Public Methods

		/// <summary>
		/// Parses the <see cref="commandLine"/> argument into an array representing its component arguments.
		/// </summary>
		/// <param name="commandLine">The string that represents all the command line arguments.</param>
		/// <returns>An array containing the command line arguments passed in.</returns>
		public static string[] SplitCommandLine(string commandLine)
		{
			// Empty input also throws ArgumentNullException, not only null. A whitespace-only
			// string does not match and yields an empty array.
			if (string.IsNullOrEmpty(commandLine))
			{
				throw new ArgumentNullException("commandLine");
			}

			var args = new List<string>();

			if (Regex.IsMatch(commandLine, "((^[\\s]*|[\\s]+)(?<argument>\"([^\"]|\"\")+\")|(^[\\s]*|[\\s]+)(?<argument>[^\\s]+))+"))
			{
				// The outer "+" repeats over the whole line, so every token becomes a separate
				// capture of the one "argument" group, in order. A double-quoted token may hold
				// spaces and doubled quotes and stays one capture: a "b c" yields two captures.
				var match = Regex.Match(commandLine, "((^[\\s]*|[\\s]+)(?<argument>\"([^\"]|\"\")+\")|(^[\\s]*|[\\s]+)(?<argument>[^\\s]+))+");

				args.AddRange(match.Groups[ArgumentGroupName].Captures.Cast<Capture>().Select(capture => StringExtensions.Unquote(capture.Value, "\"")));
			}
			return args.ToArray();
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Determines whether the specified command switch code is valid.
		/// </summary>
		/// <param name="code">The command switch code to check.</param>
		/// <returns><c>true</c> if <paramref name="code"/> is a valid command switch code; otherwise <c>false</c>.</returns>
		private bool ValidateCode(string code)
		{
			switch (code)
			{
				case InputCode:
				case OutputCode:
				case ModeCode:
				case DebugCode:
				case LogFileCode:
				case EmailCode:
				case BatchCode:
				case ParametersCode:
				case SmtpCode:
				case EmailBodyCode:
				case EmailSubjectCode:
				case NotificationOnlyCode:
				case RemoveHiddenElementsCode:
				case RunInBackgroundCode:
				case IdCode:
                    return true;
			}

			return false;
		}

		/// <summary>
		/// Parses specified <see cref="code"/> argument into the corresponding property of this object instance.
		/// </summary>
		/// <param name="code">The code of the argument on the command line.</param>
		/// <param name="value">The value of the specified command line argument.</param>
		private void ParseArgument(string code, string value)
		{
			// Every value is unquoted once here before dispatch.
			value = StringExtensions.Unquote(value, "\"");
			switch (code)
			{
				case InputCode:
					ParseInputPath(value);
					break;
				case OutputCode:
					ParseOutputPath(value);
					break;
				case ModeCode:
					ParseMode(value);
					break;
				case DebugCode:
					ParseDebug(value);
					break;
				case LogFileCode:
					ParseLogFilePath(value);
					break;
				case EmailCode:
					ParseEmail(value);
					break;
				case BatchCode:
					ParseBatchRange(value);
					break;
				case SmtpCode:
					EmailUsingSmtp = true;
					break;
				case EmailBodyCode:
					EmailBody = value;
					break;
				case EmailSubjectCode:
					EmailSubject = value;
					break;
				case NotificationOnlyCode:
					AttachReportToEmail = false;
					break;
				case RemoveHiddenElementsCode:
					RemoveHiddenElements = true;
					break;
				case RunInBackgroundCode:
					RunInBackground = true;
					break;
				case IdCode:
					Id = value;
					break;
				case ParametersCode:
					// /P with zero or one argument ends up here, because a single token cannot
					// form a name and value pair.
					throw new BelroTiaException(StringResources.InvalidParamaterNumberMessage);
            }
		}

		/// <summary>
		/// Parses the specified <see cref="captures"/> of parameter names and values and stores the results.
		/// </summary>
		/// <param name="captures">The collection of unparsed parameter names and values.</param>
		private void ParseParameters(CaptureCollection captures)
		{
			// The count is already known to be even, so halving it gives one slot per name and
			// value pair.
			var pairs = new KeyValuePair<string, string>[captures.Count / 2];
			int i = 0;

			string name = string.Empty;
			string value = string.Empty;

			// Parameters need to be unquoted since arguments with whitespace cannot be handled coming back from the AutoPilot executable.
			foreach (Capture capture in captures)
			{
				if (i % 2 == 0)
				{
					name = StringExtensions.Unquote(capture.Value, "\"");
				}
				else
				{
					value = StringExtensions.Unquote(capture.Value, "\"");
					// An odd index closes a pair; for example index 3 stores into slot 1.
					pairs[(i - 1) / 2] = new KeyValuePair<string, string>(name, value);
				}
				i++;
			}

			// A later /P replaces the whole collection instead of adding to it.
			Parameters = new ParameterPairCollection(pairs);
		}

		/// <summary>
		/// Parses <see cref="inputPath"/> into the appropriate property.
		/// </summary>
		/// <param name="inputPath">String to be stored into the appropriate property.</param>
		/// <exception cref="BelroTiaException"><see cref="inputPath"/> is <c>null</c> or empty.</exception>
		private void ParseInputPath(string inputPath)
		{
			if (string.IsNullOrEmpty(inputPath))
			{
				throw new BelroTiaException(StringResources.InputPathMissingMessage);
			}

			InputPath = inputPath;
		}

		/// <summary>
		/// Parses <see cref="outputPath"/> into the appropriate property.
		/// </summary>
		/// <param name="outputPath">String to be stored into the appropriate property.</param>
		/// <exception cref="BelroTiaException"><see cref="outputPath"/> is <c>null</c> or empty.</exception>
		private void ParseOutputPath(string outputPath)
		{
			if (string.IsNullOrEmpty(outputPath))
			{
				throw new BelroTiaException(StringResources.OutputPathMissingMessage);
			}

			OutputPath = outputPath;
		}

		/// <summary>
		/// Parses <see cref="mode"/> into the appropriate property.
		/// </summary>
		/// <param name="mode">String to be stored and converted into the appropriate property.</param>
		/// <exception cref="BelroTiaException"><see cref="mode"/> is not a valid <see cref="AutoPilotModes"/> value.</exception>
		private void ParseMode(string mode)
		{
			try
			{
				// Parsing ignores case. Enum.Parse also accepts numeric strings, including numbers
				// with no named member.
				Mode = (AutoPilotModes)Enum.Parse(typeof(AutoPilotModes), mode, true);
			}
			catch (ArgumentException)
			{
				//Because Enum.Parse gives us a bloody hard to read message
				throw new BelroTiaException(string.Format(StringResources.InvalidAutoPilotModeMessage, mode));
			}
		}

		/// <summary>
		/// Parses <see cref="logFilePath"/> into the appropriate properties.
		/// </summary>
		/// <param name="logFilePath">String that will be stored if logging is not enabled or no log file path was supplied yet.</param>
		private void ParseDebug(string logFilePath)
		{
			// The order of /D and /L matters. If /L with a path comes first, /D keeps that path.
			// If /D comes first, a later /L with a non-empty path replaces it.
			Debug = true;

			// The specified log file path will be used ONLY if logging
			// is not enabled, or if LogFilePath was not already supplied.
			if (!LoggingEnabled || string.IsNullOrEmpty(LogFilePath))
			{
				LogFilePath = StringExtensions.Unquote(logFilePath, "\"");
			}
		}

		/// <summary>
		/// Parses <see cref="logFilePath"/> into the appropriate properties.
		/// </summary>
		/// <param name="logFilePath">String that will be stored.</param>
		private void ParseLogFilePath(string logFilePath)
		{
			// /L without an argument only turns logging on and keeps any path an earlier /D
			// supplied.
			LoggingEnabled = true;

			if (!string.IsNullOrEmpty(logFilePath))
			{
				LogFilePath = logFilePath;
			}
		}

		/// <summary>
		/// Parses <see cref="recipients"/> into the appropriate properties.
		/// </summary>
		/// <param name="recipients">String to be stored into the appropriate property.</param>
		/// <exception cref="BelroTiaException"><see cref="recipients"/> is <c>null</c> or empty.</exception>
		private void ParseEmail(string recipients)
		{
			if (string.IsNullOrEmpty(recipients))
			{
				throw new BelroTiaException(StringResources.EmailRecipientMissingMessage);
			}

			// A value without "@" is taken as a JRBatch range holding the addresses, and anything
			// containing "@" is stored as a literal address list. Repeating /E with one of each
			// fills both properties, and ToString writes both back.
			if (!recipients.Contains(EmailCharacter))
			{
				EmailRange = recipients;
			}
			else
			{
				// Ensure that the recipients string does not contain any leading/trailing email recipient delimiters.
				EmailList = recipients.Trim(EmailSeparator);
			}
		}

		/// <summary>
		/// Parses <see cref="range"/> into the appropriate properties.
		/// </summary>
		/// <param name="range">String to be stored into the appropriate property.</param>
		/// <exception cref="BelroTiaException"><see cref="range"/> is <c>null</c> or empty.</exception>
		private void ParseBatchRange(string range)
		{
			if (string.IsNullOrEmpty(range))
			{
				throw new BelroTiaException(StringResources.BatchRangeMissingMessage);
			}

			BatchRange = range;
		}

		/// <summary>
		/// Appends the <see cref="CommandSwitch"/>, any argument, and a trailing space to <see cref="command"/>.
		/// </summary>
		/// <param name="command">The string being passed to the AutoPilot command line.</param>
		/// <param name="code">The <see cref="CommandSwitch"/> associated with <see cref="value"/>.</param>
		/// <param name="value">The switch argument.</param>
		/// Quotation marks are added to arguments that contain a whitespace character.
		private void AppendArgument(StringBuilder command, string code, string value)
		{
			// An empty value drops the switch entirely, so empty paths and unset email text
			// produce no switch at all.
			if (!string.IsNullOrEmpty(value))
			{
				command.Append(" ");
				command.Append(Switch);
				command.Append(code);
				command.Append(" ");
				command.Append(value.Quote("\""));
			}
		}

        /// <summary>
        /// Appends the <see cref="CommandSwitch"/>, any argument, and a trailing space to <see cref="command"/>.
        /// </summary>
        /// <param name="command">The string being passed to the AutoPilot command line.</param>
        /// <param name="code">The <see cref="CommandSwitch"/> associated with <see cref="value"/>.</param>
        /// <param name="value">The switch argument.</param>
        /// <param name="shouldAppend">Indicates whether the switch is appended at all.</param>
        /// Quotation marks are added to arguments that contain a whitespace character.
        private void AppendArgument(StringBuilder command, string code, string value, bool shouldAppend)
		{
			// Unlike the overload above, the switch is written even with no value, which is how
			// flag switches like /S and /N are emitted.
			if (shouldAppend)
			{
				command.Append(" ");
				command.Append(Switch);
				command.Append(code);

				if (!string.IsNullOrEmpty(value))
				{
					command.Append(" ");
					command.Append(value.Quote("\""));
				}
			}
		}

		/// <summary>
		/// Appends each parameter in <see cref="Parameters"/> followed by the value to <see cref="command"/> and a trailing space.
		/// </summary>
		/// <param name="command">The string being passed to the AutoPilot command line.</param>
		private void AppendParameters(StringBuilder command)
		{
			// Written as one /P followed by alternating names and values, the layout the parser's
			// even-count check expects. Nothing is written for an empty collection.
			if (Parameters.Count > 0)
			{
				command.Append(" ");
				command.Append(Switch);
				command.Append(ParametersCode);

				foreach (var parameter in Parameters)
				{
					command.Append(" ");
					command.Append(parameter.Key.Quote("\""));
					command.Append(" ");
					command.Append(parameter.Value.Quote("\""));
				}
			}
		}

		/// <summary>
		/// Validates <see cref="arguments"/> are in a valid format.
		/// </summary>
		/// <param name="arguments">The string of arguments to apply to the command line.</param>
		/// <exception cref="BelroTiaException"> <paramref name="arguments"/> is not in a valid format.</exception>
		private Match ValidateArgumentString(string arguments)
		{
			// A quoted argument may contain whitespace and doubled quotes; an unquoted one ends at
			// the first whitespace.
			var parser = new Regex(ParsePattern);

			// Null input also fails here, with BelroTiaException.
			if (string.IsNullOrEmpty(arguments) || !parser.IsMatch(arguments))
			{
				throw new BelroTiaException(string.Format(StringResources.InvalidAutoPilotArgumentsMessage, arguments));
			}

			// Only the first match is returned; the constructor advances with NextMatch.
			return parser.Match(arguments);
		}

		#endregion Private Methods

		#region Overrides

		/// <summary>
		/// Formats the command in string form.
		/// </summary>
		/// <returns>A legal string for an AutoPilot command.</returns>
		public override string ToString()
		{
			var command = new StringBuilder();

			// Mode is always written, since an enum's name or number is never empty.
			AppendArgument(command, ModeCode, Mode.ToString());
			AppendArgument(command, InputCode, InputPath);
			AppendArgument(command, OutputCode, OutputPath);

			// /D and /L both carry LogFilePath, so with both flags on, the same path appears twice
			// and parsing restores it in either order.
			AppendArgument(command, DebugCode, LogFilePath, Debug);
			AppendArgument(command, LogFileCode, LogFilePath, LoggingEnabled);

			// A range and a list both go out under /E, and on parsing they are told apart again by
			// the "@" test.
			AppendArgument(command, EmailCode, EmailRange);
			AppendArgument(command, EmailCode, EmailList);

			AppendArgument(command, BatchCode, BatchRange);
			AppendArgument(command, SmtpCode, string.Empty, EmailUsingSmtp);
			AppendArgument(command, EmailBodyCode, EmailBody);
			AppendArgument(command, EmailSubjectCode, EmailSubject);
			AppendArgument(command, NotificationOnlyCode, string.Empty, !AttachReportToEmail);
			AppendArgument(command, RemoveHiddenElementsCode, string.Empty, RemoveHiddenElements);
			AppendArgument(command, RunInBackgroundCode, string.Empty, RunInBackground);
			AppendArgument(command, IdCode, Id);

			AppendParameters(command);

			// Each switch starts with a space, so Trim removes the leading one.
			return command.ToString().Trim();
		}

		#endregion Overrides

		#endregion Methods

	}
}
