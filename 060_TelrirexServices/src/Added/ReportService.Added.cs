using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using BelviDor.Database.Entities;
using Microsoft.Identity.Client;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using Telrirex.Services.Shared.Web;

namespace Telrirex.Services
{
    /// <summary>
    /// Paged schedule lists, report access statuses and Microsoft 365 mail of the report service.
    /// </summary>
    internal partial class ReportService
    {
        /// <summary>
        /// The schedules sorted by the request's sort members (property names), then skipped and
        /// taken as it asks; without a request all of them.
        /// </summary>
        public IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false, DataRequest request = null)
        {
            IEnumerable<ScheduledTask> scheduledTasks = ReadScheduledTasks(isAdmin);
            if (request == null)
            {
                return scheduledTasks;
            }

            IOrderedEnumerable<ScheduledTask> sorted = null;
            foreach (Telrirex.Services.Shared.Web.SortMember sortMember in request.SortMembers ?? new List<Telrirex.Services.Shared.Web.SortMember>())
            {
                PropertyInfo property = typeof(ScheduledTask).GetProperty(sortMember.Member, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    continue;
                }

                Func<ScheduledTask, object> key = t => property.GetValue(t);
                bool descending = sortMember.SortDirection == Telrirex.Services.Shared.Web.SortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? scheduledTasks.OrderByDescending(key) : scheduledTasks.OrderBy(key))
                    : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }

            return (sorted ?? scheduledTasks).Skip(request.Skip ?? 0).Take(request.Take ?? int.MaxValue).ToArray();
        }

        public int GetScheduledTasksCount(bool isAdmin = false)
        {
            return ReadScheduledTasks(isAdmin).Count();
        }

        /// <summary>
        /// The status of each report as ReadUserReportAccessStatus gives it; a report that does not
        /// exist faults the call.
        /// </summary>
        public IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<Guid> reportIds)
        {
            return (reportIds ?? Enumerable.Empty<Guid>()).Distinct().ToDictionary(id => id, ReadUserReportAccessStatus);
        }

        /// <summary>
        /// The permission the service's Microsoft 365 mail asks for (as the clients' mail sign-in does).
        /// </summary>
        private static readonly string[] MailScopes = { "mail.send.shared" };

        /// <summary>
        /// Exchanges the code of an administrator's Microsoft 365 sign-in (to the mail application saved with
        /// the SMTP settings) for a token; the signed-in account then sends the service's Microsoft 365 mail.
        /// </summary>
        public bool ProcessAuthorizationCodeForEmail(string authCode)
        {
            using (new TraceActivity("ProcessAuthorizationCodeForEmail", ClassName, "ProcessAuthorizationCodeForEmail"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                AuthenticationResult result;
                try
                {
                    result = GetMailApplication().AcquireTokenByAuthorizationCode(MailScopes, authCode).ExecuteAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is MsalException || ex is ArgumentException)
                {
                    ServiceLogger.LogException(ex, ClassName, "ProcessAuthorizationCodeForEmail");
                    throw new FaultException<Office365AuthCodeToAccessTokenFault>(new Office365AuthCodeToAccessTokenFault());
                }

                JetServicesSettings.Instance.M365AccountId = result.Account.HomeAccountId.Identifier;
                JetServicesSettings.Instance.Save();
                return true;
            }
        }

        /// <summary>
        /// Sends a test mail from the signed-in Microsoft 365 account through Microsoft Graph's sendMail;
        /// false when no account is signed in or the mail is not accepted.
        /// </summary>
        public bool SendTestMicrosoft365Email(string to, string subject, string body)
        {
            using (new TraceActivity("SendTestMicrosoft365Email", ClassName, "SendTestMicrosoft365Email"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                try
                {
                    IConfidentialClientApplication application = GetMailApplication();
                    AuthenticationResult token = application.AcquireTokenSilent(MailScopes, application.GetAccountAsync(JetServicesSettings.Instance.M365AccountId).GetAwaiter().GetResult()).ExecuteAsync().GetAwaiter().GetResult();
                    var sender = new EmailConfiguration.EmailAddress { Address = JetServicesSettings.Instance.M365SenderEmail, Name = JetServicesSettings.Instance.M365SenderEmail };
                    var message = new EmailConfiguration.M365EmailMessage
                    {
                        Message = new EmailConfiguration.Message
                        {
                            Subject = subject,
                            Body = new EmailConfiguration.Body { ContentType = "HTML", Content = body },
                            ToRecipients = entities.GetEmailAddresses(to).Select(a => new EmailConfiguration.ToRecipient { EmailAddress = new EmailConfiguration.EmailAddress { Address = a.Address, Name = a.Name } }).ToList(),
                            From = new EmailConfiguration.From { EmailAddress = sender },
                            Sender = new EmailConfiguration.Sender { EmailAddress = sender }
                        },
                        SaveToSentItems = true
                    };
                    using (var client = new HttpClient())
                    using (var request = new HttpRequestMessage(HttpMethod.Post, string.Format(EmailConfiguration.SendMicrosoft365EmaillEndpoint, token.Account.Username)))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                        request.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(message), Encoding.UTF8, "application/json");
                        return client.SendAsync(request).GetAwaiter().GetResult().IsSuccessStatusCode;
                    }
                }
                catch (Exception ex)
                {
                    ServiceLogger.LogException(ex, ClassName, "SendTestMicrosoft365Email");
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes the signed-in mail account from the token cache; false when none is signed in.
        /// </summary>
        public bool SignOutOfMicrosoft365Email()
        {
            using (new TraceActivity("SignOutOfMicrosoft365Email", ClassName, "SignOutOfMicrosoft365Email"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                if (string.IsNullOrEmpty(JetServicesSettings.Instance.M365AccountId))
                {
                    return false;
                }

                IConfidentialClientApplication application = GetMailApplication();
                IAccount account = application.GetAccountAsync(JetServicesSettings.Instance.M365AccountId).GetAwaiter().GetResult();
                if (account != null)
                {
                    application.RemoveAsync(account).GetAwaiter().GetResult();
                }

                JetServicesSettings.Instance.M365AccountId = string.Empty;
                JetServicesSettings.Instance.Save();
                return true;
            }
        }

        /// <summary>
        /// The mail application saved with the SMTP settings, its token cache kept in the service settings.
        /// </summary>
        private static IConfidentialClientApplication GetMailApplication()
        {
            JetServicesSettings settings = JetServicesSettings.Instance;
            IConfidentialClientApplication application = ConfidentialClientApplicationBuilder.Create(settings.M365ClientID)
                .WithClientSecret(new SmtpSettings(null, null, null, settings.M365Secret).GetDecryptedO365Secret())
                .WithTenantId(settings.M365TenantID)
                .WithRedirectUri(settings.M365RedirectURI)
                .Build();
            application.UserTokenCache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(string.IsNullOrEmpty(settings.M365TokenCache) ? null : Convert.FromBase64String(settings.M365TokenCache)));
            application.UserTokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    settings.M365TokenCache = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
                    settings.Save();
                }
            });
            return application;
        }
    }
}
