/*
 * Builds HTML email messages for a web portal invitation, budget reminders, budget owner changes
 * and budget assignment notifications by filling the format-string constants below with
 * string.Format and StringBuilder. The public methods check their arguments, take captions from
 * StringResources and return a MessageInfo, or hand back a subject and body through out
 * parameters. Assignment emails take the longest path. CreateAssignmentEmails maps each
 * AssignmentEmailInfo through CreateBudgetAssignmentUserMessageEmail, which stacks table rows for
 * the title, message, comments, instructions, details and button. BuildBudgetAssignmentEmail and
 * BuildEmail then wrap those rows in a header, a white body, a footer and an html page that
 * carries GlobalStyle. The class keeps no state beyond constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Telrirex.Services.Shared.Models.Budgeting;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Resources;
using System.Text;

namespace Telrirex.Services
{
	internal class EmailFactory
    {
        /// <summary>
        /// BuildEmail embeds this in the head of every page it produces; the .font-* selectors here
        /// are the classes that the FontXxxClassName constants put on td cells.
        /// </summary>
        private const string GlobalStyle = @"
			body { font-size: 14px; line-height: 16.8px; font-family: 'Open Sans', Helvetica, Arial, sans-serif; }
			a, a:visited, a:hover, a:active {color: #fff;}
			.font-h2 { font-size: 21px; line-height: 18px; font-weight: 400; }
			.font-h3 { font-size: 17px; line-height: 21px; font-weight: 400; }
			.font-paragraph { font-size: 14px; line-height: 22px; font-weight: 500; }
			.font-note { font-size: 12px; line-height: 22px; font-weight: 500; color: #3D3F47; }
			.font-title { font-size: 14px; line-height: 22px; font-weight: 600; }";

        private const string FontH2ClassName = "font-h2";
        private const string FontH3ClassName = "font-h3";
        private const string FontParagraphClassName = "font-paragraph";
        private const string FontNoteClassName = "font-note";
        private const string FontTitleClassName = "font-title";

        /// <summary>
        /// The *Html constants are composite format strings. {0} is usually a style, {1} an href,
        /// class or content, and {2} the content, so the argument order in each string.Format call
        /// must match its template.
        /// </summary>
        private const string TableButtonHtml = "<div style=\"padding: 16px 0;\"><a style=\"{0}\" href =\"{1}\">{2}</a></div>";
		private const string AnchorHtml = "<a target=\"_blank\" style=\"{0}\" href=\"{1}\">{2}</a>";
		private const string EmailButtonHtml = "<br /><br /><a style=\"{0}\" href =\"{1}\">{2}</a>";
        private const string EmailButtonStyle = "font-family: Helvetica, Arial, sans-serif; display: inline-block; box-sizing: border-box; line-height: 20px; font-size: 16px; color: #fff; text-decoration: none; text-align: center; border-radius: 5px; background-color: #488fcd; margin: 0; border-color: #488fcd; border-style: solid; border-width: 10px 20px;";
        private const string TableButtonStyle = "display: inline-block; text-decoration: none !important; text-decoration: none; text-align:center; background: #488fcd; padding: 6px 12px; color: #fff; border: 1px solid #488fcd; border-radius: 2px; outline: none; font-size: 14px; line-height: 22.4px; font-weight: 600;";

		private const string LabelHtml = "<span style=\"{0}\">{1}</span>";
		private const string LabelStyle = "font-family: Helvetica, Arial, sans-serif; font-size:16px";

        private const string MessageLabelHtml = "<br /><br /><span style=\"{0}\">{1}</span>";
        private const string MessageLabelStyle = "font-family: Helvetica, Arial, sans-serif; font-size:14px";

        private const string HrHtml = "<br><br><hr>";
        private const string BrHtml = "<br>";

		/// <summary>
		/// BuildChangeTable uses this to show a replaced value grayed out and struck through next
		/// to its new value.
		/// </summary>
		private const string StrikeThroughHtml = "<span style=\"text-decoration:line-through; color: #ccc;\">{0}</span>";

		/// <summary>
		/// TableHtml takes width, style and inner rows in that order; callers pass an empty width
		/// where the table should size to its content.
		/// </summary>
		private const string TableHtml = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"{0}\" style=\"{1}\">{2}</table>";
		private const string TrHtml = "<tr>{0}</tr>";
		private const string TdHtml = "<td style=\"{0}\" class=\"{1}\">{2}</td>";
        private const string DivHtml = "<div style=\"{0}\">{1}</div>";

        /// <summary>
        /// An empty cell with only this bottom border acts as a horizontal rule between sections;
        /// see BuildSeparatorRow.
        /// </summary>
        private const string TdBorderStyle = "border-bottom: 1px solid #eee;";
		/// <summary>
		/// The Green paddings are 16px and the Purple ones 8px; larger gaps separate sections and
		/// smaller gaps sit inside a section.
		/// </summary>
		private const string GreenVerticalPadding = "padding: 16px 0;";
        private const string GreenTopPadding = "padding-top: 16px;";
        private const string GreenBottomPadding = "padding-bottom: 16px;";
        private const string PurpleBottomPadding = "padding-bottom: 8px;";
        private const string PurpleTopPadding = "padding-top: 8px;";

		private const string ColorShakespeare = "#488fcd";
		private const string ColorGallery = "#eee";
		private const string ColorWhite = "#fff";

		/// <summary>
		/// Builds one message per entry. ToList runs the projection at once, so every body is
		/// built, and any failure surfaces, inside this call rather than when the caller
		/// enumerates. Without assignmentRedirectUri no message gets a button.
		/// </summary>
		public static List<MessageInfo> CreateAssignmentEmails(IEnumerable<AssignmentEmailInfo> emailInfos, Localizer localizer, Uri assignmentRedirectUri = null)
		{
			if (emailInfos == null)
			{
				throw new ArgumentNullException("emailInfos");
			}

			if (localizer == null)
			{
				throw new ArgumentNullException("localizer");
			}

			return emailInfos.Select(i => CreateBudgetAssignmentUserMessageEmail(i, assignmentRedirectUri, localizer)).ToList();
		}

		/// <summary>
		/// Recipients and sender come from notificationContext, and currentUserEmailAddress is the
		/// only optional input. The full name goes into the subject as it is, because the subject
		/// is plain text, but it is HTML-encoded wherever it appears in the body.
		/// </summary>
		public static MessageInfo CreateWebPortalInviteEmail(string currentUserFullName, string currentUserEmailAddress, Uri loginRedirectUri, NotificationContext notificationContext)
		{
			if (string.IsNullOrEmpty(currentUserFullName))
			{
				throw new ArgumentNullException("currentUserFullName");
			}

			if (loginRedirectUri == null)
			{
				throw new ArgumentNullException("loginRedirectUri");
			}

			if (notificationContext == null)
			{
				throw new ArgumentNullException("notificationContext");
			}

			var toList = notificationContext.To.Select(t => new EmailAddress(t)).ToList();
			var to = toList.ToArray();
			var from = new EmailAddress(notificationContext.From);

			const string productName = "Jet Hub";

			var subject = string.Format(StringResources.JetWebPortalInviteSubject, currentUserFullName, productName);

			// The welcome caption gets a trailing period appended after formatting.
			var welcomeMessage = $"{string.Format(StringResources.JetWebPortalWelcomeMessageV1, productName)}.";
			var fromMessage = string.Format(StringResources.JetWebPortalInviteEmailMessage, WebUtility.HtmlEncode(currentUserFullName), productName);
			var clickLink = StringResources.JetWebPortalInviteLoginMessage;

			var contactMessage = string.Format(StringResources.JetWebPortalInviteContactMessage, productName);

			var helpMessage = string.Format(StringResources.JetWebPortalInviteHelpMessageV1, productName);
			var overviewCaption = StringResources.JetWebPortalOverviewHelpCaptionV1;
            var webReportsCaption = string.Format(StringResources.JetWebPortalRunReportsHelpCaptionV1, productName);
            var schedulerCaption = StringResources.JetWebPortalSchedulerHelpCaptionV1;

            // The body order is welcome line, sender message, login prompt, accept button linking
            // to loginRedirectUri, rule, and contact prompt; the contact name follows below.
            var sb = new StringBuilder()
					.AppendFormat(LabelHtml, LabelStyle, welcomeMessage)
                    .AppendFormat(MessageLabelHtml, MessageLabelStyle, fromMessage)
                    .AppendFormat(MessageLabelHtml, MessageLabelStyle, clickLink)
					.AppendFormat(EmailButtonHtml, EmailButtonStyle, loginRedirectUri, StringResources.AcceptInvitationCaption) // Accept Invitation Button
					.Append(HrHtml)
                    .AppendFormat(MessageLabelHtml, MessageLabelStyle, contactMessage)
					.Append(BrHtml);

			// With an address, the contact name becomes a mailto link. A null, empty or whitespace
			// address leaves the encoded name as plain text.
			if (!string.IsNullOrWhiteSpace(currentUserEmailAddress))
			{
				sb.AppendFormat(AnchorHtml, LabelStyle, WebUtility.HtmlEncode($"mailto:{currentUserEmailAddress}"), WebUtility.HtmlEncode(currentUserFullName));
			}
			else
			{
				sb.AppendFormat(LabelHtml, LabelStyle, WebUtility.HtmlEncode(currentUserFullName));
			}
			// The closing help section holds three numbered links, each opening in a new tab and
			// labelled with the captions read above.
			sb.Append(HrHtml) // <HR>
					.AppendFormat(MessageLabelHtml, MessageLabelStyle, helpMessage)
					.Append(BrHtml)
					.AppendFormat("1. <a target=\"_blank\" style=\"{0}\" href=\"{1}\">{2}</a>", LabelStyle, "https://go.product-help.example/portaloverview", overviewCaption)
					.Append(BrHtml)
					.AppendFormat("2. <a target=\"_blank\" style=\"{0}\" href=\"{1}\">{2}</a>", LabelStyle, "https://go.product-help.example/webreports", webReportsCaption)
					.Append(BrHtml)
					.AppendFormat("3. <a target=\"_blank\" style=\"{0}\" href=\"{1}\">{2}</a>", LabelStyle, "https://go.product-help.example/jetwebportalscheduler", schedulerCaption);

			var body = sb.ToString();

			return new MessageInfo(to, from, subject, body);
		}

        /// <summary>
        /// Returns the subject and body through out parameters instead of a MessageInfo, so
        /// recipients and sender are left to the caller. BeforeDeadline selects the "before" texts;
        /// any other type selects the "after" texts, for both the subject and the body.
        /// </summary>
        public static void CreateBudgetReminderEmail(BudgetNotificationType budgetNotificationType, string assignmentRedirectTemplate, out string subject, out string body)
        {
            if (string.IsNullOrEmpty(assignmentRedirectTemplate))
            {
                throw new ArgumentNullException("assignmentRedirectTemplate");
            }
            
            var notificationMessage = budgetNotificationType == BudgetNotificationType.BeforeDeadline ? StringResources.BudgetReminderBeforeEmailMessageV1 : StringResources.BudgetReminderAfterEmailMessage;

            var sb = new StringBuilder()
                .AppendFormat(LabelHtml, LabelStyle, notificationMessage);

            // The template string goes into the button href unchanged; any filling in of the
            // template is left to the caller.
            sb.AppendFormat(EmailButtonHtml, EmailButtonStyle, assignmentRedirectTemplate, StringResources.ViewAssignmentClick);

            body = sb.ToString();
            subject = budgetNotificationType == BudgetNotificationType.BeforeDeadline ? StringResources.BudgetReminderBeforeEmailSubject : StringResources.BudgetReminderAfterEmailSubject;
        }

        /// <summary>
        /// Both ids must be positive and become the recipient (the old owner) and the sender (the
        /// admin), and both names must be non-blank. The body is a single label with no link.
        /// </summary>
        public static MessageInfo CreateBudgetOwnerRemovedEmail(
            string budgetName, long oldOwnerId,
            long currentAdminId, string currentAdminFullName)
        {
            if (string.IsNullOrWhiteSpace(budgetName))
            {
                throw new ArgumentNullException("budgetName");
            }

            if (oldOwnerId <= 0)
            {
                throw new ArgumentOutOfRangeException("oldOwnerId");
            }

            if (currentAdminId <= 0)
            {
                throw new ArgumentOutOfRangeException("currentAdminId");
            }

            if (string.IsNullOrWhiteSpace(currentAdminFullName))
            {
                throw new ArgumentNullException("currentAdminFullName");
            }

            var to = new EmailAddress(oldOwnerId);
            var from = new EmailAddress(currentAdminId);

            var subject = string.Format(StringResources.BudgetOwnerRemovedEmailSubjectMessage, currentAdminFullName, budgetName);

            // The names are HTML-encoded for the body but left raw in the plain-text subject
            // above.
            var notificationMessage = string.Format(StringResources.BudgetOwnerRemovedEmailBodyMessage, WebUtility.HtmlEncode(currentAdminFullName), WebUtility.HtmlEncode(budgetName));

            var sb = new StringBuilder()
                .AppendFormat(LabelHtml, LabelStyle, notificationMessage);

            return new MessageInfo(new[] { to }, from, subject, sb.ToString());
        }

        /// <summary>
        /// Same checks and layout as the owner-removed email, plus a required budgetUri that the
        /// View Budget button links to; the message goes to the new owner.
        /// </summary>
        public static MessageInfo CreateBudgetOwnerAddedEmail(
            string budgetName, long currentAdminId, string currentAdminFullName,
            long newOwnerId, Uri budgetUri)
        {
            if (string.IsNullOrWhiteSpace(budgetName))
            {
                throw new ArgumentNullException("budgetName");
            }

            if (currentAdminId <= 0)
            {
                throw new ArgumentOutOfRangeException("currentAdminId");
            }

            if (string.IsNullOrWhiteSpace(currentAdminFullName))
            {
                throw new ArgumentNullException("currentAdminFullName");
            }

            if (newOwnerId <= 0)
            {
                throw new ArgumentOutOfRangeException("newOwnerId");
            }

            if (budgetUri == null)
            {
                throw new ArgumentNullException("budgetUri");
            }

            var to = new EmailAddress(newOwnerId);
            var from = new EmailAddress(currentAdminId);

            var subject = string.Format(StringResources.BudgetOwnerAddedEmailSubjectMessage, currentAdminFullName, budgetName);

            var notificationMessage = string.Format(StringResources.BudgetOwnerAddedEmailBodyMessage, WebUtility.HtmlEncode(currentAdminFullName), WebUtility.HtmlEncode(budgetName));
            
            var sb = new StringBuilder()
                .AppendFormat(LabelHtml, LabelStyle, notificationMessage)
                .AppendFormat(EmailButtonHtml, EmailButtonStyle, budgetUri, StringResources.ViewBudgetCaption);

            return new MessageInfo(new[] { to }, from, subject, sb.ToString());
        }

        /// <summary>
        /// Builds one assignment notification. The rows are collected in messageBuilder and body,
        /// then wrapped in a full-width table and handed to BuildBudgetAssignmentEmail for the page
        /// frame.
        /// </summary>
        private static MessageInfo CreateBudgetAssignmentUserMessageEmail(AssignmentEmailInfo emailNotification, Uri assignmentRedirectUri, Localizer localizer)
        {
            var messageBuilder = new StringBuilder()
                .AppendLine(string.Format(TrHtml, string.Format(TdHtml, GreenBottomPadding, FontParagraphClassName, emailNotification.Message)));

            // A separator comes before the first comment and between comments, but not after the
            // last. With three comments the rows are: separator, c0, separator, c1, separator, c2.
            if (emailNotification.Comments.Any())
            {
                messageBuilder.AppendLine(BuildSeparatorRow());
                emailNotification.Comments.ForEach((c, index) =>
                {
                    messageBuilder.AppendFormat(TrHtml, string.Format(TdHtml, GreenVerticalPadding, string.Empty, BuildBudgetCommentTable(c, localizer)));
                    if (index < emailNotification.Comments.Count - 1)
                    {
                        messageBuilder.AppendLine(BuildSeparatorRow());
                    }
                });
            }

            // Instructions use the same comment-table layout as comments and get their own leading
            // separator.
            if (emailNotification.Instructions != null)
            {
                messageBuilder.AppendLine(BuildSeparatorRow());
                messageBuilder.AppendFormat(
                    TrHtml,
                    string.Format(TdHtml, GreenVerticalPadding, string.Empty, BuildBudgetCommentTable(emailNotification.Instructions, localizer)));
            }

            // The title row goes first, so it sits above the message, comment and instruction rows
            // built earlier. With no previous state, the previous name is null and only the new
            // name is shown.
            var body = new StringBuilder()
                .Append(BuildBudgetAssignmentNameTableRow(emailNotification.AssignmentName, emailNotification.PreviousState?.Name))
                .Append(messageBuilder.ToString());

            // The details table appears only when there is a current state; the previous state, if
            // any, supplies the struck-through old values.
            if (emailNotification.CurrentState != null)
            {
                body.AppendLine(BuildSeparatorRow());
                body.AppendFormat(TrHtml, string.Format(TdHtml, GreenVerticalPadding, string.Empty, BuildBudgetAssignmentDetailsTableHtml(localizer, emailNotification.CurrentState, emailNotification.PreviousState)));
            }

            // The button needs both a caption and a redirect uri; if either is missing, the button
            // and its separator are omitted.
            if (!string.IsNullOrEmpty(emailNotification.ButtonCaption) && assignmentRedirectUri != null)
            {
                body.AppendLine(BuildSeparatorRow());
                body.AppendFormat(TrHtml, string.Format(TdHtml, GreenTopPadding, string.Empty, BuildButtonTable(assignmentRedirectUri.ToString(), emailNotification.ButtonCaption)));
            }

            // All rows share one full-width table, because each piece above is a tr.
            var emailBodyTable = string.Format(TableHtml, "100%", string.Empty, body.ToString());

            var formattedBody = BuildBudgetAssignmentEmail(emailBodyTable, emailNotification.BudgetName);

            var to = emailNotification.To.Select(t => new EmailAddress(t)).ToList();
            return new MessageInfo(to, new EmailAddress(emailNotification.From), emailNotification.Subject, formattedBody);
        }

        /// <summary>
        /// A row with a single empty cell whose bottom border draws the divider.
        /// </summary>
        private static string BuildSeparatorRow()
        {
            return string.Format(TrHtml, string.Format(TdHtml, TdBorderStyle, string.Empty, string.Empty));
        }

		/// <summary>
		/// Adds one row per field through BuildBudgetTableRow, which drops any row whose new and
		/// old values are both empty, so a field that was never set simply does not appear.
		/// Attachments come only from the current state, as a comma-separated list of file names
		/// with no old value.
		/// </summary>
		private static string BuildBudgetAssignmentDetailsTableHtml(Localizer localizer, AssignmentState current, AssignmentState previous = null)
		{
			var body = BuildBudgetTableRow(StringResources.StatusSansCaption, GetStatusCaption(current.Status), GetStatusCaption(previous?.Status));

			body += BuildBudgetTableRow(StringResources.ApproverCaption, current.ApproverName, previous?.ApproverName);
			body += BuildBudgetTableRow(StringResources.ContributorCaption, current.ContributorName, previous?.ContributorName);
            body += BuildBudgetTableRow(StringResources.BudgetOwnerCaption, current.OwnerName, previous?.OwnerName);

			// The deadline is rendered from both its day and time parts through the localizer, for
			// the current state and, when present, the previous one.
			string previousDeadline = previous != null ? localizer.ConvertToString(previous.DeadlineDay, previous.DeadlineTime) : string.Empty;
			body += BuildBudgetTableRow(StringResources.DeadlineCaption, localizer.ConvertToString(current.DeadlineDay, current.DeadlineTime), previousDeadline);
			body += BuildBudgetTableRow(StringResources.BudgetAmountCaption, localizer.ConvertToString(current.BudgetingAmount), localizer.ConvertToString(previous?.BudgetingAmount));

            if (current.Files != null && current.Files.Any())
            {
                body += BuildBudgetTableRow(StringResources.AttachmentsCaption, string.Join(", ", current.Files.Select(f => f.Name)));
            }

			return string.Format(TableHtml, string.Empty, "text-align: left;", body);
		}

		/// <summary>
		/// Returns an empty string when both values are null or empty. The old value is struck
		/// through only when it is non-null and the new value is null or different. For example,
		/// new "Ann" with old "Bob" shows Ann followed by a struck-out Bob; old "Ann" shows Ann
		/// alone; old null shows only the new value. The label is inserted as given.
		/// </summary>
		private static string BuildBudgetTableRow(string label, string newVal, string oldVal = null)
		{
            if (string.IsNullOrEmpty(newVal) && string.IsNullOrEmpty(oldVal))
            {
                return string.Empty;
            }

			var labelTd = string.Format(TdHtml, string.Empty, FontParagraphClassName, label);
			var valueTable = BuildChangeTable(oldVal != null && (newVal == null || !newVal.Equals(oldVal)), newVal, oldVal, FontTitleClassName);
			var valueTd = string.Format(TdHtml, "padding-left: 24px;", FontTitleClassName, valueTable);

			return string.Format(TrHtml, labelTd + valueTd);
		}

		/// <summary>
		/// The header is the HTML-encoded budget name (empty when null). The footer is a note-style
		/// caption formatted with a fixed product name. The body sits in a padded white table.
		/// </summary>
		private static string BuildBudgetAssignmentEmail(string notificationBody, string budgetName)
		{
			var top = string.Format(TableHtml, "100%", string.Empty, string.Format(TrHtml, string.Format(TdHtml, GreenBottomPadding, FontH2ClassName, WebUtility.HtmlEncode(budgetName ?? string.Empty))));

			var bottom = string.Format(TableHtml, "100%", string.Empty, string.Format(TrHtml, string.Format(TdHtml, GreenTopPadding, FontNoteClassName, string.Format(StringResources.EmailBudgetInfoCaptionV2, "Jet Budgets"))));

			var body = string.Format(TableHtml, "100%", "padding: 16px; background: #fff;", string.Format(TrHtml, string.Format(TdHtml, string.Empty, string.Empty, notificationBody)));

			return BuildEmail(top, body, bottom);
		}

		/// <summary>
		/// Joins the header, body and footer with spaces inside one padded cell on a gray
		/// background, then wraps the result in a full html page whose head holds GlobalStyle, so
		/// the font-* classes used throughout take effect.
		/// </summary>
		private static string BuildEmail(string headerHtml, string bodyHtml, string footerHtml)
		{
			var outerDiv = string.Format(
				DivHtml,
				"background: #eee; min-height: 40vh;",
				string.Format(
					TableHtml,
					"100%",
					"background: #eee;",
					string.Format(TrHtml, string.Format(TdHtml, "padding: 24px;", string.Empty, headerHtml + " " + bodyHtml + " " + footerHtml))));

			return $"<html><head><style type=\"text/css\">{GlobalStyle}</style></head><body>{outerDiv}</body></html>";
		}

		/// <summary>
		/// updatedAssignmentName must be non-null whenever existingAssignmentName is non-empty,
		/// because Equals is then called on it. Otherwise the old title is never shown.
		/// </summary>
		private static string BuildBudgetAssignmentNameTableRow(string updatedAssignmentName, string existingAssignmentName)
		{
			var showOldTitle = !string.IsNullOrEmpty(existingAssignmentName) && !updatedAssignmentName.Equals(existingAssignmentName);

			return BuildNotificationEventTitle(BuildChangeTable(showOldTitle, updatedAssignmentName, existingAssignmentName, FontH2ClassName));

		}

		/// <summary>
		/// The title is nested in its own full-width table, inside a row with 8px of bottom padding
		/// that separates it from the message row.
		/// </summary>
		private static string BuildNotificationEventTitle(string eventTitleHtml)
		{
			var innerTable = string.Format(TableHtml, "100%", string.Empty, string.Format(TrHtml, string.Format(TdHtml, string.Empty, string.Empty, eventTitleHtml)));
			return string.Format(TrHtml, string.Format(TdHtml, PurpleBottomPadding, string.Empty, innerTable));
		}

		/// <summary>
		/// Lays out one comment as three rows: an encoded "user says" caption, a two-cell table
		/// holding the message, and an optional date row.
		/// </summary>
		private static string BuildBudgetCommentTable(Comment comment, Localizer localizer)
		{
			string date = null;

			// Without a date, the date stays null and the date row at the end is skipped.
			if (comment.Date.HasValue)
			{
				date = localizer.ConvertToString(comment.Date.Value);
			}

			// The first, empty cell carries only a 4px left border and draws a vertical bar beside
			// the text. The message is encoded before newlines are replaced, so the inserted br
			// tags are not escaped.
			var commentDiv = new StringBuilder()
				.AppendFormat(TdHtml, $"border-left: 4px solid {ColorShakespeare};", FontH3ClassName, string.Empty)
				.AppendFormat(TdHtml, "padding: 0 48px 0 16px; text-align: left;", FontH3ClassName, WebUtility.HtmlEncode(comment.Message).Replace("\n", BrHtml));

			var commentTable = string.Format(TableHtml, string.Empty, string.Empty, string.Format(TrHtml, commentDiv.ToString()));

			var body = new StringBuilder()
				.AppendFormat(TrHtml, string.Format(TdHtml, PurpleBottomPadding, FontParagraphClassName, string.Format(StringResources.EmailUserSaysCaption, WebUtility.HtmlEncode(comment.From))))
				.AppendFormat(TrHtml, string.Format(TdHtml, string.Empty, string.Empty, commentTable));

            if (!string.IsNullOrEmpty(date))
			{
				body.AppendFormat(TrHtml, string.Format(TdHtml, PurpleTopPadding, FontNoteClassName, date));
			}

			return string.Format(TableHtml, "100%", string.Empty, body.ToString());
		}

		/// <summary>
		/// bgcolor on the cell gives the button its background color in addition to the anchor's
		/// inline style. The href and caption are inserted as given.
		/// </summary>
		private static string BuildButtonTable(string href, string buttonValue)
		{
			return string.Format(
				TableHtml,
				string.Empty,
				string.Empty,
				string.Format(TrHtml, string.Format("<td bgcolor=\"{0}\">{1}</td>", ColorShakespeare, string.Format(AnchorHtml, TableButtonStyle, href, buttonValue))));
		}

		/// <summary>
		/// Puts the new value in the first cell and, when showOldVal is true, the old value struck
		/// through in a second cell padded 8px to the left. Both values are HTML-encoded and null
		/// becomes empty, so callers pass raw text.
		/// </summary>
		private static string BuildChangeTable(bool showOldVal, string newVal = null, string oldVal = null, string fontClass = null)
		{
			var tableContents = new StringBuilder().AppendFormat(TdHtml, string.Empty, fontClass ?? string.Empty, WebUtility.HtmlEncode(newVal ?? string.Empty));

			if (showOldVal)
			{
				tableContents.AppendFormat(TdHtml, "padding-left: 8px;", fontClass ?? string.Empty, string.Format(StrikeThroughHtml, WebUtility.HtmlEncode(oldVal ?? string.Empty)));
			}

			return string.Format(TableHtml, string.Empty, string.Empty, string.Format(TrHtml, tableContents.ToString()));
		}

		/// <summary>
		/// Maps each named status to its caption; null and any status not listed fall through to
		/// the draft caption.
		/// </summary>
		private static string GetStatusCaption(BudgetAssignmentStatus? status)
		{
			switch (status)
			{
				case BudgetAssignmentStatus.InProgress:
					return StringResources.InProgressCaption;
				case BudgetAssignmentStatus.PendingApproval:
					return StringResources.PendingApprovalCaption;
				case BudgetAssignmentStatus.Approved:
					return StringResources.ApprovedCaption;
				case BudgetAssignmentStatus.NotStarted:
					return StringResources.NotStartedCaption;
				case BudgetAssignmentStatus.Complete:
					return StringResources.CompleteCaption;
				default:
					return StringResources.DraftCaption;
			}
		}
    }
}
